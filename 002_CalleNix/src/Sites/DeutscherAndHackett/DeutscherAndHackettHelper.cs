/*
 * Recognizes this site's event and lot pages from a lower-cased host match and a path pattern.
 * Event paths start with digits and a hyphen, as in "/123-spring-sale", and lot paths start with
 * "/auction/".
 */
using System;
using HtmlAgilityPack;

using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.DeutscherAndHackett
{
    static class DeutscherAndHackettHelper
    {
        public const string site_host = "www.deutscherandhackett.com";
        public static bool IsDeutscherAndHackettEventPage(SiteCrawlParams crawlParam)
        {
            return crawlParam.Url.Host.ToLower() == site_host && 
                crawlParam.Url.AbsolutePath.IsMatch(@"^/\d+-");
        }
        public static bool IsDeutscherAndHackettLotPage(SiteCrawlParams crawlParam)
        {
            return crawlParam.Url.Host.ToLower() == site_host &&
                crawlParam.Url.AbsolutePath.IsMatch(@"^/auction/");
        }
    }
}
