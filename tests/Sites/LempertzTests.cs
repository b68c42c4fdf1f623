/*
 * Tests the Lempertz parsers. The Lempertz event reads the catalogue uid from the sale page and
 * fetches its lots from a JSON feed, 50 per page. The static constructor stores the sale page, the
 * first feed page for uid 777, and the first lot page once for the whole class. Lot pages are
 * parsed only after the lot is taken from an event and Init-ed with its own URL. A lot crawled on
 * its own is refused, and a lot's page is checked against the listing's number and estimate.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class LempertzTests
    {
        const string Sale = "https://www.lempertz.com/en/catalogues/detail/1100-1.html";
        /// <summary>
        /// Format string: {0} takes the catalogue uid and {1} the page number. limit=50 is the page
        /// size that the paging test fills exactly.
        /// </summary>
        const string Feed = "https://www.lempertz.com/index.php?id=75&tx_lempertzfrontend_ajax[catalogue]={0}&tx_lempertzfrontend_ajax[action]=getTags&tx_lempertzfrontend_ajax[controller]=Ajax&type=1234&L=1&tx_lempertzfrontend_ajax%5BcurrentPage%5D={1}&tx_lempertzfrontend_ajax%5Blimit%5D=50";
        const string Lot1 = "https://www.lempertz.com/en/catalogues/lot/1100-1/1-mara-kestel.html";

        /// <summary>
        /// Runs once before the first test of this class. Tests that need other pages add them with
        /// Cache.Put.
        /// </summary>
        static LempertzTests()
        {
            Cache.PutPage(Sale, "Lempertz/sale.html");
            Cache.PutPage(string.Format(Feed, 777, 1), "Lempertz/feed.json");
            Cache.PutPage(Lot1, "Lempertz/lot1.html");
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(new[] { Lot1, "https://www.lempertz.com/en/catalogues/lot/1100-1/2-otto-brenn.html" },
                ev.Lots.Select(l => l.URL.AbsoluteUri).ToArray());
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            var lot = (ILotDetails)ev.Lots.First();
            ((IParser)lot).Init(new SiteCrawlParams { Url = lot.URL, Type = CrawlType.Details });
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("Mara Kestel", lot.Artist.FullSourceName);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("1,000 - 1,500", lot.Estimate);
            Assert.Equal("1,200", lot.Realized);
            Assert.Equal("EUR", lot.Currency);
            Assert.Equal("Oil on canvas", lot.Medium);
            Assert.Equal("60 x 80 cm", lot.Measure);
            Assert.Equal("Private collection, Ostend", lot.Provenance);
            Assert.Equal("https://img.example.org/l1.jpg", lot.Image);
            // The listing's estimate bounds read as the lot page's range.
            Assert.DoesNotContain(((IParser)lot).Errors, e => e.UserMessage.StartsWith("Estiame value"));
        }

        [Fact]
        public void Results_event_gives_result_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Results);
            // Each lot is joined as "LotNum:Currency:Realized". Lot 2 has neither currency nor
            // price, and null concatenates as empty, which gives "2::".
            Assert.Equal(new[] { "1:EUR:1,200", "2::" }, ev.Lots.Select(l => l.LotNum + ":" + l.Currency + ":" + l.Realized).ToArray());
            var lot = ev.Lots.First();
            ((IParser)lot).Init(new SiteCrawlParams { Url = lot.URL, Type = CrawlType.Results });
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("1,200", lot.Realized);
        }

        [Fact]
        public void A_lot_is_crawled_from_its_event_only_and_checked_against_it()
        {
            // On its own a lot page is refused.
            var alone = Run(Lot1, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, alone.Status);
            // A Details crawl of a lot page alone is refused with this message.
            Assert.Contains(alone.Errors, e => e.UserMessage.StartsWith("Crawling should be in Event level only"));
            var result = (ILot)Run(Lot1, CrawlType.Results);
            // A Results crawl alone gives no price and an Error-level entry.
            Assert.Null(result.Realized);
            Assert.Contains(((IParser)result).Errors, e => e.Level == ExeptionLevel.Error);

            // A lot page whose number differs from the listing's stops with an Error.
            const string lot2 = "https://www.lempertz.com/en/catalogues/lot/1100-1/2-otto-brenn.html";
            // This page's aside says "Lot 3", while the listing entry for this URL is lot 2.
            Cache.Put(lot2, "<div class=\"maincontent-InnerWrap\"><div></div><p>Otto Brenn</p><p>Still Life</p></div>"
                + "<h1 class=\"hr\">Otto Brenn, Still Life</h1><div class=\"asidecontent-InnerWrap\"><h2>Lot 3</h2></div>");
            // Lots.Last() is the second listed lot, whose URL is the page stored above.
            var lot = (IParser)((IEvent)Run(Sale, CrawlType.Details)).Lots.Last();
            lot.Init(new SiteCrawlParams { Url = new Uri(lot2), Type = CrawlType.Details });
            Assert.Equal(ParseStatus.Error, lot.Status);
            // After the number mismatch, the status is Error and LotNum is null.
            Assert.Null(((ILot)lot).LotNum);
        }

        [Fact]
        public void A_full_feed_page_is_followed_by_the_next()
        {
            const string sale = "https://www.lempertz.com/en/catalogues/detail/1101-1.html";
            Cache.Put(sale, "<div class=\"detailview\" data-catalogue-uid=\"778\"></div>");
            // Builds one feed entry for lot n: empty estimate bounds, hammer price "EUR n00", and
            // a detail URL ending in n.html. For example, n = 51 gives "EUR 5100".
            Func<int, string> product = n => "{\"number\":\"" + n + "\",\"title\":\"A\",\"subtitle\":\"B\",\"estimated_price\":{\"lower\":\"\",\"upper\":\"\"},"
                + "\"hammerprice\":\"EUR " + n + "00\",\"description\":\"\",\"media\":{\"resource\":\"\"},\"detailUrl\":\"https://www.lempertz.com/en/catalogues/lot/1101-1/" + n + ".html\"}";
            // Page one holds exactly 50 entries, which fills the page size, so the event asks for
            // page two. Page two holds the one remaining entry.
            Cache.Put(string.Format(Feed, 778, 1), "{\"products\":[" + string.Join(",", Enumerable.Range(1, 50).Select(product)) + "]}");
            Cache.Put(string.Format(Feed, 778, 2), "{\"products\":[" + product(51) + "]}");
            var lots = ((IEvent)Run(sale, CrawlType.Results)).Lots.ToList();
            Assert.Equal(51, lots.Count);
            Assert.Equal("51", lots[50].LotNum);
            // The hammer price "EUR 5100" yields Realized "5100" without the currency prefix.
            Assert.Equal("5100", lots[50].Realized);
        }
    

        [Fact]
        public void Lot_pages_and_descriptions_of_other_shapes_parse()
        {
            const string sale = "https://www.lempertz.com/en/catalogues/detail/1103-1.html";
            const string lots = "https://www.lempertz.com/en/catalogues/lot/1103-1/";
            Cache.Put(sale, "<div class=\"detailview\" data-catalogue-uid=\"780\"></div>");
            // Builds an entry with lower estimate "EUR 500" and an empty upper bound. The
            // description's lines are separated by escaped \n in the JSON.
            Func<int, string, string, string, string> product = (n, artist, name, desc) => "{\"number\":\"" + n + "\",\"title\":\"" + artist
                + "\",\"subtitle\":\"" + name + "\",\"estimated_price\":{\"lower\":\"EUR 500\",\"upper\":\"\"},\"hammerprice\":\"\",\"description\":\"" + desc
                + "\",\"media\":{\"resource\":\"\"},\"detailUrl\":\"" + lots + n + ".html\"}";
            // Lot 1's description has three lines, and the third, "Oil on canvas, 60 x 80 cm,
            // signed lower right", is split at its first comma into medium and measure.
            Cache.Put(string.Format(Feed, 780, 1), "{\"products\":[" + product(1, "Mara Kestel", "Harbour", "Mara Kestel\\nHarbour\\nOil on canvas, 60 x 80 cm, signed lower right")
                + "," + product(2, "Otto Brenn", "Still Life", "Otto Brenn") + "," + product(3, "Ida Berg", "Vase", "Ida Berg\\nVase") + "]}");
            Func<int, string, string, string> page = (n, head, main) => "<h1 class=\"hr\">" + head + "</h1>" + main
                + "<div class=\"asidecontent-InnerWrap\"><h2>Lot " + n + "</h2><div class=\"infos\"></div></div>";
            // The lot page lists fewer lines than the listing's description.
            Cache.Put(lots + "1.html", page(1, "Mara Kestel, Harbour", "<div class=\"maincontent-InnerWrap\"><div></div><p>Mara Kestel</p><p>Harbour</p></div>"));
            // The listing's description is one line.
            Cache.Put(lots + "2.html", page(2, "Otto Brenn, Still Life", "<div class=\"maincontent-InnerWrap\"><div></div><p>Otto Brenn</p></div>"));
            // The lot page has no main content.
            Cache.Put(lots + "3.html", page(3, "Ida Berg, Vase", ""));

            var parsed = ((IEvent)Run(sale, CrawlType.Details)).Lots.Cast<ILotDetails>().ToList();
            foreach (ILotDetails lot in parsed)
            {
                ((IParser)lot).Init(new SiteCrawlParams { Url = lot.URL, Type = CrawlType.Details });
                Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            }
            // Medium and measure come from the third line of lot 1's listing description, because
            // its page lists only two lines.
            Assert.Equal("Oil on canvas", parsed[0].Medium);
            Assert.Equal("60 x 80 cm, signed lower right", parsed[0].Measure);
            // The name is found for all three shapes, including the one-line description and the
            // page without main content.
            Assert.Equal(new[] { "Harbour", "Still Life", "Vase" }, parsed.Select(l => l.Name));
        }

        [Fact]
        public void Results_event_keeps_to_MaxLotsCount()
        {
            // Uses the fixtures from the static constructor. Of lots 1 and 2, only lot 1 is kept.
            var ev = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "1" }, ev.Lots.Select(l => l.LotNum));
        }
    }
}
