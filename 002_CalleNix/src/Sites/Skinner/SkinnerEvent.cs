/*
 * Crawls a Skinner auction listing page by page and turns each listed item into a SkinnerLot
 * holding its URL, lot number and, when shown, sold price and currency. InternalInit finds the
 * auction id in the path or in the saleno query value and sets list-view query parameters. It then
 * requests pages through get_url_for_page_number until a page has no "next" link or MaxLotsCount
 * items have been counted. get_lot_num_and_realized reads each item's fields and reports problems
 * through the ParserBase it is given, so every warning lands in this parser's status. Repeated lot
 * numbers keep their first entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Collections;
using System.Web;
using System.IO;
using HtmlAgilityPack;

using CalleNix.Helpers;
using CalleNix.Events;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Skinner
{
    public class SkinnerEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Assigned only when InternalInit gets past its page loop; before that, and after the
        /// missing-auction-id return, it holds null.
        /// </summary>
        private IEnumerable<SkinnerLot> lots;
        internal SkinnerEvent() { }

        public event Events.ErrorEventHandler OnCrawlError;

        public Uri Url { get; set; }

        /// <summary>
        /// Overwrites only the start query value and keeps the other parameters; for example
        /// "...?saleno=2701B&amp;start=0" with page_num 2 becomes "...&amp;start=2".
        /// </summary>
        static Uri get_url_for_page_number(Uri URL, int page_num = 1)
        {
            NameValueCollection raw_query = HttpUtility.ParseQueryString(URL.Query);

            raw_query["start"] = Convert.ToString(page_num);

            URL = URL.set_URL_Query(raw_query);

            return URL;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.Url = crawlParam.Url;

            // A path such as "/auctions/2701B/lots" yields "2701B"; "/auctions/auction.php" does
            // not match, because the dot after "auction" is neither "/" nor the end, so the saleno
            // query value is tried next.
            string auction_id = RegexHelper.GetValue(@"^/auctions/(?<auction_id>\w+)(/|$)", Url.AbsolutePath, "auction_id");

            if (auction_id == null)
            {
                // maybe its in raw query?
                NameValueCollection raw_query = HttpUtility.ParseQueryString(Url.Query);

                auction_id = raw_query["saleno"];
                if (auction_id == null)
                {
                    // Returning here sets no Success and leaves lots unassigned.
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get auction_id."));
                    return;
                }
            }

            Uri url_with_lots_count = new Uri(Url.Scheme + "://" + Url.Host + Url.AbsolutePath + 
                (RegexHelper.IsMatch(Url.AbsolutePath, "lots$") ? "" :
                (Url.AbsolutePath.EndsWith("/") ? "" : "/") + "lots"));

            // Starts from the caller's own query so its other parameters survive, then forces list
            // display sorted by lot, with limit and view both set to the shared lots_per_page.
            NameValueCollection q = HttpUtility.ParseQueryString(Url.Query);
            q["saleno"] = auction_id;
            q["op"] = "lots";
            q["display"] = "list";
            q["sort_lot"] = "1";
            q["limit"] = GeneralHelper.lots_per_page.ToString();
            q["view"] = GeneralHelper.lots_per_page.ToString();

            // i serves as both the loop's page counter and the start value, so start runs 0, 1, 2
            // and counts pages rather than lots.
            int i = 0;
            q["start"] = Convert.ToString(i);
            url_with_lots_count = Url.set_URL_Query(q);

            List<SkinnerLot> lots = new List<SkinnerLot>();

            // Used as a set of lot numbers; the stored values are always null.
            Hashtable seen_lot_nums = new Hashtable();
            int total_lots = 0;
            // n_lots counts every item block seen, including ones later skipped for a missing lot
            // number or a repeat.
            int n_lots = 0;

            bool end_reached = false;
            for (; !end_reached; i++)
            {
                Uri cur_url_with_lots_count = get_url_for_page_number(url_with_lots_count, i);
                // Each page is fetched synchronously before it is parsed.
                string http_response = cur_url_with_lots_count.CreateRequest().GetHttpResponse().Response;

                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(http_response);

                // The "of N" total is read from the first page only and is used later just for the
                // mismatch warning.
                if (i == 0)
                {
                    HtmlNode total_lots_div = doc.DocumentNode.SelectSingleNode(
                    "//div[@class='page-results']");

                    if (total_lots_div == null)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get total_lots_div."));
                    else
                        total_lots = Convert.ToInt32(RegexHelper.GetValue(@"of\s+(?<total_lots>\d+)", total_lots_div.InnerText, "total_lots"));
                }

                HtmlNodeCollection lot_descriptions_div_el_col = doc.DocumentNode.SelectNodes(
                    "//div[@class='clearfix item']");

                // When a page has no item blocks it adds nothing, but its "next" link check below
                // still decides whether the loop continues.
                if (lot_descriptions_div_el_col != null)
                foreach (HtmlNode lot_description_div in lot_descriptions_div_el_col)
                {
                    // Counted before validation, so skipped and repeated items also count toward
                    // MaxLotsCount and the total comparison.
                    n_lots++;

                    HtmlNode lot_description_div_inner = lot_description_div.SelectSingleNode(
                        ".//div[contains(@class, 'lot_description')]");

                    HtmlNode lot_url_el = lot_description_div_inner.SelectSingleNode(
                        "./h2/a");

                    if (lot_url_el == null) SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get lot_url_a."));
                    else
                    {

                        // The href is treated as site-relative and joined to the listing's scheme
                        // and host.
                        Uri lot_url = new Uri(Url.Scheme + "://" + Url.Host + lot_url_el.Attributes["href"].Value);

                        string lot_num = null;
                        string realized = null;
                        string currency = null;
                        // A false result means the lot number was missing; the helper has already
                        // recorded the error, so the item is just skipped.
                        if (!get_lot_num_and_realized(this, lot_description_div_inner, ref lot_num, ref realized, ref currency))
                        {
                            continue;
                        }
                        if (seen_lot_nums.Contains(lot_num))
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Multiple lot_num, Ignoring reoccurrence."));
                        }
                        else
                        {
                            seen_lot_nums.Add(lot_num, null);

                            lots.Add(new SkinnerLot(lot_url, CrawlType.Details,
                            lot_num,
                            realized, currency
                            ));
                            // MaxLotsCount 0 means no limit; with 5 the fifth counted item stops
                            // the crawl, the break leaves this page and end_reached ends the page
                            // loop.
                            if (MaxLotsCount != 0 && (n_lots >= MaxLotsCount))
                            {
                                end_reached = true;
                                break;
                            }
                        }
                    }
                }

                HtmlNode end_of_list_a_el = doc.DocumentNode.SelectSingleNode("//a[@class='next']");
                if (end_of_list_a_el == null)
                    end_reached = true;
            }

            // Checked only when the crawl was unlimited and a total was read; a mismatch is a
            // warning and the collected lots are still kept.
            if (MaxLotsCount == 0 && total_lots != 0 && (n_lots != total_lots))
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "n_lots != total_lots."));

            this.lots = lots;

            // Success is set even when individual items produced errors or warnings.
            SetStatus(ParseStatus.Success);
        }
        /// <summary>
        /// Returns false only when the lot number is missing. A missing or unparsable price leaves
        /// realized and currency as they were passed in, and an "Unsold" label suppresses the
        /// missing-price warning. For example "A $ 1,500" gives currency "A $ " (the greedy
        /// non-digit group keeps the trailing space) and realized "1500".
        /// </summary>
        public static bool get_lot_num_and_realized(ParserBase pb, HtmlNode lot_description_div, ref string lot_num, ref string realized, ref string currency)
        {
            HtmlNode lot_num_el = lot_description_div.SelectSingleNode(
                        "./dl/dt[text()[contains(.,'Lot:')]]/following-sibling::dd");

            if (lot_num_el == null)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get lot_num_el."));
                return false;
            }
            else
                lot_num = Extentions.HtmlDecode(lot_num_el.InnerText);

            // Note: realized prices can have 1 digit (less than 1000).
            // Or have a comma (more than 1000).
            // And with different currencies, sometimes weired ones (such as "A $")
            HtmlNode realized_el = lot_description_div.SelectSingleNode(
                        "./dl/dt[text()[contains(.,'Sold for:')]]/following-sibling::dd/span");
            if (realized_el == null)
            {
                if (lot_description_div.SelectSingleNode(
                        "./dl/dt[text()[contains(.,'Unsold')]]") == null)
                    pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get realized_el."));
            }
            else
            {
                string raw_realized = Extentions.HtmlDecode(realized_el.InnerText);
                NameValueCollection realized_vars = RegexHelper.GetGroupCollection(@"(?<cur>[^\d]+)\s*(?<price>[\d,\s]+)",
                    raw_realized,
                    new string[] { "cur", "price" });
                // Prices are stored only when both named groups came back.
                if (realized_vars.Count == 2)
                {
                    realized = realized_vars["price"].Trim().Replace(",", "");
                    currency = realized_vars["cur"];
                }
            }

            return true;
        }

        /// <summary>
        /// Exposes the SkinnerLot list through the ILot interface.
        /// </summary>
        public IEnumerable<ILot> Lots { get { return this.lots.Cast<ILot>(); } }
        /// <summary>
        /// Enumerates Lots on each call to test whether it holds anything.
        /// </summary>
        public bool HasLots { get { return Lots.Count() > 0; } }

        /// <summary>
        /// Zero means the crawl is unlimited.
        /// </summary>
        public int MaxLotsCount { get; set; }

        /// <summary>
        /// Event pages are taken only for the Details crawl type; Results crawls go to
        /// SkinnerResultsEvent.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && SkinnerHelper.IsSkinnerEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Skinner Event Crawling New Tool"; }
        }
    }
}
