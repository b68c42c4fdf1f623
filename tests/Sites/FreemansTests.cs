using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class FreemansTests
    {
        const string Host = "https://auctions.freemansauction.com";
        const string Sale = Host + "/auction-catalog/5012";
        const string Lot12 = Host + "/auction-lot-detail/harbour-at-dusk_5012-12";

        static IParser RunSale(string url, CrawlType type)
        {
            Cache.PutPage(Sale, "Freemans/catalog.html");
            Cache.PutPage(Host + "/asp/searchresults.asp?pg=1&ps=2&sale_no=5012&st=D", "Freemans/search.html");
            Cache.PutPage(Lot12, "Freemans/lot.html");
            return Run(url, type);
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var ev = RunSale(Sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ev.Status);
            Assert.Equal(new[] { Lot12, Host + "/auction-lot-detail/still-life_5012-13" },
                ((IEvent)ev).Lots.Select(l => l.URL.ToString()));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lot = (ILotDetails)RunSale(Lot12, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("Ada Brook (American 1901-1979)", lot.Artist.FullSourceName);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("1950", lot.Created);
            Assert.Equal("24 x 30 in.", lot.Measure);
            Assert.Equal("Estate of Carl Moss", lot.Provenance);
            Assert.Equal("1,000-1,500", lot.Estimate);
            Assert.Equal(Host + "/img/5012-12-large.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_lots_that_read_their_prices()
        {
            var lots = ((IEvent)RunSale(Sale, CrawlType.Results)).Lots.ToArray();
            Assert.Equal(2, lots.Length);
            var first = (IParser)lots[0];
            first.Init(new SiteCrawlParams { Url = lots[0].URL, Type = CrawlType.Results });
            Assert.Equal("12", lots[0].LotNum);
            Assert.Equal("1,250", lots[0].Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            var lot = (ILot)RunSale(Lot12, CrawlType.Results);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("1,250", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void Search_results_url_takes_the_sale_number_from_its_query()
        {
            var ev = RunSale(Host + "/asp/searchresults.asp?sale_no=5012", CrawlType.Details);
            Assert.Equal(2, ((IEvent)ev).Lots.Count());

            ev = Run(Host + "/asp/searchresults.asp?pg=1", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not determine Sale Number.");
        }

        [Fact]
        public void Lot_count_other_than_the_heading_is_an_error()
        {
            Cache.Put(Host + "/auction-catalog/5013", "<h3 class=\"filter-result\"><strong>3</strong></h3>");
            Cache.Put(Host + "/asp/searchresults.asp?pg=1&ps=3&sale_no=5013&st=D", "<div class=\"lot-container\"><div></div></div>");
            var ev = Run(Host + "/auction-catalog/5013", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Expecting number of Lots to be 3 But found 1. Aborting.");
        }

        [Fact]
        public void Results_event_reports_the_sale_error_and_passes_on_the_lot_limit()
        {
            Cache.Put(Host + "/auction-catalog/5013", "<h3 class=\"filter-result\"><strong>3</strong></h3>");
            Cache.Put(Host + "/asp/searchresults.asp?pg=1&ps=3&sale_no=5013&st=D", "<div class=\"lot-container\"><div></div></div>");
            var ev = Run(Host + "/auction-catalog/5013", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Expecting number of Lots to be 3 But found 1. Aborting.");

            RunSale(Lot12, CrawlType.Details);
            var limited = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { Lot12 }, limited.Lots.Select(l => l.URL.ToString()));
        }
    }
}
