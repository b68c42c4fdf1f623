/*
 * Sorts Quittenbaum crawl URLs into event pages and lot pages by testing the URL host and path
 * against fixed patterns.
 */
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Quittenbaum
{
    static class QuittenbaumHelper
    {
        public const string site_end_url = "quittenbaum.de";
        public const string all_objects_from_auction_AbsolutePath_format_begin = "all_objects_from_auction_";

        public static bool IsQuittenbaumEventPage(SiteCrawlParams crawlParam)
        {
            // && binds tighter than ||, so a path that contains the all_objects prefix counts as
            // an event page whatever the host is.
            return
				   crawlParam.Url.Host.IsMatch(site_end_url) && crawlParam.Url.AbsolutePath.IsMatch(@"/Auktion/")
                || crawlParam.Url.AbsolutePath.IsMatch(all_objects_from_auction_AbsolutePath_format_begin);
        }

        public static bool IsQuittenbaumLotPage(SiteCrawlParams crawlParam)
        {
            return crawlParam.Url.Host.IsMatch(site_end_url)
               && crawlParam.Url.AbsolutePath.IsMatch(@"/(objectDetail|index)\.php");
        }
    }
}
