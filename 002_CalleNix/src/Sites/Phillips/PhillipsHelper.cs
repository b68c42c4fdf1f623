/*
 * Classifies Phillips URLs by host and path: event pages live under "/lots/" or
 * "/auctions/auction/", and lot pages have three segments after "/detail/".
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;

namespace CalleNix.Sites.Phillips
{
    static class PhillipsHelper
    {
        public const string site_end_url = "www.phillips.com";
        public static bool IsPhillipsEventPage(SiteCrawlParams crawlParam)
        {
            return crawlParam.Url.Host.ToLower() == site_end_url && (crawlParam.Url.AbsolutePath.StartsWith("/lots/") || crawlParam.Url.AbsolutePath.StartsWith("/auctions/auction/"));
        }

        public static bool IsPhillipsLotPage(SiteCrawlParams crawlParam)
        {
            // The pattern is not anchored. For example, "/detail/some-artist/NY010118/5" matches,
            // and because \w also covers digits, a purely numeric sale segment matches too.
            return crawlParam.Url.Host.ToLower() == site_end_url && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/detail/[^/]+/\w+\d+/\d+");
        }
    }
}
