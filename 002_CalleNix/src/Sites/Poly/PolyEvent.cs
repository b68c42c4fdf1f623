/*
 * Reads an event's lot list from a paged HTML table and turns each table row into a PolyLot
 * holding the lot number, name, detail-page URL and, when present, a price and currency.
 * InternalInit loads the first page to read the total lot count, then walks the pages through the
 * np offset in the query string. It stops after the last page or once MaxLotsCount lots are
 * collected. A row that can't be read is recorded as an Error and skipped, and the collected rows
 * are published through Lots.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Poly
{
    public class PolyEvent : ParserBase, IEvent
    {
        //So that the user won't be able to creat it except from Auction class.
        internal PolyEvent()
        {
        }

        #region ParserBase methods

        public Uri Url { get; set; }
        /// <summary>
        /// Builds the URL of a list page by editing only the np query value; every other query
        /// value is kept. Page 1 drops np entirely, and a later page gets an offset of 30 per
        /// earlier page, so page 3 gives np=60.
        /// </summary>
        private static Uri get_url_for_page_number(Uri URL, int page_num = 1)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(URL.Query);

            if (page_num == 1)
                query.Remove("np");
            else
                query["np"] = Convert.ToString((page_num - 1) * 30);
            URL = URL.set_URL_Query(query);
            return URL;
        }


        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // Forcing the page-1 form here means paging starts from the first page even when the
            // crawled URL already carries an np offset; Url is also the base for the later page
            // URLs.
            Url = get_url_for_page_number(crawlParam.Url);
            var list_html = Extentions.GetHttpResponse(Extentions.CreateRequest(Url)).Response;
            var doc = new HtmlDocument();
            doc.LoadHtml(list_html);
            var pages_info_td = doc.DocumentNode.SelectSingleNode("//td[text()[contains(., 'Total ')]]");
            if (pages_info_td == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get pages_info_td."));
                return;
            }
            // The count is the first run of digits after "Total" in the decoded cell text. A value
            // below 1 ends the parse with an Error, so the page loop never runs for an empty
            // event.
            var total_lots = Convert.ToInt32(RegexHelper.GetValue("Total\\s+(?<n_lots>\\d+)", pages_info_td.InnerText.HtmlDecode(), "n_lots"));
            if (total_lots < 1)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get total_lots."));
                return;
            }

            var _lots = new List<PolyLot>();
            int n_lots = 0;
            bool stop_parsing_lots = false;
            // The page count is the lot total divided by 30 and rounded up, so 65 lots give
            // Ceiling(65 / 30) = 3 pages. Page 1 reuses the document already loaded above, and
            // later pages reload that same HtmlDocument.
            for (int curr_page = 1; !stop_parsing_lots && curr_page <= Math.Ceiling(total_lots / 30d); curr_page++)
            {
                if (curr_page > 1)
                {
                    Uri curr_page_url = get_url_for_page_number(Url, curr_page);
                    list_html = Extentions.GetHttpResponse(Extentions.CreateRequest(curr_page_url)).Response;
                    doc.LoadHtml(list_html);
                }

                // Finds the header row by its align and bgcolor attributes, climbs to its parent
                // table and takes every row of that table, so the header itself comes back as the
                // first node.
                var lot_tr_nodes = doc.DocumentNode.SelectNodes("//tr[@align='middle' and @bgcolor='#0C112F']/../tr");
                foreach (var lot_tr_node in lot_tr_nodes)
                {
                    //First tr is Table Header, so skipping it
                    if (lot_tr_node == lot_tr_nodes[0])
                        continue;

                    var lot_num_td = lot_tr_node.SelectSingleNode("./td[1]");
                    if (lot_num_td == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get lot_num_td."));
                        continue;
                    }
                    var lot_num_str = lot_num_td.InnerText.Trim();

                    var name_a = lot_tr_node.SelectSingleNode("./td[2]/a");
                    if (name_a == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get name_a."));
                        continue;
                    }
                    var name = name_a.InnerText.Trim();
                    // The lot link is relative, so it is joined to the directory of the crawled
                    // page: an AbsolutePath of "/english/pre71.php" keeps "/english/", and the
                    // href is appended to it.
                    var new_path = crawlParam.Url.AbsolutePath.Substring(0, crawlParam.Url.AbsolutePath.LastIndexOf("/") + 1);
                    Uri lot_url = new Uri(crawlParam.Url.Scheme + "://" + crawlParam.Url.Host + new_path + name_a.Attributes["href"].Value);



                    var total_td = lot_tr_node.SelectSingleNode("./td[4]");
                    //Note: total and currency inharrited, not the same as realized. We don't want to risk having to do another
                    //request for each realized price and currency to get for sure each lot's realized each currency each total.
                    string total = null;
                    string currency = null;
                    if (total_td != null)
                    {
                        //RMB 1,104,000
                        var groupCollection = RegexHelper.GetGroupCollection("(?<currency>\\w+)\\s+(?<price>[\\d,]+)", total_td.InnerText.HtmlDecode(), new string[] { "currency", "price" });
                        total = groupCollection["price"];
                        currency = groupCollection["currency"];
                    }

                    _lots.Add(new PolyLot(lot_url, CrawlType.Details, lot_num_str, name, total, currency));
                    n_lots++;
                    // A MaxLotsCount of 0 means no limit. Otherwise the break leaves the row loop
                    // and the flag ends the page loop, so no further page is requested.
                    if (MaxLotsCount != 0 && n_lots >= MaxLotsCount)
                    {
                        stop_parsing_lots = true;
                        break;
                    }
                }
            }
            // The count check runs only when no limit was set, and a mismatch is only a Warning:
            // the collected lots are still published and the parse still reports Success.
            if (MaxLotsCount == 0 && n_lots != total_lots)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "n_lots is diffenent than total_lots."));
            lots = _lots;

            SetStatus(ParseStatus.Success);
        }
        #endregion

        #region public props

        /// <summary>
        /// lots is assigned only when InternalInit runs to the end, so Lots and HasLots depend on a
        /// completed parse.
        /// </summary>
        IEnumerable<PolyLot> lots;
        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        /// <summary>
        /// HasLots enumerates Lots through Count() each time it is read.
        /// </summary>
        public bool HasLots { get { return Lots.Count() > 0; } }
        public int MaxLotsCount { get; set; }
        #endregion

        #region general methods
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Claims only Details crawls of an event list page; the same URL crawled as Results is
            // handled by PolyResultsEvent.
            return crawlParam.Type == CrawlType.Details && PolyHelper.IsPolyEventPage(crawlParam);
        }
        public override string ToolName
        {
            get { return "Poly Event Crawling New Tool"; }
        }
        #endregion

        #region Events
        public event Events.ErrorEventHandler OnCrawlError;
        #endregion
    }
}
