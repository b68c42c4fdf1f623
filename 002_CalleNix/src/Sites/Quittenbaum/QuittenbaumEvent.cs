/*
 * Collects the lots of one sale from paged list views and creates a QuittenbaumLot for each lot
 * with its lot number, detail URL and, for sold lots, the award price and currency. InternalInit
 * first turns the crawled URL into an English list-view URL and reads the sale's lot total from
 * page 1. It then requests later pages with a _start offset of 20 per page. Parsing stops at
 * MaxLotsCount, and a price that can't be read or a lot count that differs from the total returns
 * without publishing any lots. get_auction_number is shared with QuittenbaumLot.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Quittenbaum
{
    public class QuittenbaumEvent : ParserBase ,IEvent
    {
        IEnumerable<QuittenbaumLot> lots;

        internal QuittenbaumEvent() { }
        #region ParserBase methods
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            Uri listUrl;
            NameValueCollection query;
            //"all_objects_from_auction_" urls have no event list, so we get the event url again.
            if (RegexHelper.IsMatch(Url.AbsolutePath, "all_objects_from_auction_"))
            {
                // The id is the run of word characters between the first and second "__" after the
                // prefix. For example, "all_objects_from_auction_x__7421__" gives "7421", and the
                // list URL is then built on the /en/Auktion/ path.
                string auc_id = RegexHelper.GetValue("all_objects_from_auction_\\w+?__(?<auc_id>[\\w_]+)__", Url.AbsolutePath, "auc_id");
                listUrl = new Uri("https://www.quittenbaum.de/en/Auktion/" + auc_id);
            }
            else
            {
                // Only scheme, host and path are kept, with "/de/" replaced by "/en/", so
                // "/de/Auktion/7421" becomes "/en/Auktion/7421" and the original query is dropped.
                listUrl = new Uri(Url.Scheme + "://" + Url.Host + Regex.Replace(Url.AbsolutePath, "/de/", "/en/"));
            }

            
            query = HttpUtility.ParseQueryString(listUrl.Query);
            // The list view and the English language are forced so the page holds the "All Lots"
            // section, the "1 to ... from" counter and the "Lot:" and "Award:" labels that the
            // XPath queries and patterns below look for.
            query["kindOfListView"] = "listView";
            query["Language"] = "eng";
            listUrl = listUrl.set_URL_Query(query);

            var list_html = listUrl.get_html_Get_or_Post_Request();
            var doc = new HtmlDocument();
            doc.LoadHtml(list_html);

            var auc_num = get_auction_number(doc);
            var total_lots_node = doc.DocumentNode.SelectSingleNode("//section[contains(text(),'All Lots')]/nav/a[1]/following-sibling::text()");
            // The counter reads "1 to 20 from N" ("1 to N from N" for a smaller sale) and N is the
            // sale's lot count. Pages hold 20 lots, so 45 lots give Ceiling(45 / 20) = 3 pages.
            var total_lots = int.Parse(Regex.Match(total_lots_node.InnerText, "1 to \\d+ from (?<total>[\\d]+)").Groups["total"].Value);

            var _lots = new List<QuittenbaumLot>();
            bool stop_parsing_lots = false;
            // The loop ends after the last page or when the limit flag is set; page 1 reuses the
            // document fetched for the counter.
            for (int curr_page = 1; !stop_parsing_lots && curr_page <= Math.Ceiling(total_lots / 20d); curr_page++)
            {
                HtmlDocument list_doc;
                if (curr_page == 1)
                    list_doc = doc;
                else
                {
                    query = HttpUtility.ParseQueryString(listUrl.Query);
                    // The query is re-read from listUrl, so it keeps listView and eng; page 3, for
                    // example, gets _start=40.
                    query["_start"] = Convert.ToString((curr_page - 1) * 20);
                    var lotsListUrl = listUrl.set_URL_Query(query);

                    list_html = lotsListUrl.get_html_Get_or_Post_Request();

                    list_doc = new HtmlDocument();
                    list_doc.LoadHtml(list_html);
                }

                // Each lot is a div inside a section whose class contains "item " with a trailing
                // space.
                var item_nodes = list_doc.DocumentNode.SelectNodes("//section/div[contains(@class,'item ')]");
                foreach (var item_node in item_nodes)
                {
                    var lot_num_node = item_node.SelectSingleNode(".//p/strong[contains(text(),'Lot: ')]");
                    // The pattern skips one token after "Lot: " and keeps the rest of the text, so
                    // "Lot: A 17" gives "17".
                    var lot_num = Regex.Match(lot_num_node.InnerText, "Lot: [^\\s]+ (?<lot_num>.+)$").Groups["lot_num"].Value;
                        
                    string realized = null; string currency = null;
                    var awardN = item_node.SelectSingleNode(".//p[contains(text(),'Award:')]");
                    // An award line containing "Unsold" leaves realized and currency null, and the
                    // lot is still added.
                    if (!awardN.InnerText.Contains("Unsold"))
                    {
                        // The number before the whitespace, with any thousands separators, is the
                        // price and the rest is the currency. Without digits the method returns
                        // before Lots is assigned.
                        var groupCollection = RegexHelper.GetGroupCollection("(?<pri>\\d[\\d,.]*)\\s+(?<cur>.*)$",
                            awardN.InnerText.HtmlDecode(), new string[] { "cur", "pri" });
                        realized = groupCollection["pri"];
                        if (string.IsNullOrEmpty(realized))
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Error, "Realized price in the Event page not parsed. Aborting."));
                            return;
                        }
                        // As an example, "12,000 EUR" gives "12,000" as the price and "EUR" as the
                        // currency after trimming.
                        currency = groupCollection["cur"].Trim();
                    }



                    var lot_a = item_node.SelectSingleNode(".//a[contains(@href,'objectDetail.php?')]");
                    // The href is HTML-decoded so "&amp;" in its query becomes "&", then joined to
                    // the list page's scheme and host.
                    Uri url = new Uri(listUrl.Scheme + "://" + listUrl.Host + "/" + lot_a.Attributes["href"].Value.HtmlDecode());


                    // The event-filled constructor lets QuittenbaumLot later compare its parsed
                    // lot number with the one read here.
                    _lots.Add(new QuittenbaumLot(url, lot_num, realized, currency));
                    // _lots.Count is the running total, so the cap counts lots across all pages.
                    if (MaxLotsCount != 0 && _lots.Count >= MaxLotsCount)
                    {
                        stop_parsing_lots = true;
                        break;
                    }
                }
               
            }

            // The comparison is against the sale's full total from the counter, unless MaxLotsCount
            // stopped the parse early. A mismatch returns before Lots is assigned.
            if (!stop_parsing_lots && _lots.Count != total_lots)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Total Lots is not as expected. Aborting."));
                return;
            }
            lots = _lots;
            SetStatus(ParseStatus.Success);
        }
        #endregion

        #region static methods
        /// <summary>
        /// returns null if could not get
        /// </summary>
        /// <param name="lot_doc"></param>
        /// <returns></returns>
        public static string get_auction_number(HtmlDocument lot_doc)
        {
            //<p class="closer text-bold">Auction <span class="light">DOR2018</span></p>

            string auc_num = null;
            // Takes the first p whose own text contains "Auction" and has a span, and returns the
            // span text trimmed.
            var auction_num_node = lot_doc.DocumentNode.SelectSingleNode("//p[contains(text(),'Auction')]/span");
            if (auction_num_node != null)
                auc_num = auction_num_node.InnerText.Trim();

            return auc_num;
        }
        #endregion
        #region public props
        public Uri Url { get; set; }


        /// <summary>
        /// lots is assigned only at the end of a completed InternalInit, and both Lots and HasLots
        /// read it.
        /// </summary>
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

        #region general methods
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Claims only Details crawls of a sale page; QuittenbaumLot claims the single-lot
            // pages.
            return crawlParam.Type == CrawlType.Details && QuittenbaumHelper.IsQuittenbaumEventPage(crawlParam);
        }
        public override string ToolName
        {
            get { return "Quittenbaum Event Crawling New Tool"; }
        }
        #endregion

        #region Events
        public event Events.ErrorEventHandler OnCrawlError;
        #endregion
    }
}
