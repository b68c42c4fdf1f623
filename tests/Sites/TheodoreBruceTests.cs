/*
 * Checks a site whose listing is read page by page through a pg query parameter, following Next
 * Page links. Catalogue and results tests share the same event and lot fixtures, registered under
 * the exact page-1 and lot URLs. Lot builds a minimal lot_info block, so paging and empty listings
 * can be tested with inline markup.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class TheodoreBruceTests
    {
        const string Host = "https://www.theodorebruceauctions.com.au";

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            // The event asks for its listing with pg=1 appended to the sale URL.
            Cache.PutPage(Host + "/asp/searchresults.asp?salenum=88&pg=1", "TheodoreBruce/event.html");
            var ev = (IEvent)Run(Host + "/asp/searchresults.asp?salenum=88", CrawlType.Details);
            var lots = ev.Lots.ToList();
            Assert.Equal(2, lots.Count);
            Assert.Equal(Host + "/asp/fullcatalogue.asp?salenum=88&salelot=5", lots[0].URL.ToString());
            Assert.Equal("5", lots[0].LotNum);
            // Realized keeps the thousands separator as shown on the page, and lot 6 has no price.
            Assert.Equal("1,200", lots[0].Realized);
            Assert.Equal("$", lots[0].Currency);
            Assert.Equal("6", lots[1].LotNum);
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Host + "/asp/fullcatalogue.asp?salenum=88&salelot=5", "TheodoreBruce/lot.html");
            var lot = (ILotDetails)Run(Host + "/asp/fullcatalogue.asp?salenum=88&salelot=5", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("5", lot.LotNum);
            Assert.Equal("https://images.example/88-5.jpg", lot.Image);
            Assert.Equal("Mara Quell (1890-1960)", lot.Artist.FullSourceName);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("60 x 90 cm", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("1,000-1,500", lot.Estimate);
            // The lot page carries the sale price, so a Details crawl fills Realized and Currency
            // too.
            Assert.Equal("1,200", lot.Realized);
            Assert.Equal("$", lot.Currency);
            Assert.Equal("Estate of the artist", lot.Provenance);
        }

        [Fact]
        public void Results_event_gives_result_lots()
        {
            Cache.PutPage(Host + "/asp/searchresults.asp?salenum=88&pg=1", "TheodoreBruce/event.html");
            var ev = (IEvent)Run(Host + "/asp/searchresults.asp?salenum=88", CrawlType.Results);
            Assert.Equal(new[] { "5", "6" }, ev.Lots.Select(l => l.LotNum));
            Assert.Equal("1,200", ev.Lots.First().Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            Cache.PutPage(Host + "/asp/fullcatalogue.asp?salenum=88&salelot=5", "TheodoreBruce/lot.html");
            var lot = (ILot)Run(Host + "/asp/fullcatalogue.asp?salenum=88&salelot=5", CrawlType.Results);
            Assert.Equal("5", lot.LotNum);
            Assert.Equal("1,200", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        static string Lot(int n)
        {
            // The link and the "Lot n" dt are all the listing reader is given for each lot.
            return "<div class=\"lot_info clearfix\"><p><a href=\"" + Host + "/asp/fullcatalogue.asp?salelot=" + n + "\">view</a></p>"
                + "<div><dl><dt>Lot " + n + "</dt></dl></div></div>";
        }

        [Fact]
        public void Next_page_links_are_followed_until_the_last_page()
        {
            // The relative Next Page link on page 1 leads to pg=2, which has no such link, so
            // paging stops there.
            Cache.Put(Host + "/asp/searchresults.asp?salenum=90&pg=1", "<div id=\"catalogue_lots\">" + Lot(1) + "</div>"
                + "<ul><li><a href=\"/asp/searchresults.asp?salenum=90&pg=2\">Next Page</a></li></ul>");
            Cache.Put(Host + "/asp/searchresults.asp?salenum=90&pg=2", "<div id=\"catalogue_lots\">" + Lot(2) + "</div>");
            // The requested URL names pg=3, yet only pg=1 and pg=2 are cached and lots 1 and 2 are
            // expected, so the event starts from page 1.
            var ev = (IEvent)Run(Host + "/asp/searchresults.asp?salenum=90&pg=3", CrawlType.Details);
            Assert.Equal(new[] { "1", "2" }, ev.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void A_sale_page_without_lots_reports_an_error()
        {
            // An empty catalogue_lots div aborts the event with an Error.
            Cache.Put(Host + "/asp/searchresults.asp?salenum=91&pg=1", "<div id=\"catalogue_lots\"></div>");
            var ev = Run(Host + "/asp/searchresults.asp?salenum=91", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Found No lots in Event page. Aborting.");
        }

        [Fact]
        public void The_results_event_reports_the_event_errors_and_keeps_its_lot_limit()
        {
            Cache.Put(Host + "/asp/searchresults.asp?salenum=92&pg=1", "<div id=\"catalogue_lots\"></div>");
            var ev = Run(Host + "/asp/searchresults.asp?salenum=92", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Found No lots in Event page. Aborting.");
            // The Results event passes on the event errors and has no lots.
            Assert.Empty(((IEvent)ev).Lots);

            Cache.PutPage(Host + "/asp/searchresults.asp?salenum=88&pg=1", "TheodoreBruce/event.html");
            // A limit of 1 keeps only lot 5 from the two-lot fixture.
            var limited = RunWithMax(Host + "/asp/searchresults.asp?salenum=88", CrawlType.Results, 1);
            Assert.Equal(new[] { "5" }, limited.Lots.Select(l => l.LotNum));
        }
    }
}
