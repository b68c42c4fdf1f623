using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using CalleNix.Sites.Dreweatts;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class DreweattsTests
    {
        const string Host = "https://www.dreweatts.com/auctions";
        const string Sale = Host + "/sale-details/?saleId=555";
        const string Lot = Host + "/lot-details/?saleId=555&lotId=9001";

        static void PutSale()
        {
            Cache.PutPage(Sale, "Dreweatts/event1.html");
            Cache.PutPage(Host + "/sale-details/page/2/?saleId=555", "Dreweatts/event2.html");
        }

        [Fact]
        public void Catalogue_event_gives_the_lots_of_every_page()
        {
            PutSale();
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(new[] { Lot, Host + "/lot-details/?saleId=555&lotId=9002", Host + "/lot-details/?saleId=555&lotId=9003" },
                ev.Lots.Select(l => l.URL.ToString()));
            Assert.Equal(new[] { "1", "2A", "3" }, ev.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Lot, "Dreweatts/lot.html");
            var parser = Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("John Pell (1920-1990)", lot.Artist.FullSourceName);
            Assert.Equal("The Mill Pond", lot.Name);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("50 x 60 cm", lot.Measure);
            Assert.Equal("1000-1500", lot.Estimate);
            Assert.Equal("1967", lot.Created);
            Assert.True(lot.Signed);
            Assert.Equal("Private collection, Bath", lot.Provenance);
            Assert.Equal("https://images.dreweatts.com/9001.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_the_sold_prices()
        {
            PutSale();
            var ev = Run(Sale, CrawlType.Results);
            Assert.IsType<DreweattsResultsEvent>(ev);
            var lots = ((IEvent)ev).Lots.ToList();
            Assert.Equal(new[] { "1", "2A", "3" }, lots.Select(l => l.LotNum));
            Assert.Equal(new[] { "1,200", null, "80" }, lots.Select(l => l.Realized));
            Assert.Equal(new[] { "£", null, "£" }, lots.Select(l => l.Currency));
        }

        [Fact]
        public void Results_lot_gives_its_price()
        {
            Cache.PutPage(Lot, "Dreweatts/lot.html");
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("1200", lot.Realized);
            Assert.Equal("£", lot.Currency);
        }

        [Fact]
        public void An_unreadable_sold_price_stops_the_sale_with_an_error()
        {
            const string url = Host + "/sale-details/?saleId=556";
            Cache.Put(url, "<html><body><div class=\"w-content\"><a href=\"/auctions/lot-details/?saleId=556&lotId=1\"></a>"
                + "<div class=\"w-body\"><p>Lot 1</p><p><strong>Sold Price: withheld</strong></p></div></div>"
                + "<ul class=\"pager\"><li><a href=\"/auctions/sale-details/page/1/?saleId=556\">1</a></li></ul></body></html>");
            var ev = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "failed to parse Sold Price.");
        }
    }
}
