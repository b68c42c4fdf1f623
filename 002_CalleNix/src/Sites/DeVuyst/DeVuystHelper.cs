/*
 * Recognizes this site's event listing and lot pages from a crawl URL. Each check compares the
 * lower-cased host with the constant and tests the path with an IsMatch pattern. Event paths must
 * end in all-works, with an optional trailing slash.
 */
using System;
using HtmlAgilityPack;
using CalleNix.Interfaces;

using CalleNix.Helpers;

namespace CalleNix.Sites.DeVuyst
{
    static class DeVuystHelper
    {
        public const string site_host = "www.de-vuyst.com";
        public static bool IsDeVuystEventPage(SiteCrawlParams crawlParam)
        {
            return crawlParam.Url.Host.ToLower() == site_host && 
                crawlParam.Url.AbsolutePath.IsMatch(@"/en/auctions/auctioned-artworks/all-works/?$");
        }

        public static bool IsDeVuystLotPage(SiteCrawlParams crawlParam)
        {
            return crawlParam.Url.Host.ToLower() == site_host &&
                crawlParam.Url.AbsolutePath.IsMatch(@"/en/auctions/auctioned-artworks/.+$");
        }
    }
}
