/*  
    Example URLs:  http://www.kettererkunst.com/searchform.php?ano=346     http://www.kettererkunst.com/result.php?ano=346&shw=1  
        
    http://www.kettererkunst.com/result.php?ano=346&shw=1&seite=2
        
    For selecting lots, there is a checkbox and the link  http://www.kettererkunst.com/result.php#
*/

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.KettererKunst
{
    /// <summary>
    /// Parses one KettererKunst auction listing into KettererKunstLot objects. It reads the first
    /// listing page, then the further pages named by the pager buttons, and stops when a page has
    /// no lots or MaxLotsCount is reached.
    /// </summary>
    public class KettererKunstEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Assigned only at the end of InternalInit; Lots and HasLots read it, so they need a
        /// finished run.
        /// </summary>
        private IEnumerable<KettererKunstLot> lots;
        /// <summary>
        /// Taken from the "anr" value of the query or POST body; both link builders put it into
        /// their URLs.
        /// </summary>
        private string auction_number;

        private const string page_link = "http://www.kettererkunst.com/result.php";

        internal KettererKunstEvent()
        {
            // only for inheritcance
        }

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            // The auction number comes from the URL query, or from the POST body when there is one.
            var query_values = HttpUtility.ParseQueryString(KettererKunstHelper.get_query_string(crawlParam));
            auction_number = query_values["anr"];

            // Replaces the incoming address with the listing link built from its scheme, host and
            // the auction number, so Url must already hold the crawl URL from the step above.
            Url = get_auction_link();

            // This first page is both the source of the pager buttons and, reused in the loop,
            // page 1 of the lots.
            var html = HTTPHelper.get_html_Get_or_Post_Request(Url);
            HtmlDocument hd = new HtmlDocument();
            hd.LoadHtml(html);
            var col = hd.DocumentNode.SelectNodes("//form[@name='seiten']/..//button");
            // Without pager buttons the run stops with a warning before any lot is read, and
            // Success is not set.
            if (col.IsNullOrEmpty())
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve bottom_pages_info element."));
                return;
            }

            var event_pages_url_lst = get_event_pages_url_lst(auction_number, col);

            var lots_col = new List<KettererKunstLot>();

            int total_lots = 0;
            var done = false;
            // Counts from 1 so that page 1 can reuse the html already fetched; done lets the lot
            // limit inside end this loop too.
            for (int i = 1; i <= event_pages_url_lst.Count && !done; i++)
            {
                var event_url = event_pages_url_lst[i - 1];
                string html_lot_event;
                // Pages after the first are fetched through the POST helper from the URLs the
                // pager produced.
                if (i == 1)
                    html_lot_event = html;
                else
                    html_lot_event = HTTPHelper.get_post_html(event_url);

                hd.LoadHtml(html_lot_event);
                // Each lot is marked by an input named "obnr" whose value is the lot's object
                // number, used to build the lot link.
                var lots_line_div_col = hd.DocumentNode.SelectNodes("//input[@name='obnr']");

                // A page without such inputs ends the paging with a warning, but lots from earlier
                // pages are kept and Success is still set.
                if (lots_line_div_col.IsNullOrEmpty())
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve lots_line_div_col."));
                    done = true;
                    break;
                }

                foreach (var input in lots_line_div_col)
                {
                    var obnr = input.Attributes["value"].Value;

                    var lot_url = get_lot_link(obnr);

                    HtmlNode lot_div = input.SelectSingleNode("./following-sibling::div");

                    string lot_num = null;
                    string realized = null;

                    // A lot whose detail div is missing is still added, with null number and null
                    // sale text.
                    if (lot_div == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve lot_div element."));
                    }
                    else
                    {
                        var lot_num_node = lot_div.SelectSingleNode(".//span");
                        if (lot_num_node == null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve lot_num element."));
                        }
                        else
                        {
                            // Takes everything after whitespace, "Lot" and more whitespace to the
                            // end of the text; " Lot 105A" yields "105A". Without a match the
                            // number stays null and no warning is raised.
                            var lot_num_match = System.Text.RegularExpressions.Regex.Match(lot_num_node.InnerText, @"\sLot\s+(?<lot_n>.+)$");
                            if (lot_num_match.Success)
                            {
                                lot_num = lot_num_match.Groups["lot_n"].Value;
                            }
                        }

                        // Only lots with a "Sold:" or "Post auction sale:" label get sale text:
                        // the decoded, trimmed text of the node right after the label. Other lots
                        // keep null.
                        var realized_node = lot_div.SelectSingleNode(".//b[text()='Sold:' or text()='Post auction sale:']");
                        if (realized_node != null)
                        {
                            realized = realized_node.NextSibling.InnerText.HtmlDecode().Trim();
                        }
                    }

                    lots_col.Add(new KettererKunstLot(lot_url, lot_num, realized));
                    total_lots++;
                    // Zero means no limit. With MaxLotsCount 30 and 20 lots a page, the tenth lot
                    // of page 2 ends both loops.
                    if (MaxLotsCount != 0 && total_lots >= MaxLotsCount)
                    {
                        done = true;
                        break;
                    }
                }
            }

            lots = lots_col;

            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Walks the pager buttons in order and adds one listing URL per button until a button
        /// showing "next.png" is met; buttons with other images still count. For buttons 1, 2, 3
        /// and next it yields seite=1, 2 and 3.
        /// </summary>
        public List<Uri> get_event_pages_url_lst(string auction_number, HtmlNodeCollection bottom_pages_info_a_col)
        {
            var event_pages_url_lst = new List<Uri>();

            foreach (var bottom_node in bottom_pages_info_a_col)
            {
                var img_node = bottom_node.SelectSingleNode("./img");
                if (img_node != null)
                {
                    var src = img_node.Attributes["src"].Value;

                    if (src.Contains("next.png"))  //if it's no "num page" just continue, if it's "next page" break.
                    {
                        break;
                    }
                }

                // The listing link with the page number; the list length decides how many pages are
                // fetched.
                event_pages_url_lst.Add(new Uri(get_auction_link() + "&seite=" + (event_pages_url_lst.Count + 1)));
            }

            return event_pages_url_lst;
        }

        private Uri get_auction_link()
        {
            // For auction 379 this gives /result.php?anr=379&shw=1 on the incoming scheme and
            // host.
            return new Uri(string.Format(Url.Scheme +  "://" + Url.Host + "/result.php?anr={0}&shw=1", auction_number));
        }

        private Uri get_lot_link(string obnr)
        {
            // Lot detail link: details-e.php with the auction number as "anummer" and the object
            // number as "obnr".
            return new Uri(string.Format(Url.Scheme + "://" + Url.Host + "/details-e.php?anummer={0}&obnr={1}&detail=1", auction_number, obnr));
        }

        public IEnumerable<ILot> Lots
        {
            // Casts on each read; only usable after InternalInit has assigned lots.
            get { return lots.Cast<ILot>(); }
        }

        /// <summary>
        /// Enumerates every lot on each call.
        /// </summary>
        public bool HasLots { get { return Lots.Count() > 0; } }

        public int MaxLotsCount { get; set; }

        /// <summary>
        /// Handles Details crawls of event pages, whose query has "anr" but no "obnr".
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && KettererKunstHelper.IsKettererKunstEventPage(crawlParam);
        }

        public override string ToolName { get { return "KettererKunst Event Crawling New Tool"; } }

        public event Events.ErrorEventHandler OnCrawlError;
    }
}
