/*
 * Collects the lots of a Catawiki auction listing. It walks the listing's numbered pages, follows
 * each lot's "More" link and fully crawls that lot with CatawikiLot. The page count is read from
 * the pager on the first page, and later pages are fetched by setting the "page" query value on
 * the event URL. Lots whose crawl ends with the no-estimate error are dropped; all others are
 * kept, whatever other errors they report. Lots is set, and Success reported, only after every
 * page has been processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using CalleNix.Interfaces;
using System.Web;
using System.Collections.Specialized;
using System.IO;
using CalleNix.Helpers;
using CalleNix.Events;

namespace CalleNix.Sites.Catawiki
{
    public class CatawikiEvent : ParserBase, IEvent
    {
        IEnumerable<CatawikiLot> lots;

        public event Events.ErrorEventHandler OnCrawlError;
        internal CatawikiEvent()
        { 
        
        }
        
        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            String pageHtml = HTTPHelper.get_page_html(Url, Encoding.UTF8);

            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(pageHtml);

            List<CatawikiLot> lots_list = new List<CatawikiLot>();

            int? expected_lots = null;
            // Any failure to find or parse the total count is swallowed, leaving expected_lots
            // null.
            try {
                expected_lots = int.Parse( htmlDoc.DocumentNode.SelectSingleNode("//strong[@class='total_count']").InnerText );
            }
            catch (Exception) { 
            //Not Important
            }

            // The last page number is taken from the pager link just before the "next" link. The
            // class must equal "cw-pager-next " exactly, trailing space included. Without such a
            // link, only one page is read.
            var last_page_a = htmlDoc.DocumentNode.SelectSingleNode("//a[@class='cw-pager-next ']/preceding-sibling::a[1]");
            int pages = 1;
            if (last_page_a != null)
            {
                // int.Parse throws if that link's text is not a plain number.
                pages = int.Parse(last_page_a.InnerText);
            }

            for (int currentPage = 1; currentPage <= pages; currentPage++)
            {
                // Page 1 reuses the document already loaded above.
                if (currentPage > 1)
                {
                    // The existing query is kept and only "page" is replaced or added, so
                    // "?sort=x" becomes "?sort=x&page=2".
                    NameValueCollection queryStr = HttpUtility.ParseQueryString(Url.Query);
                    queryStr["page"] = currentPage.ToString();
                    Uri pageURLwithQuery = HTTPHelper.set_URL_Query(Url, queryStr);

                    pageHtml = HTTPHelper.get_page_html(pageURLwithQuery, Encoding.UTF8);
                    htmlDoc.LoadHtml(pageHtml);
                }
                
                // Lot links are anchors inside a p whose text is exactly "More". A page with none
                // aborts the whole event, discarding lots from earlier pages.
                HtmlNodeCollection more_As = htmlDoc.DocumentNode.SelectNodes("//p/a[text()='More']");
                if (more_As == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve more_As. Aborting."));
                    return;
                }
                for (int i = 0; i < more_As.Count; i++)
                {
                    HtmlNode node = more_As[i];
                    HtmlAttribute hrefAtt = node.Attributes["href"];
                    if (hrefAtt == null)
                    {
                        continue;
                    }
                    // new Uri(string) needs an absolute address, so a relative href would throw
                    // here.
                    Uri href = new Uri( hrefAtt.Value );
                    var lot = new CatawikiLot (href);
                    SiteCrawlParams crawlParam_lot = new SiteCrawlParams();
                    crawlParam_lot.Url = href;
                    crawlParam_lot.Type = CrawlType.Details;
                    // Each lot is fetched and parsed right away, one request per lot, before the
                    // next link is handled.
                    lot.InternalInit(crawlParam_lot);

                    bool found = false;
                    // Only the exact no_estimate_message at Error level drops a lot.
                    foreach (var error in lot.Errors)
                    {
                        if (error.Level == ExeptionLevel.Error && error.ErrorDetails == CatawikiLot.no_estimate_message)
                        {
                            found = true;
                            break;
                        }
                    }
                    
                    if( ! found )
                        lots_list.Add(lot);
                }
            }

            lots = lots_list;

            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<CalleNix.Interfaces.ILot> Lots
        {
            get {
                return lots.Cast<ILot>();
            }
        }

        public bool HasLots
        {
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount { get; set; }

        /// <summary>
        /// The host must match exactly. Lot pages are ruled out first because their paths also fit
        /// the event pattern. For example, "/kavels/678-x" matches both, while "/kunst/12345-sale"
        /// matches only the event pattern.
        /// </summary>
        public static bool IsCatawikiEventPage(SiteCrawlParams crawlParam)
        {
            if (crawlParam.Url.Host != "auction.catawiki.com")
                return false;
            if (CatawikiLot.IsCatawikiLotPage(crawlParam))
                return false;
            if (Regex.IsMatch(crawlParam.Url.AbsolutePath, @"/\w+(/\w+)?/\d+[^/]+/?$"))
                return true;

            return false;
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details
                && IsCatawikiEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Catawiki Event Crawling New Tool"; }
        }
    }
}
