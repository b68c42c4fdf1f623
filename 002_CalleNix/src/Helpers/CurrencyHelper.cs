/*
 * Holds a fixed table of currencies, each pairing a three-letter code with a StringDictionary
 * holding its printed sign and, for a few, an alternative code, and uses the table to turn those
 * alternative codes back into the three-letter code. The static constructor builds the table once,
 * before any lookup runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using HtmlAgilityPack;
using System.Web;
using Newtonsoft.Json.Linq;

namespace CalleNix.Helpers
{
    public static class CurrencyHelper
    {        
        /// <summary>
        /// Table order matters, because fix_currency_code returns the first entry whose alternative
        /// code matches.
        /// </summary>
        static private MatchItem[] _CurrencyArr;

        static CurrencyHelper()
        {
            var currList = new List<MatchItem>();

            currList.AddRange(new List<MatchItem>(){
                new MatchItem("GBP", new StringDictionary(){{"sign", "£"}}),
                new MatchItem("USD", new StringDictionary(){{"sign", "$"} , {"code", "US$"}}),
                new MatchItem("EUR", new StringDictionary(){{"sign", "€"}}),
                new MatchItem("AUD", new StringDictionary(){{"sign", "A$"} , {"code", "AU$"}}),
                new MatchItem("CHF", new StringDictionary(){{"sign", "Fr"}}),
                new MatchItem("ANG", new StringDictionary(){{"sign", "ƒ"}}),
                new MatchItem("HKD", new StringDictionary(){{"sign", "$"} , {"code", "HK$"}}),
                new MatchItem("SEK", new StringDictionary(){{"sign", "kr"}}),
                new MatchItem("ITL", new StringDictionary(){{"sign", "L"}}),
                new MatchItem("DKK", new StringDictionary(){{"sign", "kr"}}),
                new MatchItem("NOK", new StringDictionary(){{"sign", "kr"}}),
                new MatchItem("SGD", new StringDictionary(){{"sign", "$"}}),
                new MatchItem("JPY", new StringDictionary(){{"sign", "¥"}}),
                new MatchItem("CAD", new StringDictionary(){{"sign", "C$"}}),
                new MatchItem("KRW", new StringDictionary(){{"sign", "₩"}}),
                new MatchItem("MXN", new StringDictionary(){{"sign", "$"}}),
                new MatchItem("NLG", new StringDictionary(){{"sign", "f"}}),
                new MatchItem("TWD", new StringDictionary(){{"sign", "NT$"}}),                
                new MatchItem("PLN", new StringDictionary(){{"sign", "zł"}}),
                new MatchItem("CNY", new StringDictionary(){{"sign", "¥"} , {"code", "RMB"}}),
                new MatchItem("DEM", new StringDictionary(){{"sign", "DM"}})
            });

            _CurrencyArr = currList.ToArray();
        }

        public static string fix_currency_code(string currStr)
        {
            // An entry without a "code" key yields null from the StringDictionary, which ?? turns
            // into an empty string. Only the stored code is upper-cased, so the caller must pass
            // upper-case text: "US$" becomes "USD", while "us$" finds no match.
            var found = _CurrencyArr.Where(t => t.AdditionalData != null && (t.AdditionalData["code"] ?? "").ToUpper() == currStr);

            if (found.Count() > 0)
            {
                return found.ElementAt(0).Name;
            }

            // Unmatched input comes back as given, so "EUR" stays "EUR" and a bare "$" stays "$".
            return currStr;
        }
    }
}
