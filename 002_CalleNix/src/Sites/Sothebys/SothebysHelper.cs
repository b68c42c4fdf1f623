/*
 * Recognises Sotheby's event pages, Sotheby's lot pages and a use_graphql query flag from a crawl
 * URL, so that the Sotheby's parsers can choose their URLs and their loading mode.
 */
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System.Collections.Specialized;
using System.Web;

namespace CalleNix.Sites.Sothebys
{
    static class SothebysHelper
    {
        public const string site_end_url = "sothebys.com";

        public static bool IsSothebysEventPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url)
                && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/en/auctions/\d+/[^/]+.html");
        }

        public static bool IsSothebysLotPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) 
               && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/en/auctions/ecatalogue/(\d+/[^/]+/)?lot\.\d+\.(lotnum\.)?html");
        }

        public static bool is_url_use_graphql_param(SiteCrawlParams crawlParam)
        {
            NameValueCollection query_param = HttpUtility.ParseQueryString(crawlParam.Url.Query);
            // Only the exact lower-case value counts: a missing key gives null, "TRUE" fails, and
            // a repeated key comes back comma-joined, such as "true,true", so it fails too.
            bool is_url_use_graphql_param = query_param["use_graphql"] == "true";
            return is_url_use_graphql_param;
        }

    }
}
