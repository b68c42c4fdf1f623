/*
 * Holds the URL tests that route auction pages to the event and lot parsers, matching either of
 * two auction hosts. Event pages are a numeric catalog path at the end of the URL or a
 * search-results script, lot pages a lot-detail or full-catalogue path, and an ISO-8859-1 encoding
 * is shared.
 */
using System.Text;

using HtmlAgilityPack;

using CalleNix.Interfaces;
using CalleNix.Helpers;

using System.Text.RegularExpressions;

namespace CalleNix.Sites.Freemans
{
    static class FreemansHelper
    {
        public  static bool IsFreemansEventPage(SiteCrawlParams crawlParam)
        {
            bool match = Regex.IsMatch(crawlParam.Url.ToString(), @"auctions.(freemansauction|lyonandturnbull).com/((auction-catalog/\d+$)|(asp/searchresults\.asp))");
            return match;
        }

        public static bool IsFreemansLotPage(SiteCrawlParams crawlParam)
        {
            bool match = Regex.IsMatch(crawlParam.Url.ToString(), @"auctions.(freemansauction|lyonandturnbull).com/(auction-lot-detail|asp/fullcatalogue\.asp)");
            return match;
        }
        public static Encoding freemans_html_enc = Encoding.GetEncoding("ISO-8859-1");
    }
}
