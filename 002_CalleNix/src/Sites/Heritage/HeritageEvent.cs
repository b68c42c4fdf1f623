/*
 * Collects every lot listed on an auction search-results view, paging through it with one shared
 * cookie container that holds the signed-in session. An event URL that is not already a results
 * path is requested once and must redirect onto one. The results URL is rewritten to a list view
 * of fifty items from offset zero. The total count read from the first page sets the page count,
 * and sign-in is done on that page if needed. Each listed item yields a details lot that carries
 * its URL, number, price and the same cookies, so later lot parses reuse the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Helpers;

using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace CalleNix.Sites.Heritage
{
    public class HeritageEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Stays null until a parse reaches the end of the page loop; Lots and HasLots read it.
        /// </summary>
        private IEnumerable<HeritageLot> lots;
        private const string search_results_AbsolutePath_re = "/c/(search-)?results.zx";

        internal HeritageEvent()
        { }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.Url = crawlParam.Url;

            CookieContainer cookies = new CookieContainer();
            // Cookies from the caller are registered under the plain-http host of the event URL.
            if (crawlParam.Cookies != null)
                cookies.Add(new Uri("http://" + crawlParam.Url.Host), crawlParam.Cookies);


            Uri search_results_url;
            // A results path is used as it is. Any other URL gets one request, and the final
            // response URL, after any redirect, must be a results path.
            if (is_search_results_url(Url))
                search_results_url = Url;
            else
            {
                CalleNix.Helpers.HttpRequest request = Url.CreateRequest();
                request.Set(x => x.CookieContainer = cookies);
                CalleNix.Helpers.HttpResponse response = request.GetHttpResponse();
                search_results_url = response.get_response_url();

                if (!is_search_results_url(search_results_url))
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Url is expected to be redirected to AbsolutePath = /c/(search-)?results.zx"));
                    return;
                }
            }

            // erpp is the page size and No is the zero-based item offset; the paging loop below
            // reuses both.
            int erpp = 50;
            var query = HttpUtility.ParseQueryString(search_results_url.Query);
            query["erpp"] = Convert.ToString(erpp);
            query["No"] = "0";
            query["searchView"] = "list";

            // From here search_results_url carries erpp, the list view and offset 0. Later pages
            // copy its query and change only No.
            search_results_url = HTTPHelper.set_URL_Query(search_results_url, query);
            string html = HTTPHelper.get_html_Request_with_Cookie(search_results_url, cookies);

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            int total_lots = 0;
            HtmlNode span = doc.DocumentNode.SelectSingleNode("//span[@class='number-archive-results']");
            if (span == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get total_lots element."));
                return;
            }
            else
            {
                // If the archive span's text is empty, the bid-buy span is tried instead. A
                // missing archive span ends the parse at once.
                string total_lots_text = span.InnerText.Trim();
                if (total_lots_text != "")
                {
                    // The first number is taken, thousands separators included, e.g. "1,137
                    // Results" gives 1137.
                    string total_results_number = RegexHelper.GetValue(@"(?<total_lots>\d[\d,]*)(\s+Results)?", total_lots_text, "total_lots");
                    // Convert.ToInt32 turns a null match into 0, so an unreadable count falls into
                    // the error below.
                    total_lots = Convert.ToInt32(total_results_number?.Replace(",", ""));
                    if (total_lots < 1)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get total_lots."));
                        return;
                    }
                }
                else
                {
                    span = doc.DocumentNode.SelectSingleNode("//span[@class='number-bid-buy-results']");
                    if (span == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get total_lots element."));
                        return;
                    }
                    total_lots_text = span.InnerText.Trim();
                    if (total_lots_text != "")
                    {
                        string total_results_number = RegexHelper.GetValue(@"(?<total_lots>\d[\d,]*)(\s+Results)?", total_lots_text, "total_lots");
                        total_lots = Convert.ToInt32(total_results_number?.Replace(",", ""));
                        if (total_lots < 1)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get total_lots."));
                            return;
                        }
                    }
                    else
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get total_lots element."));
                        return;
                    }
                }

                // Sign-in may replace both cookies and doc through ref, so the lots on page 1 are
                // read from the document returned after sign-in.
                if (!HeritageHelper.Is_SignedIn(doc))
                {
                    if (!HeritageHelper.Heritage_SignIn(this, ref cookies, ref doc))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to Sign-In."));
                        return;
                    }
                }

                List<HeritageLot> _lots = new List<HeritageLot>();
                bool stop = false;
                // The page count is the ceiling of total over page size. For example, 137 lots
                // give 3 pages at offsets 0, 50 and 100. stop cuts the loop short once
                // MaxLotsCount is reached.
                for (int pageNum = 1; !stop && (pageNum <= (int)Math.Ceiling((double)total_lots / erpp)); pageNum++)
                {

                    HtmlDocument curr_page;
                    if (pageNum != 1)
                    {
                        query = HttpUtility.ParseQueryString(search_results_url.Query);
                        query["No"] = Convert.ToString((pageNum - 1) * erpp);
                        Uri next_page_url = HTTPHelper.set_URL_Query(search_results_url, query);
                        // Later pages are fetched with the same cookies and so stay in the
                        // signed-in session.
                        html = HTTPHelper.get_html_Request_with_Cookie(next_page_url, cookies);

                        curr_page = new HtmlDocument();
                        curr_page.LoadHtml(html);
                    }
                    else
                        curr_page = doc;

                    HtmlNodeCollection lots_li_ar = curr_page.DocumentNode.SelectNodes("//ul[@class='auction-items']/li");
                    // A page without the lot list adds no lots; the lots already collected are kept.
                    if (lots_li_ar == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get lots elements on page " + pageNum + "."));
                        continue;
                    }
                    foreach (HtmlNode li in lots_li_ar)
                    {
                        Uri lot_url = null;
                        string lot_num = null;
                        string realized = null;
                        string currency = null;
                        // Any missing piece logs an Error and skips only this item; the loop goes
                        // on with the remaining items.
                        HtmlNode item_info = li.SelectSingleNode(".//div[@class='item-info']");
                        if (item_info == null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_num element."));
                            continue;
                        }
                        // The number is the first word after "Lot", e.g. "Lot 12345 ..." gives
                        // "12345".
                        lot_num = RegexHelper.GetValue(@"\s*Lot\s+(?<lot_num>\w+)", item_info.InnerText, "lot_num");
                        if (lot_num == null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to retrieve lot number from element."));
                            continue;
                        }

                        HtmlNode a = li.SelectSingleNode(".//a[@class='item-title']");
                        if (a == null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_url element."));
                            continue;
                        }

                        HtmlAttribute href = a.Attributes["href"];
                        if (href == null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_url element href attribute."));
                            continue;
                        }

                        // The href must be absolute, because the Uri(string) constructor throws on
                        // a relative one.
                        lot_url = new Uri(href.Value);

                        // The price is optional. Without it, realized and currency stay null and
                        // the lot is still added.
                        HtmlNode strong = li.SelectSingleNode(".//div[@class='item-value']/strong");
                        if (strong != null)
                        {
                            // Currency is the shortest non-digit prefix and price is the digits,
                            // commas and dots after it, e.g. "$1,250" gives "$" and "1,250". Both
                            // stay null unless both groups come back.
                            var cur_price = RegexHelper.GetGroupCollection(@"^(?<currency>[^\d]*?)(?<price>[\d,\.]+)", strong.InnerText, "currency", "price");
                            if (cur_price.Count == 2)
                            {
                                realized = cur_price["price"];
                                currency = cur_price["currency"];
                            }
                        }

                        _lots.Add(new HeritageLot(lot_url, cookies, lot_num, realized, currency));

                        // A MaxLotsCount of 0 means no limit. Otherwise reaching it sets stop, so
                        // the page loop ends as well.
                        if (MaxLotsCount != 0 && _lots.Count >= MaxLotsCount)
                        {
                            stop = true;
                            break;
                        }
                    }
                }

                // Items and pages that logged errors or warnings were skipped, and the parse still
                // reaches the success call with the lots gathered so far.
                lots = _lots;
                
                SetStatus(ParseStatus.Success);
            }
        }

        /// <summary>
        /// The pattern may match anywhere in the absolute path, not only as the whole path.
        /// </summary>
        static bool is_search_results_url(Uri event_url)
        {
            return Regex.IsMatch(event_url.AbsolutePath, search_results_AbsolutePath_re);
        }

        #region IEvent Members

        public Uri Url { get; set; }

        public IEnumerable<ILot> Lots
        {
            get { return lots.Cast<ILot>(); }
        }

        public bool HasLots
        {
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount { get; set; } 
        #endregion

        #region IParser Members
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Claims details crawls only, and only when the URL passes the event-page test.
            return (crawlParam.Type == CrawlType.Details && HeritageHelper.IsHeritageEventPage(crawlParam));
        }

        public override string ToolName
        {
            get { return "Heritage Event Crawling New Tool"; }
        } 
        #endregion

        public event CalleNix.Events.ErrorEventHandler OnCrawlError;
    }
}
