/*
 * Tests of the parser for an auction site whose lot data lives on the sale page. A lot parser can
 * only be filled from its sale, either as one of the event's lots or, in a Results run, by finding
 * its row on the sale page. The static constructor stores the sale fixture once, and every test
 * reads it. The last test checks the three error cases: a lot run alone, a lot missing from its
 * sale, and a sale without lots.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class SeoulTests
    {
        const string Sale = "http://www.seoulauction.com/sale/123";

        /// <summary>
        /// Runs once, before the class is first used, so all tests share the cached sale page
        /// without storing it again.
        /// </summary>
        static SeoulTests()
        {
            Cache.PutPage(Sale, "Seoul/sale_123.html");
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            // Lot numbers can hold letters, as in 2A, and each lot URL is the sale URL plus /lot/
            // and the number.
            Assert.Equal(new[] { "1:" + Sale + "/lot/1", "2A:" + Sale + "/lot/2A" }, ev.Lots.Select(l => l.LotNum + ":" + l.URL).ToArray());
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lots = ((IEvent)Run(Sale, CrawlType.Details)).Lots.Cast<ILotDetails>().ToList();
            var lot = lots[0];
            ((IParser)lot).Init(new SiteCrawlParams { Url = lot.URL, Type = CrawlType.Details });
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("Han Dohyun (b.1950)", lot.Artist.FullSourceName);
            Assert.Equal("Blue Field", lot.Name);
            Assert.Equal("1975", lot.Created);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("72.7 x 60.6 cm", lot.Measure);
            Assert.True(lot.Signed);
            Assert.False(lots[1].Signed); // "unsigned"
            Assert.Equal("10000000-20000000", lot.Estimate);
            Assert.Equal("15000000", lot.Realized);
            Assert.Equal("KRW", lot.Currency);
            Assert.Equal("Seoul, Invented Gallery, 1976", lot.ExhibitionHistory);
            Assert.Equal("Private collection, Busan", lot.Provenance);
            Assert.Equal("http://www.seoulauction.com/img/123/1.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_result_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            // Lot 2A has the currency KRW but no price, so its price part is empty.
            Assert.Equal(new[] { "1:KRW:15000000", "2A:KRW:" }, ev.Lots.Select(l => l.LotNum + ":" + l.Currency + ":" + l.Realized).ToArray());
        }

        [Fact]
        public void Results_lot_takes_its_row_from_the_sale_page()
        {
            // No lot page is cached, so this Results run gets the lot's price from its row on the
            // sale page.
            var lot = (ILot)Run(Sale + "/lot/1", CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("15000000", lot.Realized);
            Assert.Equal("KRW", lot.Currency);
        }

        [Fact]
        public void A_lot_alone_a_lot_not_on_its_sale_or_a_sale_without_lots_reports_an_Error()
        {
            var alone = Run(Sale + "/lot/1", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, alone.Status);
            Assert.Contains(alone.Errors, e => e.UserMessage == "Lot must be initialized by Event.");

            // Lot 9 has no row on the sale page, so the run ends with Error status.
            var missing = Run(Sale + "/lot/9", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, missing.Status);
            Assert.Contains(missing.Errors, e => e.UserMessage == "Failed to find the lot on its sale page");

            Cache.Put("http://www.seoulauction.com/sale/124", "<div class=\"lot-list\"></div>");
            var empty = Run("http://www.seoulauction.com/sale/124", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, empty.Status);
            // A lot-list with no lots gives an empty Lots sequence, Error status and a message.
            Assert.Empty(((IEvent)empty).Lots);
            Assert.Contains(empty.Errors, e => e.UserMessage == "Failed to get lot_els");
        }
    }
}
