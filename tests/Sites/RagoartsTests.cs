/*
 * Tests of the parser for an auction site whose sale listing is always read from ?page=1, whatever
 * page the URL asks for. Each lot block is a lot-set with a lot-img link and a lot-info holding
 * the number and a detail line. RunSale stores the listing and the page of lot 101 before each
 * run, so results runs can fall back to that lot page when the listing has no usable price. The
 * tests cover skipped empty lots, withdrawn lots, blocks without info, listings without blocks, a
 * lot limit and lot pages in several layouts.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class RagoartsTests
    {
        const string Sale = "https://www.ragoarts.com/auctions/2019/06/15/modern-design";
        const string Lot101 = Sale + "/101-blue-bowl";

        /// <summary>
        /// Both pages are stored on every call, whatever URL is run, so any sale or lot test can
        /// reach the listing and the lot-101 page.
        /// </summary>
        static IParser RunSale(string url, CrawlType type)
        {
            Cache.PutPage(Sale + "?page=1", "Ragoarts/event.html");
            Cache.PutPage(Lot101, "Ragoarts/lot.html");
            return Run(url, type);
        }

        [Fact]
        public void Catalogue_event_reads_the_first_page_and_skips_no_lot()
        {
            // The URL asks for page 3, but only ?page=1 is cached, so the parser must read page 1.
            // Lot 103 is empty and is skipped with a message while the run still succeeds.
            var ev = RunSale(Sale + "?page=3", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ev.Status);
            Assert.Equal(new[] { Sale + "/101-blue-bowl", Sale + "/102-red-vase" },
                ((IEvent)ev).Lots.Select(l => l.URL.ToString()));
            Assert.Contains(ev.Errors, e => e.UserMessage == "Lot: 103 is empty. Skipping.");
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lot = (ILotDetails)RunSale(Lot101, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("101", lot.LotNum);
            Assert.Equal("Ada Brook", lot.Artist.FullSourceName);
            Assert.Equal("Blue Bowl", lot.Name);
            Assert.Equal("glazed stoneware", lot.Medium);
            Assert.Equal("6 x 8 in.", lot.Measure);
            Assert.Equal("Estate of Carl Moss", lot.Provenance);
            Assert.True(lot.Signed);
            // The estimate keeps its thousands separators and spaced hyphen.
            Assert.Equal("1,000 - 2,000", lot.Estimate);
            Assert.Equal("https://www.ragoarts.com/img/101-large.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_reads_prices_from_the_listing()
        {
            var lots = ((IEvent)RunSale(Sale, CrawlType.Results)).Lots.ToArray();
            Assert.Equal(new[] { "101", "102" }, lots.Select(l => l.LotNum));
            Assert.Equal("1,200", lots[0].Realized);
            // The listing gives the currency as the code "USD", while the lot page gives "$" for
            // the same lot, so the form depends on where the price was read.
            Assert.Equal("USD", lots[0].Currency);
            // Lot 102 has no price in the listing and comes back with a null Realized.
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            var lot = (ILot)RunSale(Lot101, CrawlType.Results);
            Assert.Equal("101", lot.LotNum);
            Assert.Equal("1,200", lot.Realized);
            Assert.Equal("$", lot.Currency);
            Assert.False(lot.IsWithdrawn);
        }

        [Fact]
        public void Results_lot_withdrawn()
        {
            const string url = "https://www.ragoarts.com/auctions/2019/06/15/modern-design/104";
            // The lot page holds only a number, a WITHDRAWN paragraph and a name, and the Results
            // run marks the lot withdrawn.
            Cache.Put(url, "<p class=\"lot-number\">104</p><p>WITHDRAWN</p><div><p>Green Dish</p></div>");
            var lot = (ILot)Run(url, CrawlType.Results);
            Assert.True(lot.IsWithdrawn);
            Assert.Equal("104", lot.LotNum);
        }

        [Fact]
        public void Results_event_falls_back_to_the_lot_page_for_a_plain_price()
        {
            const string other = "https://www.ragoarts.com/auctions/2019/06/16/other";
            // The detail line "Sale Price: $1,200" is not parsed from the listing. The parser
            // records that and crawls the lot-101 page stored by RunSale, which gives "1,200" and
            // "$".
            Cache.Put(other + "?page=1", "<div><div class=\"lot-set\"><div class=\"lot-img\"><a href=\"/auctions/2019/06/15/modern-design/101-blue-bowl\"></a></div>"
                + "<div class=\"lot-info\"><p class=\"lot-number\">101</p><p class=\"lot-detail\">Sale Price: $1,200</p></div></div></div>");
            var ev = RunSale(other, CrawlType.Results);
            var lot = ((IEvent)ev).Lots.Single();
            Assert.Equal("1,200", lot.Realized);
            Assert.Equal("$", lot.Currency);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Failed to parse realized_str_from_event. Crawling the Lot Page.");
        }

        [Fact]
        public void Event_without_lot_info_is_an_error()
        {
            const string bad = "https://www.ragoarts.com/auctions/2019/06/17/bad";
            // The lot-set has an image link but no lot-info, so the Details run ends with Error
            // status.
            Cache.Put(bad + "?page=1", "<div><div class=\"lot-set\"><div class=\"lot-img\"><a href=\"/x/y\"></a></div></div></div>");
            var ev = Run(bad, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Failed to get Lot Info Element. Aborting.");
        }
    

        [Fact]
        public void A_listing_without_lot_blocks_is_an_error_in_both_jobs()
        {
            const string empty = "https://www.ragoarts.com/auctions/2019/06/18/empty";
            // A listing with no lot-set blocks fails the same way in both crawl types.
            Cache.Put(empty + "?page=1", "<html><body><div id=\"lots\"></div></body></html>");
            foreach (CrawlType type in new[] { CrawlType.Details, CrawlType.Results })
            {
                var ev = Run(empty, type);
                Assert.Equal(ParseStatus.Error, ev.Status);
                Assert.Contains(ev.Errors, e => e.UserMessage == "Failed to get Lot Elements. Aborting.");
            }
        }

        [Fact]
        public void Results_event_keeps_to_MaxLotsCount()
        {
            Cache.PutPage(Sale + "?page=1", "Ragoarts/event.html");
            // With a limit of 1, only the first lot of the stored listing is returned.
            var ev = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "101" }, ev.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void Listing_lines_a_price_before_NO_LOT_or_no_price_at_all()
        {
            const string mixed = "https://www.ragoarts.com/auctions/2019/06/18/mixed";
            // Lot 101 shows only an estimate, and lot 2 shows "Sale Price: $0" followed by NO LOT;
            // only lot 101 is kept.
            Cache.Put(mixed + "?page=1", "<div><div class=\"lot-set\"><div class=\"lot-img\"><a href=\"/auctions/2019/06/15/modern-design/101-blue-bowl\"></a></div>"
                + "<div class=\"lot-info\"><p class=\"lot-number\">101</p><p class=\"lot-detail\">Estimate: $1,000 - 2,000</p></div></div>"
                + "<div class=\"lot-set\"><div class=\"lot-img\"><a href=\"/x/2\"></a></div>"
                + "<div class=\"lot-info\"><p class=\"lot-number\">2</p><p class=\"lot-detail\">Sale Price: $0\nNO LOT</p></div></div></div>");
            Assert.Equal(new[] { Lot101 }, ((IEvent)RunSale(mixed, CrawlType.Details)).Lots.Select(l => l.URL.ToString()));
            // Lot 101 has no price in the listing, so its lot page gives it.
            var lot = ((IEvent)RunSale(mixed, CrawlType.Results)).Lots.Single();
            Assert.Equal("1,200", lot.Realized);
        }

        [Fact]
        public void Lot_pages_missing_parts_still_parse()
        {
            // Each entry pairs a lot page body with the expected Name, where null means no name is
            // found.
            var pages = new[]
            {
                // No lot number paragraph and no description block.
                new[] { "<div class=\"lot-info\"><p>Ada Brook</p><div><p>Blue Bowl</p></div></div>", null },
                // Nothing after the artist paragraph, and a description without paragraphs.
                new[] { "<p class=\"lot-number\">7</p><p>Ada Brook</p><div class=\"description\"></div>", null },
                // Footer layout: a title without paragraphs, then one ending in the estimate label.
                new[] { "<div id=\"lot-footer\"><div class=\"lot-title\"></div><div id=\"lot-body\">Blue Bowl</div></div>", "Blue Bowl" },
                new[] { "<div id=\"lot-footer\"><div class=\"lot-title\"><p class=\"lot-title\">Ada Brook</p><p>Estimate:</p></div>"
                    + "<div id=\"lot-body\">Blue Bowl</div></div>", "Blue Bowl" },
            };
            for (int i = 0; i < pages.Length; i++)
            {
                // Each page gets its own URL, /200 to /203, so the cache entries do not overwrite
                // each other.
                string url = Sale + "/20" + i;
                Cache.Put(url, "<html><body>" + pages[i][0] + "</body></html>");
                var lot = (ILotDetails)Run(url, CrawlType.Details);
                Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
                // The first two layouts give a null Name, and the footer layouts take the name
                // from lot-body, even when the title block is empty or ends in the estimate label.
                Assert.Equal(pages[i][1], lot.Name);
            }
        }
    }
}
