using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Seoul
{
    /// <summary>
    /// Sorts the site's URLs: a sale page is /sale/&lt;sale id&gt;, and a lot page adds
    /// /lot/&lt;lot id&gt; to it, so a lot URL always names its sale.
    /// </summary>
    internal static class SeoulHelper
    {
        //http://www.seoulauction.com/sale/123
        //http://www.seoulauction.com/sale/123/lot/7
        public const string site_end_url = "seoulauction.com";

        public static bool IsSeoulEventPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^/sale/\d+/?$");
        }

        public static bool IsSeoulLotPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^/sale/\d+/lot/[^/]+/?$");
        }
    }
}
