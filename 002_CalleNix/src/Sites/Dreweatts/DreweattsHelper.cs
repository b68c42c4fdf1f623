/*
 * Classifies Dreweatts URLs as sale or lot pages by path, host and query, for the crawlers'
 * CanParseThisURL checks.
 */
using CalleNix.Interfaces;
using System.Web;
using CalleNix.Helpers;

namespace CalleNix.Sites.Dreweatts
{
    static class DreweattsHelper
    {
        public const string site_end_url = "dreweatts.com";

        public static bool IsDreweattsEventPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "^/auctions/sale-details/$") && is_dreweatts_lot_or_event_page(crawlParam, false);
        }

        public static bool IsDreweattsLotPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "^/auctions/lot-details/$") && is_dreweatts_lot_or_event_page(crawlParam, true);
        }

        static bool is_dreweatts_lot_or_event_page(SiteCrawlParams crawlParam, bool is_lot_page)
        {
            var query = HttpUtility.ParseQueryString(crawlParam.Url.Query);
            // The comparison reads as (lotId present) == is_lot_page, so a sale page must lack
            // lotId and a lot page must have it; both need saleId.
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && query["saleId"] != null && query["lotId"] != null == is_lot_page;
        }
    }
}
