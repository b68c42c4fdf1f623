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

        [Theory]
        [InlineData("557", "<div class=\"w-content\"><a href=\"/auctions/lot-details/?saleId=557&lotId=1\"></a><div class=\"w-body\"><p>Lot 1</p></div></div>", new[] { "1" })]
        [InlineData("558", "<p>No lots</p>", new string[0])]
        public void A_sale_without_pager_links_is_one_page(string sale_id, string items, string[] lot_nums)
        {
            string url = Host + "/sale-details/?saleId=" + sale_id;
            Cache.Put(url, "<html><body>" + items + "</body></html>");
            var ev = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ev.Status);
            Assert.Equal(lot_nums, ((IEvent)ev).Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void Results_event_keeps_the_event_errors_and_MaxLotsCount()
        {
            const string url = Host + "/sale-details/?saleId=556";
            Cache.Put(url, "<html><body><div class=\"w-content\"><a href=\"/auctions/lot-details/?saleId=556&lotId=1\"></a>"
                + "<div class=\"w-body\"><p>Lot 1</p><p><strong>Sold Price: withheld</strong></p></div></div></body></html>");
            var failed = Run(url, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, failed.Status);
            Assert.Contains(failed.Errors, e => e.UserMessage == "failed to parse Sold Price.");

            PutSale();
            var ev = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "1" }, ev.Lots.Select(l => l.LotNum));
        }

        [Theory]
        [InlineData("John Pell<br>The Mill Pond<br>Provenance:<br>Private collection<br><span> </span>", "Private collection")]
        [InlineData("John Pell<br>The Mill Pond<br>Exhibited:", null)]
        public void A_header_at_the_end_of_the_description_is_read(string desc, string provenance)
        {
            const string url = Host + "/lot-details/?saleId=555&lotId=9004";
            Cache.Put(url, "<html><body><p class=\"category\">Lot 4</p><img id=\"zoom_lot_4\" src=\"https://images.dreweatts.com/9004.jpg\">"
                + "<div class=\"product-estimate\">Estimate £100 - £150</div><p>" + desc + "</p></body></html>");
            var parser = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            Assert.Equal("The Mill Pond", ((ILotDetails)parser).Name);
            Assert.Equal(provenance, ((ILotDetails)parser).Provenance);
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
