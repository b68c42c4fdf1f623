/*
 * Recognizes forever-auction.com URLs by host and path shape. A sale page path ends in
 * /auction/<digits> and a lot page path ends in /auction/<digits>/<digits>, so a lot path such as
 * /auction/12/345 fails the sale pattern.
 */
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System.Web;

namespace CalleNix.Sites.Forever
{
    internal static class ForeverHelper
    {
        /// <summary>
        /// Used as the pattern matched against the URL host in both checks.
        /// </summary>
        public const string site_end_url = "forever-auction.com";

        public static bool IsForeverEventPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host,
                                       site_end_url)
                   && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath,
                                          "/auction/\\d+$");
        }

        public static bool IsForeverLotPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host,
                                       site_end_url)
                   && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath,
                                          "/auction/\\d+/\\d+$");
        }
    }
}
