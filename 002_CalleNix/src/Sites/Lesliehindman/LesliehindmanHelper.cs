/*
 * Recognises Lesliehindman search and search-results pages for results crawling. The lowercased
 * host must end with the site suffix, and the URL path must match the search-page pattern.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using System;
using System.Web;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Lesliehindman
{
    static class LesliehindmanHelper
    {
        public const string site_end_url = ".lesliehindman.com";
        
        public static bool IsLesliehindmanEventResultPage(SiteCrawlParams crawlParam)
        {
            var cookie_key = "www%2Elesliehindman%2Ecom";
            return IsEventPage(crawlParam, site_end_url, cookie_key);
        }

        public static bool IsEventPage(SiteCrawlParams crawlParam, string site_end_url, string cookieKey)
        {
            if (!crawlParam.Url.Host.ToLower().EndsWith(site_end_url) ||
                !RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "/asp/search(results)?.asp"))
            {
                return false;
            }
            else if( crawlParam.Cookies != null && crawlParam.Cookies[cookieKey] != null && crawlParam.Cookies[cookieKey].Value.Trim().Length > 0 )
            {
                return true;
            }
            else
            {
                return true;
            }
        }

    }

}
