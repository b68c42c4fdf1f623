/*
 * Classifies crawl URLs for the event and lot parsers. Each check needs the host to match
 * site_end_url and the path to match one page script: pre71.php for event lists and pmwp71.php for
 * single lots. The parsers combine these checks with the crawl type in CanParseThisURL.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Poly
{
    internal static class PolyHelper
    {
        //http://artprice.polypm.com.cn/english/pmwp71.php?keyw=&auction=180021&prec=18&typeart=0&material=Oil
        //http://fineart.polypm.com.cn/english/pmwp71.php?pmnum=2117033
        public const string site_end_url = ".polypm.com.cn";
        public static bool IsPolyEventPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/english/pre71.php");
        }

        public static bool IsPolyLotPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/english/pmwp71.php");
        }
    }


}
