/*
 * Recognizes Wright auction URLs. Both checks require the host to end with the site name. They
 * then test the path against two layouts: a dated /auctions/yyyy/mm/name path and an
 * /auctions/view/id/id path. An event page is either layout with an optional trailing slash. A lot
 * page is either layout followed by one more segment.
 */
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Wright
{
	internal static class WrightHelper
	{
        /// <summary>
        /// Applied to the host with only an end anchor.
        /// </summary>
        private const string site_end_url_re = @"www.wright20.com$";
        private const string absolutePath_begin_1_re = @"/auctions/\d{4}/\d{2}/[^/]+";
        /// <summary>
        /// This can reference wright_id_re although that is declared below, because a const is a
        /// compile-time value. Both id slots use the same pattern rather than a back-reference, so
        /// the two ids need not be equal.
        /// </summary>
        private static string absolutePath_begin_2_re = string.Format ("/auctions/view/{0}/{0}", wright_id_re);
        private const string wright_id_re = @"[A-Z0-9]{4,5}";

        public static bool IsWrightEventPage (SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch (crawlParam.Url.Host, site_end_url_re)
                && (RegexHelper.IsMatch (crawlParam.Url.AbsolutePath, string.Format ("^{0}/?$", absolutePath_begin_1_re))
                || RegexHelper.IsMatch (crawlParam.Url.AbsolutePath, string.Format ("^{0}/?$", absolutePath_begin_2_re))
                )
                ;
        }

        /// <summary>
        /// Example: "/auctions/2016/01/sale/" is an event page, since "/?$" absorbs the slash, but
        /// not a lot page, because ".+" needs at least one character after the slash.
        /// "/auctions/2016/01/sale/lot-5" is a lot page.
        /// </summary>
        public static bool IsWrightLotPage (SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch (crawlParam.Url.Host, site_end_url_re)
                && (RegexHelper.IsMatch (crawlParam.Url.AbsolutePath, string.Format ("^{0}/.+$", absolutePath_begin_1_re))
                || RegexHelper.IsMatch (crawlParam.Url.AbsolutePath, string.Format ("^{0}/[^/]+/?$", absolutePath_begin_2_re))
                )
                ;
        }
    }
}
