/*
 * Checks one auction site's parser against pages stored in the test cache. Each test registers
 * listing or lot markup under the exact URL the parser will request, runs a catalogue or results
 * crawl, and asserts on the returned status, errors and lot fields. Listing builds the paged
 * listing URL from the shared lots_per_page value and a page index. Item builds a minimal listing
 * row, so paging, repeated lots and missing elements can be tested without fixture files.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class SkinnerTests
    {
        const string Sale = "https://www.skinnerinc.com/auctions/2718";
        const string Lot12 = Sale + "/lots/12";

        // The listing page that SkinnerEvent asks for, page index start.
        static string Listing(string sale, string id, int start)
        {
            // This is read from the shared static at call time, so a test that changes
            // lots_per_page without restoring it would make these keys miss the URLs the event
            // requests.
            string n = GeneralHelper.lots_per_page.ToString();
            return sale + "?saleno=" + id + "&op=lots&display=list&sort_lot=1&limit=" + n + "&view=" + n + "&start=" + start;
        }

        /// <summary>
        /// Registers the first listing page (index 0) and the lot 12 page before each run, so event
        /// and lot tests share the same fixtures; the fixture listing holds lots 12 and 13.
        /// </summary>
        static IParser RunSale(string url, CrawlType type)
        {
            Cache.PutPage(Listing(Sale, "2718", 0), "Skinner/skinner_event.html");
            Cache.PutPage(Lot12, "Skinner/skinner_lot.html");
            return Run(url, type);
        }

        static string Item(int n, string price = "")
        {
            // Holds only what the listing reader needs: a lot_description div whose h2 link gives
            // the lot URL, and a dl holding the lot number. A price, when given, is appended
            // inside that dl; for example, Item(3, sold markup) yields lot 3 with Realized "900".
            return "<div class=\"clearfix item\"><div class=\"lot_description\"><h2><a href=\"/auctions/2719/lots/" + n + "\"></a></h2>"
                + "<dl><dt>Lot:</dt><dd>" + n + "</dd>" + price + "</dl></div></div>";
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var ev = RunSale(Sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ev.Status);
            var lots = ((IEvent)ev).Lots.ToArray();
            Assert.Equal(new[] { "12", "13" }, lots.Select(l => l.LotNum));
            // The lot URL read from the listing must equal the key the lot page is cached under.
            Assert.Equal(Lot12, lots[0].URL.ToString());
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lot = (ILotDetails)RunSale(Lot12, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Empty(((IParser)lot).Errors);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("Jane Doe (American, 1900-1980)", lot.Artist.FullSourceName);
            Assert.Equal("Harbor at Dusk", lot.Name);
            Assert.Equal("1950", lot.Created);
            Assert.Equal("1,000-1,500", lot.Estimate);
            Assert.Equal("Oil on canvas", lot.Medium);
            Assert.Equal("24 x 30 in.", lot.Measure);
            Assert.Equal("https://www.skinnerinc.com/images/2718-12.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_listing_prices()
        {
            var lots = ((IEvent)RunSale(Sale, CrawlType.Results)).Lots.ToArray();
            Assert.Equal(new[] { "12", "13" }, lots.Select(l => l.LotNum));
            Assert.Equal("1250", lots[0].Realized);
            Assert.Equal("$", lots[0].Currency);
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            var lot = (ILot)RunSale(Lot12, CrawlType.Results);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("1250", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void Event_follows_next_and_keeps_a_repeated_lot_once()
        {
            const string sale = "https://www.skinnerinc.com/auctions/2719";
            // Page 0 ends with a next link, so the event asks for start=1; page 1 has none, so
            // reading stops there. Lot 2 appears on both pages.
            Cache.Put(Listing(sale, "2719", 0), Item(1) + Item(2) + "<a class=\"next\"></a>");
            Cache.Put(Listing(sale, "2719", 1), Item(2) + Item(3, "<dt>Sold for:</dt><dd><span>$900</span></dd>"));
            var ev = Run(sale, CrawlType.Details);
            var lots = ((IEvent)ev).Lots.ToArray();
            Assert.Equal(new[] { "1", "2", "3" }, lots.Select(l => l.LotNum));
            // A sold price in a listing row is read even in a Details crawl, and "$900" becomes
            // "900".
            Assert.Equal("900", lots[2].Realized);
            // The repeated lot is logged as an error entry, yet it is kept only once in Lots.
            Assert.Contains(ev.Errors, e => e.UserMessage == "Multiple lot_num, Ignoring reoccurrence.");
        }

        [Fact]
        public void Missing_lot_description_or_number_is_an_error()
        {
            const string url = "https://www.skinnerinc.com/auctions/2718/lots/14";
            // With no lot_description div at all, the parser fails before it looks for the lot
            // number.
            Cache.Put(url, "<div class=\"lot-image\"><img src=\"/i.jpg\"></div>");
            var lot = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, lot.Status);
            Assert.Contains(lot.Errors, e => e.UserMessage == "could not get lot_description div.");

            // The same URL is registered again, and the second run must see this markup, which has
            // the div but no lot number.
            Cache.Put(url, "<div class=\"lot_description\"><h1>Jane Doe</h1></div>");
            lot = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, lot.Status);
            Assert.Contains(lot.Errors, e => e.UserMessage == "could not get lot_num_el.");
        }

        [Fact]
        public void Results_event_keeps_the_listing_errors()
        {
            // A URL with no numeric sale id cannot give an auction_id, and the Results event
            // reports this with an Error status.
            var ev = Run("https://www.skinnerinc.com/auctions/auction.php", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "could not get auction_id.");

            const string sale = "https://www.skinnerinc.com/auctions/2719";
            Cache.Put(Listing(sale, "2719", 0), Item(1) + Item(2) + "<a class=\"next\"></a>");
            Cache.Put(Listing(sale, "2719", 1), Item(2) + Item(3));
            // The Results crawl surfaces the same repeated-lot error that the listing reader logs.
            Assert.Contains(Run(sale, CrawlType.Results).Errors, e => e.UserMessage == "Multiple lot_num, Ignoring reoccurrence.");
        }
    }
}
