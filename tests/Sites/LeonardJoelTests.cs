/*
 * Tests the Leonard Joel parsers. The event reads a sale's listing page by page by appending pg=N
 * to the sale URL, and it needs a page count on the first page. PutSale stores two listing pages.
 * Lot pages are fullCatalogue.asp URLs whose salelot joins the sale number and lot number with a
 * hyphen, and a lot number may carry a letter, as in 2A. Inline pages cover a missing page count,
 * an empty last page, a results lot without details, and a section header alone on the last line.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using CalleNix.Sites.LeonardJoel;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class LeonardJoelTests
    {
        const string Host = "https://auctions.leonardjoel.com.au";
        const string Sale = Host + "/asp/searchresults.asp?sale_no=100";
        const string Lot = Host + "/asp/fullCatalogue.asp?salelot=100-1";

        static void PutSale()
        {
            // The plain sale URL is never stored. The event requests it with &pg=1 and &pg=2
            // appended.
            Cache.PutPage(Sale + "&pg=1", "LeonardJoel/event1.html");
            Cache.PutPage(Sale + "&pg=2", "LeonardJoel/event2.html");
        }

        [Fact]
        public void Catalogue_event_gives_the_lots_of_every_page()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Details)).Lots.Cast<LeonardJoelLot>().ToList();
            Assert.Equal(new[] { Lot, Host + "/asp/fullCatalogue.asp?salelot=100-2A", Host + "/asp/fullCatalogue.asp?salelot=100-3" },
                lots.Select(l => l.URL.ToString()));
            // Each lot_num_from_event equals the part after the hyphen in its salelot. For
            // example, "100-2A" gives "2A".
            Assert.Equal(new[] { "1", "2A", "3" }, lots.Select(l => l.lot_num_from_event));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Lot, "LeonardJoel/lot.html");
            var parser = Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("Tom Arden", lot.Artist.FullSourceName);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("1972", lot.Created);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("60 x 90 cm", lot.Measure);
            Assert.Equal("$2,000 - 3,000", lot.Estimate);
            Assert.True(lot.Signed);
            Assert.Equal("Private collection\nSydney", lot.Provenance);
            Assert.Equal("https://images.leonardjoel.com.au/100-1.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_the_sold_prices()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Results)).Lots.ToList();
            Assert.Equal(new[] { "1", "2A", "3" }, lots.Select(l => l.LotNum));
            // Lot 2A has no price in the listing, so Realized and Currency are null. For the
            // others, Currency is the "$" sign, not a code.
            Assert.Equal(new[] { "$2,400", null, "$900" }, lots.Select(l => l.Realized));
            Assert.Equal(new[] { "$", null, "$" }, lots.Select(l => l.Currency));
        }

        [Fact]
        public void Results_lot_gives_its_price()
        {
            Cache.PutPage(Lot, "LeonardJoel/lot.html");
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("$2,400", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void An_event_page_without_its_page_count_is_an_error()
        {
            const string url = Host + "/asp/searchresults.asp?sale_no=101";
            // Page one has a lot article but no page count. Both crawl types stop with the same
            // message.
            Cache.Put(url + "&pg=1", "<html><body><article class=\"lot\"></article></body></html>");
            foreach (var type in new[] { CrawlType.Details, CrawlType.Results })
            {
                var ev = Run(url, type);
                Assert.Equal(ParseStatus.Error, ev.Status);
                Assert.Contains(ev.Errors, e => e.UserMessage == "Total Number of Pages Not Found. Aborting.");
            }
        }

        [Fact]
        public void An_empty_last_page_keeps_the_lots_before_it()
        {
            const string url = Host + "/asp/searchresults.asp?sale_no=102";
            Cache.PutPage(url + "&pg=1", "LeonardJoel/event1.html");
            // Page two has no lots, and the two lots from page one are still returned.
            Cache.Put(url + "&pg=2", "<html><body><p>No lots</p></body></html>");
            var ev = (IEvent)Run(url, CrawlType.Details);
            Assert.Equal(new[] { Lot, Host + "/asp/fullCatalogue.asp?salelot=100-2A" }, ev.Lots.Select(l => l.URL.ToString()));
        }

        [Fact]
        public void Results_event_stops_at_MaxLotsCount()
        {
            PutSale();
            var ev = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "1" }, ev.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void A_results_lot_page_without_details_is_an_error()
        {
            const string url = Host + "/asp/fullCatalogue.asp?salelot=100-5";
            // The lot number span is present but the details div is not. The result is an Error,
            // but LotNum is already "5", so the number is read before the details.
            Cache.Put(url, "<html><body><span class=\"lot-no\">Lot 5</span></body></html>");
            var lot = Run(url, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, lot.Status);
            Assert.Contains(lot.Errors, e => e.UserMessage == "could not get details_el. Aborting.");
            Assert.Equal("5", ((ILot)lot).LotNum);
        }

        [Theory]
        [InlineData("PROVENANCE:")]
        [InlineData("EXHIBITIONS:")]
        public void A_section_header_on_the_last_line_is_read(string header)
        {
            const string url = Host + "/asp/fullCatalogue.asp?salelot=100-4";
            // The details paragraph is artist, then name, then a header alone on the last line
            // with nothing after it. The parse still succeeds with "Bay" as the name.
            Cache.Put(url, "<html><body><span class=\"lot-no\">Lot 4</span><div class=\"details\"><p>Tom Arden<br>Bay<br>" + header + "</p></div></body></html>");
            var parser = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            Assert.Equal("Bay", ((ILotDetails)parser).Name);
        }
    }
}
