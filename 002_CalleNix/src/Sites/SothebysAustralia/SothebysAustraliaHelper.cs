using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.SothebysAustralia
{
    static class SothebysAustraliaHelper
    {
        public const string site_end_url = "sothebysaustralia.com.au";

        /// <summary>
        /// Event paths are "/catalogue/&lt;id&gt;" and "/list/&lt;id&gt;", with an optional
        /// trailing "/".
        /// </summary>
        public static bool IsSothebysAustraliaEventPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url)
                && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^/(catalogue|list)/\w+/?$");
        }

        /// <summary>
        /// A lot path is "/lot/&lt;id&gt;", the href of the listing's listItemImg link.
        /// </summary>
        public static bool IsSothebysAustraliaLotPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url)
                && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^/lot/\w+/?$");
        }
    }
}
