/*
 * Tests of the parser for an auction site whose sale and lot URLs are rewritten before fetching. A
 * sale under /de or an all-objects path is read from the English list view with Language=eng, and
 * a lot URL gets &Language=eng appended, so the cache holds only the rewritten URLs. Item builds
 * synthetic listing entries for the paging, price-format and lot-count tests. The listing's
 * counter, for example "1 to 20 from 21", drives paging through &_start and a check of the total.
 * That check ends the run with an error when lots are missing, unless a lot limit stopped the
 * reading first.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class QuittenbaumTests
    {
        const string Host = "https://www.quittenbaum.de";

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            Cache.PutPage(Host + "/en/Auktion/Q42?kindOfListView=listView&Language=eng", "Quittenbaum/event.html");
            // Only the English list-view URL is cached, so the /de sale URL must be rewritten to
            // it to get any lots.
            var ev = (IEvent)Run(Host + "/de/Auktion/Q42", CrawlType.Details);
            var lots = ev.Lots.ToList();
            Assert.Equal(2, lots.Count);
            Assert.Equal(Host + "/en/objectDetail.php?objId=701&p=1", lots[0].URL.ToString());
            Assert.Equal("101", lots[0].LotNum);
            // Even a Details run on the sale takes the realized price and currency from the
            // listing.
            Assert.Equal("1200", lots[0].Realized);
            Assert.Equal("EUR", lots[0].Currency);
            // An unsold lot keeps no price.
            Assert.Equal("102", lots[1].LotNum);
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Host + "/en/objectDetail.php?objId=701&Language=eng", "Quittenbaum/lot.html");
            // The run asks for the lot URL with &Language=eng appended, which is the only form
            // cached.
            var lot = (ILotDetails)Run(Host + "/en/objectDetail.php?objId=701", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("101", lot.LotNum);
            Assert.Equal("Table lamp", lot.Name);
            Assert.Equal("c. 1925", lot.Created);
            Assert.Equal("Hanna Vogelsang", lot.Artist.FullSourceName);
            // The estimate keeps its spaces around the hyphen and loses its currency.
            Assert.Equal("1000 - 1500", lot.Estimate);
            Assert.Equal("1200", lot.Realized);
            Assert.Equal("EUR", lot.Currency);
            Assert.Equal(Host + "/img/701_1.jpg", lot.Image);
            Assert.Equal("Brass and opal glass", lot.Medium);
            Assert.Equal("Height 45 cm", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("Private collection, Kiel", lot.Provenance);
        }

        [Fact]
        public void Results_event_gives_result_lots()
        {
            Cache.PutPage(Host + "/en/Auktion/Q42?kindOfListView=listView&Language=eng", "Quittenbaum/event.html");
            // An all-objects path names the sale between "__" marks.
            var ev = (IEvent)Run(Host + "/all_objects_from_auction_Design__Q42__.html", CrawlType.Results);
            Assert.Equal(new[] { "101", "102" }, ev.Lots.Select(l => l.LotNum));
            Assert.Equal("1200", ev.Lots.First().Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            Cache.PutPage(Host + "/en/objectDetail.php?objId=701&Language=eng", "Quittenbaum/lot.html");
            var lot = (ILot)Run(Host + "/en/objectDetail.php?objId=701", CrawlType.Results);
            Assert.Equal("101", lot.LotNum);
            Assert.Equal("1200", lot.Realized);
            Assert.Equal("EUR", lot.Currency);
            Assert.False(lot.IsWithdrawn);
        }

        /// <summary>
        /// Builds one listing entry for lot n, with an award of n followed by a 0, so n=21 gives
        /// "210 EUR", and a relative link to objId n.
        /// </summary>
        static string Item(int n)
        {
            return "<div class=\"item \"><p><strong>Lot: Nr. " + n + "</strong></p><p>Award: " + n + "0 EUR</p>"
                + "<a href=\"en/objectDetail.php?objId=" + n + "\">x</a></div>";
        }

        [Fact]
        public void A_sale_of_more_than_twenty_lots_is_read_page_by_page()
        {
            string list = Host + "/en/Auktion/Q77?kindOfListView=listView&Language=eng";
            // The counter "1 to 20 from 21" means 20 lots on this page out of 21, so the parser
            // has to fetch the &_start=20 page for the last one.
            Cache.Put(list, "<section>All Lots<nav><a>1</a>1 to 20 from 21</nav></section><section>"
                + string.Concat(Enumerable.Range(1, 20).Select(Item)) + "</section>");
            Cache.Put(list + "&_start=20", "<section>" + Item(21) + "</section>");
            var ev = (IEvent)Run(Host + "/en/Auktion/Q77", CrawlType.Details);
            Assert.Equal(21, ev.Lots.Count());
            Assert.Equal("21", ev.Lots.Last().LotNum);
            // The award "210 EUR" of Item(21) becomes Realized "210", with the currency split off.
            Assert.Equal("210", ev.Lots.Last().Realized);
        }

        [Fact]
        public void A_lot_page_without_its_details_reports_an_error()
        {
            Cache.Put(Host + "/en/objectDetail.php?objId=9&Language=eng", "<html><body><article></article></body></html>");
            var lot = Run(Host + "/en/objectDetail.php?objId=9", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, lot.Status);
            // An article with no detail blocks ends with Error status and the abort message, not
            // an exception.
            Assert.Contains(lot.Errors, e => e.UserMessage == "Couldn't get col_left_details element. Aborting");
        }
    

        [Fact]
        public void A_small_sale_counter_and_prices_with_thousands_separators()
        {
            // The Replace turns the first award into "1,200 EUR", and the expected Realized keeps
            // the comma.
            Cache.Put(Host + "/en/Auktion/Q50?kindOfListView=listView&Language=eng", "<section>All Lots<nav><a>1</a>1 to 2 from 2</nav></section><section>"
                + Item(1).Replace("10 EUR", "1,200 EUR") + Item(2) + "</section>");
            var ev = (IEvent)Run(Host + "/en/Auktion/Q50", CrawlType.Details);
            Assert.Equal(new[] { "1,200", "20" }, ev.Lots.Select(l => l.Realized));

            // The lot page reads them the same way, and a description ending in "cat" is no notes.
            Cache.Put(Host + "/en/objectDetail.php?objId=703&Language=eng", "<article><aside><h2>Vase</h2><dl><dt>Lot</dt><dd>Nr. 1</dd>"
                + "<dt>Estimate</dt><dd>1,000 - 1,500 EUR</dd><dt>Award:</dt><dd>1,200 EUR</dd></dl></aside><aside><p>Brass</p><p>cat</p></aside></article>");
            var lot = (ILotDetails)Run(Host + "/en/objectDetail.php?objId=703", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            // "1,000 - 1,500 EUR" keeps its separators and spaced hyphen and loses the currency
            // suffix.
            Assert.Equal("1,000 - 1,500", lot.Estimate);
            Assert.Equal("1,200", lot.Realized);
            Assert.Equal("EUR", lot.Currency);
        }

        [Fact]
        public void Lots_short_of_the_counter_are_an_error_unless_MaxLotsCount_stopped_them()
        {
            // The counter claims 3 lots, but the page holds two and no further page is cached, so
            // both crawl types end with the total-lots error.
            Cache.Put(Host + "/en/Auktion/Q51?kindOfListView=listView&Language=eng", "<section>All Lots<nav><a>1</a>1 to 20 from 3</nav></section><section>"
                + Item(1) + Item(2) + "</section>");
            foreach (CrawlType type in new[] { CrawlType.Details, CrawlType.Results })
            {
                var ev = Run(Host + "/en/Auktion/Q51", type);
                Assert.Equal(ParseStatus.Error, ev.Status);
                Assert.Contains(ev.Errors, e => e.UserMessage == "Total Lots is not as expected. Aborting.");
            }

            Cache.PutPage(Host + "/en/Auktion/Q42?kindOfListView=listView&Language=eng", "Quittenbaum/event.html");
            foreach (CrawlType type in new[] { CrawlType.Details, CrawlType.Results })
            {
                // A limit of 1 stops reading before the total is checked, so the two-lot fixture
                // gives Success, no errors and only lot 101.
                var ev = RunWithMax(Host + "/en/Auktion/Q42", type, 1);
                Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
                Assert.Empty(((IParser)ev).Errors);
                Assert.Equal(new[] { "101" }, ev.Lots.Select(l => l.LotNum));
            }
        }
    }
}
