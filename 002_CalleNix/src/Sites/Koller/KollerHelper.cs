/*
 * Tells Koller event pages from lot pages by URL alone: both need a host ending in
 * kollerauktionen.ch, compared in lower case so subdomains pass, and a path under /en/. A single
 * path segment ending in .html marks a lot page, which IsEventPage rejects.
 */
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;

namespace CalleNix.Sites.Koller
{
    static class KollerHelper
    {
        public const string Koller_end_url = "kollerauktionen.ch";

        public static bool IsEventPage(SiteCrawlParams crawlParam)
        {
            if ((crawlParam.Url.Host.ToLower().EndsWith(Koller_end_url))
                && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "/en/.*")
                && !RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"\.html$"))
            {
                return true;
            }

            return false;
        }

        public static bool IsLotPage(SiteCrawlParams crawlParam)
        {
            if ((crawlParam.Url.Host.ToLower().EndsWith(Koller_end_url))
                && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "/en/[^/]*\\.html$"))
            {
                return true;
            }

            return false;
        }
    }
}
