/*
 * Classifies a crawl URL as an ArtAndObject event page or a single lot view; both tests require
 * the site host, and the URL fragment tells the two kinds apart.
 */
using System;
using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.ArtAndObject
{
    static class ArtAndObjectHelper
    {
        public const String site_end_url = "www.artandobject.co.nz";
        public const String absolutePath_begin = "/auctions/view/";

        /// <summary>
        /// Uri.Fragment begins with '#' whenever one is present, so event pages are only URLs with
        /// no fragment, such as /catalogue/123 or /auction/45_6/.
        /// </summary>
        public static Boolean IsArtAndObjectEventPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url)
                && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^/(auction-history/summary|auction|catalogue)/[\d_]+(/[^#]+(/|$)|/|$)")
                && !crawlParam.Url.Fragment.Contains("#");
        }
        /// <summary>
        /// Example: /catalogue/123/some-lot#large/7 is a lot page, while the same path with no
        /// fragment is an event page.
        /// </summary>
        public static Boolean IsArtAndObjectLotPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url)
                && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^/catalogue/[\d_]+/[^/]+")
                && RegexHelper.IsMatch(crawlParam.Url.Fragment, @"#large/\d+");
        }
    }
}
