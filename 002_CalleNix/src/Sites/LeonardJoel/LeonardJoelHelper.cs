/*
 * Tells whether a crawl URL is on the auction host and, by regex on its path, whether it is a
 * catalogue search-results page (with or without a "custom_" prefix) or a full-catalogue lot page.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Newtonsoft.Json;

namespace CalleNix.Sites.LeonardJoel
{
    static class LeonardJoelHelper
    {
        public const string site_end_url = "auctions.leonardjoel.com.au";
        public static bool IsLeonardJoelEventPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/(custom_)?asp/searchresults.asp");
        }
        public static bool IsLeonardJoelLotPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/asp/fullCatalogue.asp");
        }
    }
}
