/*
 * Checks the site's parser on a sale page and a lot page, for both crawls. The static constructor
 * caches both shared pages once. Tests that need a broken or partial page cache their own URL,
 * without the /intl/ prefix. Headings carry the lot number and description separated by a bar. The
 * tests tell fatal errors ("Aborting") apart from kept lots ("Ignoring").
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class AuctionataTests
    {
        const string Sale = "https://www.auctionata.com/intl/s/1234/modern-paintings";
        const string Lot = "https://www.auctionata.com/intl/o/5678/harbour-at-dusk";

        /// <summary>
        /// Static constructor: it runs once before the class is first used. All tests share these
        /// two cached pages, and none of them writes over these URLs.
        /// </summary>
        static AuctionataTests()
        {
            Cache.PutPage(Sale, "Auctionata/sale.html");
            Cache.PutPage(Lot, "Auctionata/lot.html");
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            // Compared as AbsoluteUri, so the lot links must come out as full addresses, in page
            // order.
            Assert.Equal(new[] { Lot, "https://www.auctionata.com/intl/o/5679/still-life" }, ev.Lots.Select(l => l.URL.AbsoluteUri).ToArray());
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lot = (ILotDetails)Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("Mara Kestel", lot.Artist.FullSourceName);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("Oil on canvas", lot.Medium);
            Assert.Equal("60 x 80 cm", lot.Measure);
            Assert.True(lot.Signed);
            // Prices keep their decimals and thousands separators, and the currency is the euro
            // sign.
            Assert.Equal("800.00-1,500.00", lot.Estimate);
            Assert.Equal("1,200.00", lot.Realized);
            Assert.Equal("\u20ac", lot.Currency);
            Assert.Equal("https://www.auctionata.com/img/5678.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_result_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Results);
            // Each lot is flattened to number:currency:realized. Lot 13 has neither value, and
            // string concatenation turns null into nothing, so its entry is "13::".
            Assert.Equal(new[] { "12:\u20ac:1,200.00", "13::" }, ev.Lots.Select(l => l.LotNum + ":" + l.Currency + ":" + l.Realized).ToArray());
        }

        [Fact]
        public void Results_lot_gives_its_price()
        {
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("1,200.00", lot.Realized);
            Assert.Equal("\u20ac", lot.Currency);
        }

        [Fact]
        public void A_missing_heading_is_reported_as_an_Error()
        {
            const string sale = "https://www.auctionata.com/s/1235/broken";
            // The entry has a link but no title heading, so the event aborts for the whole sale.
            Cache.Put(sale, "<ul class=\"itemslist pattern\"><li><figure><a href=\"/o/1/x\"></a></figure></li></ul>");
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not retrieve lot_num_and_desc element. Aborting.");

            const string lot = "https://www.auctionata.com/o/1/x";
            // This h1 lacks the classes of the details element, so LotNum stays null and the error
            // is an abort.
            Cache.Put(lot, "<h1>12 | Mara Kestel, Harbour at Dusk</h1>");
            var result = (ILot)Run(lot, CrawlType.Results);
            Assert.Null(result.LotNum);
            Assert.Contains(((IParser)result).Errors, e => e.UserMessage == "Could not retrieve details_el. Aborting.");
        }

        [Fact]
        public void A_sale_entry_without_prices_or_a_lot_without_its_price_block_is_still_read()
        {
            const string sale = "https://www.auctionata.com/s/1236/no-prices";
            // The entry has its title but no prices; the event still succeeds with one lot.
            Cache.Put(sale, "<ul class=\"itemslist pattern\"><li><figure><a href=\"/o/2/y\"></a></figure>"
                + "<h3 class=\"item_title\"><a>14 | Otto Brenn, Dunes</a></h3></li></ul>");
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ev.Status);
            Assert.Single(((IEvent)ev).Lots);

            const string lot = "https://www.auctionata.com/o/2/y";
            Cache.Put(lot, "<h1 class=\"lot_item_name fll\">14 | Otto Brenn, Dunes</h1>");
            var res = (ILot)Run(lot, CrawlType.Results);
            Assert.Equal("14", res.LotNum);
            // A missing price block only adds an Ignoring error, and the number from the heading
            // is still set.
            Assert.Contains(((IParser)res).Errors, e => e.UserMessage == "Could not retrieve prices_el. Ignoring.");

            // With only an estimate heading, the currency is taken from it. Realized stays null
            // because no sold price is given.
            Cache.Put(lot, "<h1 class=\"lot_item_name fll\">14 | Otto Brenn, Dunes</h1><div class=\"boxesWrap fll\"><div><h3>Estimated &euro; 500.00</h3></div></div>");
            res = (ILot)Run(lot, CrawlType.Results);
            Assert.Null(res.Realized);
            Assert.Equal("\u20ac", res.Currency);
        }

        [Fact]
        public void Results_event_reports_the_sale_error_and_passes_on_the_lot_limit()
        {
            const string sale = "https://www.auctionata.com/s/1235/broken";
            Cache.Put(sale, "<ul class=\"itemslist pattern\"><li><figure><a href=\"/o/1/x\"></a></figure></li></ul>");
            var ev = Run(sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not retrieve lot_num_and_desc element. Aborting.");

            // The cap of one reaches the results lots, so only lot 12 comes back.
            var limited = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "12" }, limited.Lots.Select(l => l.LotNum));
        }
    }
}
