/*
 * Checks when a lot is dropped for a realized price below the price limit. Ignored wraps a price
 * and currency in the PricedLot stub and asks PriceLimitHelper, with CollectLessThanPriceLimit set
 * from collect_all. The tests cover the dollar threshold, conversion from other currencies, the
 * collect-all switch and a currency with no rate.
 */
using System;
using CalleNix;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Xunit;

namespace Tests
{
    public class PriceLimitTests
    {
        /// <summary>
        /// Minimal lot whose only varying values are Realized and Currency, so the helper sees just
        /// the price.
        /// </summary>
        class PricedLot : IParser, ILot
        {
            public event EventHandler StatusChanged;
            public ParseStatus Status => ParseStatus.Success;
            public ParseExeption[] Errors => new ParseExeption[0];
            public void Init(SiteCrawlParams crawlParam) { }
            public PricedLot(string realized, string currency) { Realized = realized; Currency = currency; }
            public Uri URL => null;
            public string LotNum => "1";
            public string Currency { get; }
            public string Realized { get; }
            public bool IsWithdrawn => false;
            public string ToolName => "test";
            public bool CanParseThisURL(SiteCrawlParams crawlParam) => false;
        }

        static bool Ignored(string realized, string currency, bool collect_all = false)
        {
            var lot = new PricedLot(realized, currency);
            return PriceLimitHelper.should_ignore_lot_becaue_it_is_below_price_limit(new SiteCrawlParams { CollectLessThanPriceLimit = collect_all }, lot);
        }

        [Fact]
        public void A_lot_below_the_limit_is_ignored_one_above_it_kept()
        {
            // 500 and 1,500 dollars sit either side of the limit. The comma in 1,500 is read as a
            // thousands separator.
            Assert.True(Ignored("500", "USD"));
            Assert.False(Ignored("1,500", "USD"));
            // 900 pounds are more than 1000 dollars.
            Assert.False(Ignored("900", "gbp"));
            // 100,000 yen are less.
            Assert.True(Ignored("100,000", "JPY"));
        }

        [Fact]
        public void Collecting_below_the_limit_keeps_every_lot()
        {
            Assert.False(Ignored("500", "USD", collect_all: true));
        }

        [Fact]
        public void A_currency_without_a_rate_is_kept()
        {
            // An unknown currency code gives no conversion, so the lot is kept even at 5.
            Assert.False(Ignored("5", "XXX"));
        }
    }
}
