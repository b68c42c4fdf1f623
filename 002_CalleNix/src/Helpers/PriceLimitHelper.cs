/*
 * Decides whether a parsed auction lot falls below a fixed price limit. It converts the lot's
 * realized price and estimate range through exchange_to_dollar_ht and compares them with
 * min_price. should_ignore_lot_becaue_it_is_below_price_limit picks the prices from the parser
 * object and passes them to is_below_price_limit, which turns the strings into numbers with
 * price_to_float_dollar and get_estimate_low_high. The static constructor fills the rate table. A
 * null table or an unknown currency makes a lot count as not below the limit.
 */
using CalleNix.Interfaces;
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalleNix.Helpers
{
    public partial class PriceLimitHelper
    {
        /// <summary>
        /// Compared with &gt;=, so a converted price of exactly 1000 counts as reaching the limit.
        /// </summary>
        public const int min_price = 1000;
        /// <summary>
        /// Keys are upper-case currency codes. Values are read back as float and divide a price, so
        /// each rate is units of that currency per dollar.
        /// </summary>
        public static Hashtable exchange_to_dollar_ht = null;

        /// <summary>
        /// Some values list several signs separated by commas, for example CNY with "¥" and "RMB".
        /// </summary>
        static Hashtable cur_synonym_ht = new Hashtable()
        {
            {"GBP", "£"},        
            {"EUR", "€"},
            {"AUD", "A$,AU$"},
            {"CHF", "Fr"},
            {"ANG", "ƒ"},
            {"HKD", "HK$"},
            {"SEK", "kr"},    
            {"ITL", "L"},   
            {"DKK", "kr"},
            {"NOK", "kr"},
            {"JPY", "¥"},
            {"CAD", "C$"},
            {"KRW", "₩"}, 
            {"MXN", "$"},
            {"NLG", "f"},
            {"TWD", "NT$"},                
            {"PLN", "zł"},
            {"CNY", "¥,RMB"},                                        
            {"DEM", "DM"},
        };

        static PriceLimitHelper()
        {
            fill_exchange_to_dollar_ht();            
        }

        public static bool should_ignore_lot_becaue_it_is_below_price_limit(Interfaces.SiteCrawlParams siteCrawlParams, IParser parserObject)
        {
            var ignore_lot = false;
            // Nothing is ignored when the crawl is set to collect lots under the limit.
            if (!siteCrawlParams.CollectLessThanPriceLimit)
            {
                if (parserObject.Status == ParseStatus.BelowPriceLimit)
                {
                    ignore_lot = true;
                }
                else
                {
                    // Checking realized and estimate prices. If all are below the price limit, consider the lot as too low
                    if (typeof(ILotDetails).IsAssignableFrom(parserObject.GetType()))
                    {
                        // ILotDetails is tested first, so an object implementing both interfaces
                        // is judged on its estimate as well as its realized price.
                        var lot_details = (ILotDetails)parserObject;
                        // Passing null for pb means no warning is recorded when the rate table or
                        // currency is missing.
                        if (is_below_price_limit(null, lot_details.Realized, lot_details.Estimate, lot_details.Currency))
                        {
                            ignore_lot = true;                            
                        }
                    }
                    else if (typeof(ILot).IsAssignableFrom(parserObject.GetType()))
                    {
                        var lot = (ILot)parserObject;
                        if (is_below_price_limit(null, lot.Realized, null, lot.Currency))
                        {
                            ignore_lot = true;
                        }
                    }
                }                
            }

            return ignore_lot;
        }

        public static bool is_below_price_limit(ParserBase pb, string realized, string estimate, string currency)
        {
            if (exchange_to_dollar_ht == null)
            {
                if (pb != null)
                {
                    pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "exchange_to_dollar_ht was not initialize. Ignoring price limit."));
                }                
                return false;
            }

            // currency must not be null; it is upper-cased to match the table keys.
            currency = currency.ToUpper();
            if (!exchange_to_dollar_ht.Contains(currency))
            {
                if (pb != null)
                {
                    pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format("Currency conversion for '{0}' is not available.", currency)));
                }                
                // Missing conversion data keeps the lot rather than dropping it.
                return false;
            }

            var cur_rate = (float)exchange_to_dollar_ht[currency];

            var total_price_float = price_to_float_dollar(realized, cur_rate);

            float estimate_price_low_float, estimate_price_high_float;
            
            get_estimate_low_high(estimate, out estimate_price_low_float, out estimate_price_high_float, cur_rate);

            // The lot is below the limit only when all three converted values are under min_price,
            // and empty or unparseable values count as 0. For example, at rate 1 with an empty
            // realized price and the estimate "800-1,200", the values are 0, 800 and 1200; 1200
            // reaches 1000, so the result is false.
            var any_price_at_limit = (estimate_price_low_float >= min_price || estimate_price_high_float >= min_price || total_price_float >= min_price);

            return any_price_at_limit == false;
        }

        private static float price_to_float_dollar(string price, float conv_rate)
        {
            if (string.IsNullOrEmpty(price))
            {
                return 0;
            }

            // Commas and whitespace are stripped, so "1,200" parses as 1200; dots remain and are
            // read under the current culture.
            price = Regex.Replace(price, "[,\\s]", "");
            float priceValue;
            if (!float.TryParse(price, out priceValue))
            {
                return 0;
            }

            // Divides by the rate, so 900 at a rate of 0.8 gives 1125.
            priceValue /= conv_rate;
            return priceValue;
        }

        private static bool get_estimate_low_high(string estimate, out float low, out float high, float conv_rate)
        {
            low = high = 0;

            if (string.IsNullOrEmpty(estimate)) return false;

            // A separator, either - or /, is required, so a single figure such as "800" gives no
            // match and leaves both bounds at 0. The "to" part is optional, and when it is absent
            // its group is empty, which makes high 0.
            var match = Regex.Match(estimate.Trim(), "(?<cur>[^\\d]*)?(?<from>[\\d\\.,\\s]+)(?<cur>[^\\d]*)?\\s*[\\-/]\\s*(((?<cur>[^\\d]*)\\s*)?(?<to>[\\d\\.,\\s]+))?");
            if (!match.Success) return false;

            low = price_to_float_dollar(match.Groups["from"].Value, conv_rate);
            high = price_to_float_dollar(match.Groups["to"].Value, conv_rate);

            return true;
            }
    }
}
