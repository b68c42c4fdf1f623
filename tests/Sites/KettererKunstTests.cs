/*
 * Tests the KettererKunst parsers against stored pages. Each test stores page content under the
 * URLs the parser will request, crawls a sale or lot URL as Details or Results, and checks the
 * lots or fields that come back. A sale's listing spans two pages, and the second is requested by
 * POST with the paging values in the body, so PutSale has to run before any event crawl. Small
 * inline pages cover the warning for a listing without a lot block, the MaxLotsCount cutoff, and
 * the error for a lot page without its main block.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using CalleNix.Sites.KettererKunst;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class KettererKunstTests
    {
        /// <summary>
        /// The sale and lot URLs share anr=500. The lot URL adds obnr, and the first test reads
        /// that value back from each listed lot's URL.
        /// </summary>
        const string Sale = "http://www.kettererkunst.com/result.php?anr=500&shw=1";
        const string Lot = "http://www.kettererkunst.com/result.php?anr=500&obnr=1001";

        static void PutSale()
        {
            // The GET listing is stored under the sale URL itself. The next line stores the POST
            // listing under the bare result.php URL together with its exact request body.
            Cache.PutPage(Sale, "KettererKunst/event1.html");
            // The second listing page is asked for by POST.
            Cache.PutPage("http://www.kettererkunst.com/result.php", "KettererKunst/event2.html", "anr=500&shw=1&seite=2");
        }

        [Fact]
        public void Catalogue_event_gives_the_lots_of_every_page()
        {
            PutSale();
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            var lots = ev.Lots.Cast<KettererKunstLot>().ToList();
            // Query is "?anr=500&obnr=1001". Splitting on '&' gives "obnr=1001" as the second
            // piece, and Substring(5) drops "obnr=", which leaves "1001".
            Assert.Equal(new[] { "1001", "1002", "1003" }, lots.Select(l => l.URL.Query.Split('&')[1].Substring(5)));
            // lot_num_by_event runs 1, 2, 3 while the obnr values run 1001 to 1003, so the two
            // numbers are separate values.
            Assert.Equal(new[] { "1", "2", "3" }, lots.Select(l => l.lot_num_by_event));
        }

        [Fact]
        public void An_event_asked_with_post_data_reads_the_auction_number_from_it()
        {
            PutSale();
            // The URL has no query here, so the auction number can only come from PostData. The
            // factory must still return an event for the bare result.php URL.
            var p = new SiteCrawlParams { Url = new Uri("http://www.kettererkunst.com/result.php"), Type = CrawlType.Details,
                PostData = System.Text.Encoding.ASCII.GetBytes("anr=500&shw=1") };
            // CreateObject only builds the parser. Init with the same params does the parse, and
            // Lots is read only after that.
            var ev = (IEvent)CalleNixFactory.CreateObject(p);
            ((IParser)ev).Init(p);
            // Three lots means both listing pages were read, the same result as the GET crawl in
            // the first test.
            Assert.Equal(3, ev.Lots.Count());
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Lot, "KettererKunst/lot.html");
            var parser = Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("Hanna Weidlich", lot.Artist.FullSourceName);
            Assert.Equal("Blue Field", lot.Name);
            Assert.Equal("1961", lot.Created);
            Assert.Equal("Oil on canvas", lot.Medium);
            Assert.Equal("10,000", lot.Estimate);
            Assert.Equal("http://www.kettererkunst.com/img/1001.jpg", lot.Image);
            Assert.Equal("65 x 80 cm", lot.Measure);
            Assert.Equal("Galerie Sonne, Bern", lot.Provenance);
            Assert.True(lot.Signed);
        }

        [Fact]
        public void Results_event_gives_each_lots_price_from_the_listing()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Results)).Lots.ToList();
            Assert.Equal(new[] { "1", "2", "3" }, lots.Select(l => l.LotNum));
            // The third lot has no price in the listing, so Realized and Currency are both null
            // rather than empty strings.
            Assert.Equal(new[] { "12,000", "3,500", null }, lots.Select(l => l.Realized));
            Assert.Equal(new[] { "EUR", "EUR", null }, lots.Select(l => l.Currency));
        }

        [Fact]
        public void Results_event_keeps_the_event_messages_and_MaxLotsCount()
        {
            const string sale = "http://www.kettererkunst.com/result.php?anr=501&shw=1";
            // This page has a page form and an obnr input but no lot block. The Results crawl
            // records a Warning with this exact message.
            Cache.Put(sale, "<html><body><form name=\"seiten\"><button>1</button></form><input name=\"obnr\" value=\"2001\"></body></html>");
            var parser = Run(sale, CrawlType.Results);
            Assert.Contains(parser.Errors, e => e.Level == ExeptionLevel.Warning && e.UserMessage == "Could not retrieve lot_div element.");

            PutSale();
            // Of the three listed lots, only the first is returned when the maximum is 1.
            var ev = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "1" }, ev.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void Results_lot_gives_its_price()
        {
            Cache.PutPage(Lot, "KettererKunst/lot.html");
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("12,000", lot.Realized);
            Assert.Equal("EUR", lot.Currency);
        }

        [Fact]
        public void A_lot_page_without_its_main_block_is_an_error()
        {
            const string url = "http://www.kettererkunst.com/result.php?anr=500&obnr=9";
            // A page with none of the expected markup makes the Details crawl end with status
            // Error.
            Cache.Put(url, "<html><body><p>gone</p></body></html>");
            var lot = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, lot.Status);
            // The error message begins with the name of the missing element.
            Assert.Contains(lot.Errors, e => e.UserMessage.StartsWith("main_div"));
        }
    }
}
