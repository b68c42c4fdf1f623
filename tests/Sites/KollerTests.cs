/*
 * Tests the Koller parsers for sale and lot pages in both Details and Results mode. RunSale stores
 * the sale page and the page of lot 3012 before each crawl, so the event tests and lot tests share
 * the same fixtures. Other tests store small inline HTML to cover paging, a withdrawn lot,
 * provenance written as loose text after its header, and missing elements. A sale page shows a hit
 * count and lists lots in tiles. When the count is higher than one page's twelve tiles, the event
 * requests further tiles with ppos and pagelayout=asyn.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class KollerTests
    {
        const string Sale = "https://www.kollerauktionen.ch/en/auction-210-paintings";
        const string Lot3012 = "https://www.kollerauktionen.ch/en/3012-harbour.html";

        /// <summary>
        /// Storing both pages before every run means an event crawl and a lot crawl of the same
        /// sale see the same content.
        /// </summary>
        static IParser RunSale(string url, CrawlType type)
        {
            Cache.PutPage(Sale, "Koller/event.html");
            Cache.PutPage(Lot3012, "Koller/lot.html");
            return Run(url, type);
        }

        /// <summary>
        /// Builds one listing tile: a row div holding a link and a "Lot n" label. For example,
        /// Tile(5) links to /en/5.html with the text "Lot 5". The class value, including its double
        /// space, is kept exactly as written.
        /// </summary>
        static string Tile(int n)
        {
            return "<div><div class=\"tr1 row  row1\"><a href=\"/en/" + n + ".html\"></a><span>Lot " + n + "</span></div></div>";
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var ev = RunSale(Sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ev.Status);
            // A well-formed sale page produces no error or warning entries.
            Assert.Empty(ev.Errors);
            Assert.Equal(new[] { "/en/3012-harbour.html", "/en/3013-still-life.html" },
                ((IEvent)ev).Lots.Select(l => l.URL.AbsolutePath));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lot = (ILotDetails)RunSale(Lot3012, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("3012", lot.LotNum);
            Assert.Equal("ADA BROOK (1901-1979)", lot.Artist.FullSourceName);
            Assert.Equal("Harbour at dusk", lot.Name);
            Assert.Equal("Oil on canvas", lot.Medium);
            Assert.Equal("60 x 80 cm.", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("Private collection, Zurich.", lot.Provenance);
            Assert.Equal("10000-15000", lot.Estimate);
            Assert.Equal("https://www.kollerauktionen.ch/img/3012.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_listing_prices()
        {
            var lots = ((IEvent)RunSale(Sale, CrawlType.Results)).Lots.ToArray();
            Assert.Equal(new[] { "3012", "3013" }, lots.Select(l => l.LotNum));
            // The listing gives the price as "12 000", with a space. The lot page gives "12000" in
            // the results lot test, so the two sources are not brought to one form.
            Assert.Equal("12 000", lots[0].Realized);
            Assert.Equal("CHF", lots[0].Currency);
            // The second lot has no listing price, and Realized stays null.
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            var lot = (ILot)RunSale(Lot3012, CrawlType.Results);
            Assert.Equal("3012", lot.LotNum);
            Assert.Equal("12000", lot.Realized);
            Assert.Equal("CHF", lot.Currency);
            Assert.False(lot.IsWithdrawn);
        }

        [Fact]
        public void Results_lot_withdrawn()
        {
            const string url = "https://www.kollerauktionen.ch/en/3014.html";
            // The withdrawn marker sits in the third child div of the wrapper, next to the lot
            // number.
            Cache.Put(url, "<div id=\"M0200_ZoomifyWrapper\"><div></div><div></div><div><p>Lot 3014</p><p>Withdrawn</p></div></div>");
            var lot = (ILot)Run(url, CrawlType.Results);
            Assert.Equal("3014", lot.LotNum);
            Assert.True(lot.IsWithdrawn);
        }

        [Fact]
        public void Event_pages_through_twelve_lots_a_page()
        {
            const string sale = "https://www.kollerauktionen.ch/en/auction-211";
            // 13 hits with 12 tiles on the first page. The second request starts at ppos=13 and
            // returns one tile, so 12 + 1 = 13 lots.
            Cache.Put(sale, "<div>13 Treffer</div><div class=\"divBody\">"
                + string.Concat(Enumerable.Range(1, 12).Select(Tile)) + "</div>");
            Cache.Put(sale + "?ppos=13&pagelayout=asyn", "<div class=\"divBody\">" + Tile(13) + "</div>");
            var ev = Run(sale, CrawlType.Details);
            Assert.Empty(ev.Errors);
            var lots = ((IEvent)ev).Lots.ToArray();
            Assert.Equal(13, lots.Length);
            // The thirteenth lot, at index 12, comes from the second request.
            Assert.Equal("/en/13.html", lots[12].URL.AbsolutePath);
        }

        [Fact]
        public void Results_event_keeps_the_event_errors_and_MaxLotsCount()
        {
            const string sale = "https://www.kollerauktionen.ch/en/auction-213";
            // A page without the hit count stops a Results crawl with the same Error that a
            // Details crawl gives.
            Cache.Put(sale, "<div class=\"divBody\"></div>");
            var failed = Run(sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, failed.Status);
            Assert.Contains(failed.Errors, e => e.UserMessage == "Could not find total Lots element. Aborting.");

            Cache.PutPage(Sale, "Koller/event.html");
            // With a maximum of 1, only 3012 is kept of the two listed lots.
            var ev = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "3012" }, ev.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void The_paragraph_after_a_header_read_from_the_following_nodes_is_parsed()
        {
            const string url = "https://www.kollerauktionen.ch/en/3016.html";
            // The provenance text follows its span header as a bare text node ended by a br, not
            // inside an element. The signature note is in a paragraph after the div.
            Cache.Put(url, "<section class=\"details\"><div><span>Lot 3016</span><span>ADA BROOK</span><span>Harbour</span>"
                + "<span>Provenance:</span>Private collection<br></div><p>Signed lower right.</p></section>");
            var lot = (ILotDetails)Run(url, CrawlType.Details);
            Assert.Equal("Private collection", lot.Provenance);
            Assert.True(lot.Signed);
        }

        [Fact]
        public void Missing_lot_count_or_lot_number_is_an_error()
        {
            const string sale = "https://www.kollerauktionen.ch/en/auction-212";
            Cache.Put(sale, "<div class=\"divBody\"></div>");
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not find total Lots element. Aborting.");

            const string url = "https://www.kollerauktionen.ch/en/3015.html";
            // A details section with no "Lot n" text: the lot number is required, so the parse
            // stops.
            Cache.Put(url, "<section class=\"details\"><p>Harbour</p></section>");
            var lot = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, lot.Status);
            Assert.Contains(lot.Errors, e => e.UserMessage == "Failed to get LotNum. Aborting.");
        }
    }
}
