/*
 * Classifies a crawl URL on the Menzies host as an event (catalogue) page or a lot page by its
 * host and path, and for lot pages also by its query string.
 */
using HtmlAgilityPack;
using CalleNix.Interfaces;
using System;
using System.Collections.Specialized;
using CalleNix.Helpers;
using System.Web;

namespace CalleNix.Sites.Menzies
{
    static class MenziesHelper
    {
        public const string site_host = "www.menziesartbrands.com";
        /// <summary>
        /// True when the lowercased host equals site_host and the path contains
        /// "/catelogue-details" followed by a slash or the end of the path. For example,
        /// "/catelogue-details/42" matches but "/catelogue-detailsX" does not.
        /// </summary>
        public static bool IsMenziesEventPage(SiteCrawlParams crawlParam)
        {
            NameValueCollection qscol;
            qscol = HttpUtility.ParseQueryString(crawlParam.Url.Query);
            return crawlParam.Url.Host.ToLower() == site_host && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "/catelogue-details(/|$)");
        }



        /// <summary>
        /// The host check applies to both alternatives: either "/auctions" with rm=view and any id
        /// value (even an empty one), or any path under "/items/".
        /// </summary>
        public static bool IsMenziesLotPage(SiteCrawlParams crawlParam)
        {
            NameValueCollection qscol;
            qscol = HttpUtility.ParseQueryString(crawlParam.Url.Query);
            return crawlParam.Url.Host.ToLower() == site_host && ((crawlParam.Url.AbsolutePath == "/auctions" && qscol["rm"] == "view" && qscol["id"] != null)
                   || crawlParam.Url.AbsolutePath.StartsWith("/items/"));
        }
    }
}
