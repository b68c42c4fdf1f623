/*
 * Classifies crawl URLs as Auctionata pages: the host must match the pattern ending in
 * auctionata.com, and the path must start with /s/ or /intl/s/ plus digits for an event, or /o/ or
 * /intl/o/ plus digits for a lot, each followed by a slash.
 */
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Auctionata
{
    static class AuctionataHelper
    {
        const string site_end_url_re = "auctionata.com$";

        public static bool IsAuctionataEventPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url_re) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^/(intl/)?s/\d+/");
        }

        public static bool IsAuctionataLotPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url_re) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^(/intl)?/o/\d+/");
        }
    }
}
