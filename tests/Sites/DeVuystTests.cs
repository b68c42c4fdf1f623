/*
 * Checks the De Vuyst parser with cached listing and lot pages. The listing is read with "&page=N"
 * added for later pages, and each lot is read at its own URL. PutSale caches both listing pages
 * and the first lot page. Results lots are filled from their own page once initialised. Inline
 * listings exercise the check of the lot count against the total in the pagination label.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class DeVuystTests
    {
        const string Host = "https://www.de-vuyst.com/en/auctions/auctioned-artworks";
        const string Sale = Host + "/all-works?auction=120";
        const string Lot = Host + "/120-7-harbour";

        static void PutSale()
        {
            Cache.PutPage(Sale, "DeVuyst/event1.html");
            Cache.PutPage(Sale + "&page=2", "DeVuyst/event2.html");
            // The lot page is cached here too, because the Results event test initialises the
            // first lot from it.
            Cache.PutPage(Lot, "DeVuyst/lot.html");
        }

        [Fact]
        public void Catalogue_event_gives_the_lots_of_every_page()
        {
            PutSale();
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(new[] { Lot, Host + "/120-8-dunes", Host + "/120-9-lighthouse" }, ev.Lots.Select(l => l.URL.ToString()));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            PutSale();
            var parser = Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("7", lot.LotNum);
            Assert.Equal("Tom Vale", lot.Artist.FullSourceName);
            Assert.Equal("Harbour", lot.Name);
            Assert.Equal("Oil on canvas", lot.Medium);
            Assert.Equal("60 x 80 cm", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("1500 - 2000", lot.Estimate);
            Assert.Equal("Private collection, Ghent", lot.Provenance);
            Assert.Equal("https://www.de-vuyst.com/files/120-7.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_lots_that_read_their_own_page()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Results)).Lots.ToList();
            Assert.Equal(new[] { Lot, Host + "/120-8-dunes", Host + "/120-9-lighthouse" }, lots.Select(l => l.URL.ToString()));
            // The first lot is initialised as a parser with its own URL and the Results type. That
            // reads the cached lot page before LotNum and Realized are checked.
            var first = (IParser)lots[0];
            first.Init(new SiteCrawlParams { Url = lots[0].URL, Type = CrawlType.Results });
            Assert.Equal("7", lots[0].LotNum);
            Assert.Equal("3200", lots[0].Realized);
        }

        [Fact]
        public void Results_lot_gives_its_price()
        {
            PutSale();
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("7", lot.LotNum);
            Assert.Equal("3200", lot.Realized);
            Assert.Equal("EUR", lot.Currency);
        }

        [Fact]
        public void A_listing_short_of_its_total_is_an_error()
        {
            const string url = Host + "/all-works?auction=121";
            // The label "1-50 / 2" gives a total of 2, but only one views-item link is present, so
            // the count check fails.
            Cache.Put(url, "<html><body><span class=\"subnav__pagination__label\">1-50 / 2</span>"
                + "<ul><li class=\"subnav__pagination__item\">1</li><li class=\"views-item\"><a href=\"" + Lot + "\"></a></li></ul></body></html>");
            var ev = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "unexpected number of Lots.");
        }

        [Fact]
        public void A_listing_of_fewer_than_fifty_works_gives_its_lots()
        {
            const string url = Host + "/all-works?auction=122";
            // With "1-2 / 2" the total and the two links agree. The event succeeds without any
            // second page being cached.
            Cache.Put(url, "<html><body><span class=\"subnav__pagination__label\">1-2 / 2</span>"
                + "<ul><li class=\"subnav__pagination__item\">1</li><li class=\"views-item\"><a href=\"" + Lot + "\"></a></li>"
                + "<li class=\"views-item\"><a href=\"" + Host + "/120-8-dunes\"></a></li></ul></body></html>");
            var ev = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ev.Status);
            Assert.Equal(2, ((IEvent)ev).Lots.Count());
        }

        [Fact]
        public void Results_event_reports_the_sale_error()
        {
            const string url = Host + "/all-works?auction=121";
            Cache.Put(url, "<html><body><span class=\"subnav__pagination__label\">1-50 / 2</span>"
                + "<ul><li class=\"subnav__pagination__item\">1</li><li class=\"views-item\"><a href=\"" + Lot + "\"></a></li></ul></body></html>");
            // The same short listing run as Results: the count error still comes through.
            var ev = Run(url, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "unexpected number of Lots.");
        }
    }
}
