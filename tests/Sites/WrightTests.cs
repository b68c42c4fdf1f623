/*
 * Runs the Wright site parser against fixed pages and checks what it returns. The static
 * constructor registers the event and lot fixtures under Sale and Lot12, and most tests register
 * more HTML with Cache.Put before calling Run with a CrawlType. Each result is cast to IEvent,
 * ILot or ILotDetails, depending on whether the URL is an event or a lot and whether the crawl is
 * Details or Results. Status, Errors and the parsed fields are then asserted. LotPage builds
 * variants of the lot fixture by rewriting its is_withdrawn value.
 */
using System;
using System.IO;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class WrightTests
    {
        /// <summary>
        /// The static constructor binds this event URL to the event fixture. Lot URLs in these
        /// tests are built by appending a numbered slug to it, and the fixture is expected to list
        /// Lot12 and lot 13 in that order.
        /// </summary>
        const string Sale = "https://www.wright20.com/auctions/2019/05/modern-design-sale";
        const string Lot12 = Sale + "/12-walnut-table";

        /// <summary>
        /// The lot page fixture with its is_withdrawn value replaced.
        /// </summary>
        static string LotPage(string is_withdrawn)
        {
            // Reads the fixture from Pages/Wright under the test output directory, so the file has
            // to be copied to the build output. A missing file makes File.ReadAllText throw
            // FileNotFoundException.
            string page = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pages", "Wright", "lot.html"));
            // The replacement is plain text and matches only the exact form "is_withdrawn":0 with
            // no space; if that form is absent, the page comes back unchanged. For example,
            // LotPage("1") produces "is_withdrawn":1, and passing a quoted yes produces a string
            // value.
            return page.Replace("\"is_withdrawn\":0", "\"is_withdrawn\":" + is_withdrawn);
        }

        /// <summary>
        /// A static constructor runs once, before any test in this class executes, so both shared
        /// fixtures are in place for every test regardless of the order tests run in.
        /// </summary>
        static WrightTests()
        {
            Cache.PutPage(Sale, "Wright/event.html");
            Cache.PutPage(Lot12, "Wright/lot.html");
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            // Assert.Equal compares the two sequences element by element, so the lots must come
            // back in the order they appear on the listing.
            Assert.Equal(new[] { Lot12, Sale + "/13-glass-lamp" }, ev.Lots.Select(l => l.URL.ToString()));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lot = (ILotDetails)Run(Lot12, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("Walnut Table", lot.Name);
            Assert.Equal("Ada Fenwick (1910-1985)", lot.Artist.FullSourceName);
            // The two ends of the estimate are joined by an en dash (U+2013), not a hyphen, and
            // carry no currency sign or thousands separator.
            Assert.Equal("5000\u20137000", lot.Estimate);
            Assert.Equal("walnut, brass", lot.Medium);
            Assert.Equal("28 x 60 x 30 in", lot.Measure);
            Assert.Equal("1958", lot.Created);
            Assert.Equal("Private collection, Chicago", lot.Provenance);
            Assert.Equal("https://www.wright20.com/images/12.jpg", lot.Image);
            Assert.True(lot.Signed);
        }

        [Fact]
        public void Results_event_gives_its_result_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            Assert.Equal(new[] { Lot12, Sale + "/13-glass-lamp" }, ev.Lots.Select(l => l.URL.ToString()));
            // A Results crawl of the same event is also expected to fill LotNum on each lot from
            // the listing.
            Assert.Equal(new[] { "12", "13" }, ev.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void Results_lot_gives_its_realized_price()
        {
            var lot = (ILot)Run(Lot12, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            // Realized holds only the bare amount, and the currency symbol is reported separately
            // in Currency.
            Assert.Equal("6250", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void A_result_lot_of_the_event_takes_its_price_from_the_event_page()
        {
            // The lot page is not in the cache: the price comes from the event page alone.
            const string sale = "https://www.wright20.com/auctions/2019/06/lighting-sale";
            // A minimal grid listing: one item with a site-relative link, a lot_no span and a
            // result span. The result text $1,300 is expected to become Realized 1300 and Currency
            // $, with the comma and the symbol removed.
            Cache.Put(sale, "<div class=\"inner-container\"><div class=\"item\" data-index-type=\"grid\">"
                + "<a class=\"link\" href=\"/auctions/2019/06/lighting-sale/4-floor-lamp\">lamp</a><div class=\"text\">"
                + "<span class=\"lot_no\">4</span><div class=\"name\">Floor Lamp</div>"
                + "<div class=\"result\"><span class=\"caption_numberic_value\">$1,300</span></div></div></div></div>");
            // Lots.Single throws unless the listing yields exactly one lot. Init is then called on
            // that same lot object, so its Status reflects a Results initialisation with the
            // listing's URL.
            var lot = ((IEvent)Run(sale, CrawlType.Results)).Lots.Single();
            ((IParser)lot).Init(new SiteCrawlParams { Url = lot.URL, Type = CrawlType.Results });
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("4", lot.LotNum);
            Assert.Equal("1300", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void A_view_event_url_with_a_five_character_id_is_parsed()
        {
            const string sale = "https://www.wright20.com/auctions/view/F00K6/F00K6";
            // The expected lot URL is the event URL plus /7-bench. That is exactly the site root
            // followed by the relative href, so the id segments repeated in the path must survive
            // unchanged.
            Cache.Put(sale, "<div class=\"inner-container\"><div class=\"item\" data-index-type=\"grid\">"
                + "<a class=\"link\" href=\"/auctions/view/F00K6/F00K6/7-bench\">bench</a><div class=\"text\">"
                + "<span class=\"lot_no\">7</span><div class=\"name\">Bench</div></div></div></div>");
            var ev = (IEvent)Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            Assert.Equal(sale + "/7-bench", ev.Lots.Single().URL.ToString());
        }

        [Fact]
        public void A_withdrawn_lot_is_reported_as_withdrawn()
        {
            const string url = Sale + "/14-side-chair";
            Cache.Put(url, LotPage("1"));
            // Both crawl types read the same page, so withdrawal has to be reported on the details
            // object and on the results object alike.
            Assert.True(((ILotDetails)Run(url, CrawlType.Details)).IsWithdrawn);
            Assert.True(((ILot)Run(url, CrawlType.Results)).IsWithdrawn);
        }

        [Fact]
        public void A_page_the_parser_cannot_read_is_an_error()
        {
            const string sale = "https://www.wright20.com/auctions/2019/07/empty-sale";
            const string lot = Sale + "/15-stool";
            Cache.Put(sale, "<html><body><div class=\"inner-container\"></div></body></html>");
            // A quoted value is neither 0 nor 1, and the second half of the test expects it to
            // abort the lot parse.
            Cache.Put(lot, LotPage("\"yes\""));
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            // The exact UserMessage text is compared, so any rewording of the parser's message
            // breaks this assertion.
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not retrieve lots_col. Aborting.");
            // Even after an error, Lots has to be an empty collection rather than null, because
            // xUnit's Assert.Empty throws on null.
            Assert.Empty(((IEvent)ev).Lots);
            var p = Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, p.Status);
            Assert.Contains(p.Errors, e => e.UserMessage == "Unexpected is_withdrawn value. Aborting.");
        }

        [Fact]
        public void The_results_event_reports_the_event_errors_and_keeps_its_lot_limit()
        {
            const string sale = "https://www.wright20.com/auctions/2019/07/empty-sale";
            Cache.Put(sale, "<html><body><div class=\"inner-container\"></div></body></html>");
            var ev = Run(sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not retrieve lots_col. Aborting.");
            Assert.Empty(((IEvent)ev).Lots);

            // RunWithMax caps how many lots are read from the shared event. With a limit of 1,
            // only the first listed lot, 12, is expected to remain.
            var limited = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "12" }, limited.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void Lot_data_with_plain_urls_and_comments_is_read()
        {
            const string url = Sale + "/16-desk";
            // The fixture stores the image URL with escaped slashes, as in a JSON string. This
            // variant swaps in a plain URL and adds a // comment after is_withdrawn, and Image and
            // Provenance must still be read despite both changes.
            Cache.Put(url, LotPage("0").Replace("https:\\/\\/www.wright20.com\\/images\\/12.jpg", "https://www.wright20.com/images/12.jpg")
                .Replace("\"is_withdrawn\":0,", "\"is_withdrawn\":0, // see https://www.wright20.com/terms\n"));
            var lot = (ILotDetails)Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("https://www.wright20.com/images/12.jpg", lot.Image);
            Assert.Equal("Private collection, Chicago", lot.Provenance);
        }

        [Fact]
        public void An_older_layout_lot_without_its_text_block_or_a_class_is_skipped_with_a_report()
        {
            const string sale = "https://www.wright20.com/auctions/2019/08/old-sale";
            // An older layout: items sit under div.items and link through item_link anchors. The
            // first item has no text block, and the second has an unclassed p between lot_no and
            // name. The test expects a report for each, yet Status stays Success and only the desk
            // lot is kept.
            Cache.Put(sale, "<div class=\"items\"><div class=\"item\"><a class=\"item_link\" href=\"/auctions/2019/08/old-sale/1-chair\">chair</a></div>"
                + "<div class=\"item\"><a class=\"item_link\" href=\"/auctions/2019/08/old-sale/2-desk\">desk</a><div class=\"text\">"
                + "<p class=\"lot_no\">2</p><p>note</p><p class=\"name\">Desk</p></div></div></div>");
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ev.Status);
            Assert.Equal(new[] { sale + "/2-desk" }, ((IEvent)ev).Lots.Select(l => l.URL.ToString()));
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not retrieve details_col. Ignoring.");
            Assert.Contains(ev.Errors, e => e.UserMessage == "Unhandled details_el. Ignoring.");
        }

        [Fact]
        public void Html_lot_pages_missing_a_part_are_read_with_warnings()
        {
            // An unknown specification heading.
            const string chair = Sale + "/20-chair";
            // Specification text is split at each span.heading. The lowercase provenance: heading
            // is expected to fill Provenance, with Trim absorbing surrounding whitespace, while
            // Notes: is reported verbatim as an unrecognized header.
            Cache.Put(chair, "<div class=\"info_wrapper\"><p id=\"lotno\">20</p><div id=\"title_text\"><h1 id=\"artistname\">Ada Fenwick</h1>"
                + "<h2 id=\"itemname\">Chair</h2>\n1958</div><div id=\"description_text\"><p id=\"specification\"><span class=\"heading\">provenance:</span>"
                + " Estate of the designer<span class=\"heading\">Notes:</span> two chairs</p></div>"
                + "<div class=\"zoombox isImage\"><img src=\"https://www.wright20.com/images/20.jpg\"></div></div>");
            var lot = Run(chair, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, lot.Status);
            Assert.Equal("Estate of the designer", ((ILotDetails)lot).Provenance.Trim());
            Assert.Contains(lot.Errors, e => e.UserMessage == "unrecognized header: Notes:");

            // No description_text block.
            const string stool = Sale + "/21-stool";
            // Here the artist and item name are p elements rather than headings, and there is no
            // description_text block, yet Name must still come from itemname.
            Cache.Put(stool, "<div class=\"info_wrapper\"><p id=\"lotno\">21</p><div id=\"title_text\"><p id=\"artistname\">Ada Fenwick</p>"
                + "<p id=\"itemname\">Stool</p>\nwalnut</div></div>");
            lot = Run(stool, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, lot.Status);
            Assert.Equal("Stool", ((ILotDetails)lot).Name);

            // Lots of an event whose listing has no artist: one page with an artist, one with neither artist nor description.
            const string sale = "https://www.wright20.com/auctions/2019/09/bench-sale";
            // Builds one grid item for each of 22 and 23, with hrefs ending 22-bench and 23-bench,
            // inside a single inner-container.
            Cache.Put(sale, "<div class=\"inner-container\">" + string.Concat(new[] { 22, 23 }.Select(n => "<div class=\"item\" data-index-type=\"grid\">"
                + "<a class=\"link\" href=\"/auctions/2019/09/bench-sale/" + n + "-bench\">b</a><div class=\"text\"><span class=\"lot_no\">" + n
                + "</span><div class=\"name\">Bench</div></div></div>")) + "</div>");
            // A right-column layout: h3 holds the lot number, h4 the artist and h5 the name. Page
            // 23 drops both the h4 and the description.
            Cache.Put(sale + "/22-bench", "<div class=\"right\"><div><h3>22</h3><h4>Ada Fenwick</h4><h5>Bench</h5><div id=\"description_text\"><p>\n1960</p></div></div></div>");
            Cache.Put(sale + "/23-bench", "<div class=\"right\"><div><h3>23</h3><h5>Bench</h5></div></div>");
            // Init runs each listed lot as a Details crawl of its own URL, and both pages must
            // succeed with Name Bench. If the listing yielded no lots, the loop would assert
            // nothing.
            foreach (ILot bench in ((IEvent)Run(sale, CrawlType.Details)).Lots)
            {
                ((IParser)bench).Init(new SiteCrawlParams { Url = bench.URL, Type = CrawlType.Details });
                Assert.Equal(ParseStatus.Success, ((IParser)bench).Status);
                Assert.Equal("Bench", ((ILotDetails)bench).Name);
            }
        }
    }
}
