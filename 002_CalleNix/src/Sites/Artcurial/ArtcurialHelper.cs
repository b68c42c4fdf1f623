/*
 * Recognises Artcurial sale and lot pages from a crawl URL, so each Artcurial parser claims only
 * the pages it handles. Both checks first require the host to match artcurial.com and then test
 * the path, in either the legacy .asp form or the /en/ form.
 */
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Artcurial
{
    static class ArtcurialHelper
    {
        public const string site_end_url = "artcurial.com";

        //http://www.artcurial.com/ancien-mobilier-objets-dart/asp/searchresults.asp?salenum=1197&departcode=CAT
        //http://www.artcurial.com/en/sale-1334
        public static bool IsArtcurialEventPage(SiteCrawlParams crawlParam)
        {
            return crawlParam.Url.Host.IsMatch(site_end_url) && (crawlParam.Url.AbsolutePath.IsMatch(@"/asp/searchresults.asp") || crawlParam.Url.AbsolutePath.IsMatch(@"^/en/sale-"));
        }

        //http://www.artcurial.com/ancien-mobilier-objets-dart/asp/fullcatalogue.asp?salenum=1197&salelot=370|&sort=LOT&direction=ASC&pagenum=1&PageSize=30
        //http://www.artcurial.com/en/lot-1344-mob104282
        public static bool IsArtcurialLotPage(SiteCrawlParams crawlParam)
        {
            var qs = System.Web.HttpUtility.ParseQueryString(crawlParam.Url.Query);

            // A fullcatalogue.asp path counts as a lot page only when its query carries salelot;
            // the /en/lot- form needs no query.
            return crawlParam.Url.Host.IsMatch(site_end_url) && ((crawlParam.Url.AbsolutePath.IsMatch(@"/asp/fullcatalogue.asp") && qs["salelot"] != null) || crawlParam.Url.AbsolutePath.IsMatch(@"^/en/lot-"));
        }
    }
}
