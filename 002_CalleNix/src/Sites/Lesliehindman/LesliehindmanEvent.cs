/*
 * Crawls an auction event listing. The first page is fetched with the crawl's cookies after its
 * query is set to page 1 and the shared page size. Pager links then give the remaining pages. Each
 * lot box yields a lot number, an absolute lot link and any "Sold for" price, and becomes a
 * Details lot object sharing the event's cookie container, fetched later by its own InternalInit.
 * Collection stops at MaxLotsCount lots when that is non-zero. Missing elements give warnings and
 * skip the lot or page; only a missing container on the first page is an Error.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CalleNix.Sites.Lesliehindman
{
    public class LesliehindmanEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Set by the page loop to the list of collected lots.
        /// </summary>
        private IEnumerable<LesliehindmanLot> lots;

        internal LesliehindmanEvent() { }
        public Uri Url { get; set; }
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            // One cookie container, seeded with any crawl cookies for the event URL, serves every
            // page request and is handed to each lot.
            System.Net.CookieContainer cookie = new System.Net.CookieContainer();
            if (crawlParam.Cookies != null)
                cookie.Add(crawlParam.Url, crawlParam.Cookies);
            // Rewrites the crawl URL, in the caller's parameters too, to page 1 at the shared page
            // size; Url keeps the URL as given.
            crawlParam.Url = update_url_for_max_lots_per_page(crawlParam.Url);
            var event_page = HTTPHelper.get_html_Request_with_Cookie(crawlParam.Url, cookie);
            HtmlDocument event_doc = new HtmlDocument();
            {
                event_doc.LoadHtml(event_page);
                var catalogue_lots_el = get_catalogue_lots_el(event_doc);
                if (catalogue_lots_el == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve catalogue_lots element."));
                    return;
                }

                int total_pages;
                // Total pages is one more than the number of pager links, since the current page
                // has no link; e.g. three links give four pages, and no links give one.
                var bottom_pages_info_el_col = get_bottom_pages_info_el_col(catalogue_lots_el);

                //check if there are more pages to parse
                if (bottom_pages_info_el_col.IsNullOrEmpty()) total_pages = 1;
                else total_pages = bottom_pages_info_el_col.Count + 1;
                var query_page_num = Convert.ToInt32(HttpUtility.ParseQueryString(Url.Query)["pg"]);
                //Extract Event Pages URL
                var event_pages_url_lst = get_event_pages_url_lst(bottom_pages_info_el_col);
                if (event_pages_url_lst.Count != total_pages)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "event_pages_url_lst.Count != total_pages"));
                List<LesliehindmanLot> lots_ = new List<LesliehindmanLot>();
                int lots_count_parsed = 0;
                bool break_pages_loop = false;
                for (var current_page = 1; current_page <= total_pages && break_pages_loop == false; current_page++)
                {
                    string sub_event_page;
                    // Page 1 reuses the HTML already fetched; page n uses pager link n−2, e.g.
                    // page 3 takes the second link.
                    if (current_page == 1) sub_event_page = event_page;
                    else
                    {
                        // The decoded pager href is appended straight after the path, so it must
                        // start with its own query string.
                        Uri new_url = new Uri(crawlParam.Url.Scheme + "://" + crawlParam.Url.Host + crawlParam.Url.AbsolutePath + event_pages_url_lst[current_page - 2]);
                        sub_event_page = HTTPHelper.get_html_Request_with_Cookie(new_url, cookie);
                    }
                    var sub_page = new HtmlDocument();
                    sub_page.LoadHtml(sub_event_page);
                    var sub_catalogue_lots_el = get_catalogue_lots_el(sub_page);
                    var lot_divs = sub_catalogue_lots_el == null ? null : get_lot_div_col(sub_catalogue_lots_el);
                    // A page without lot boxes adds no lots; the lots already collected are kept.
                    if (lot_divs == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not find: lot boxes on page " + current_page));
                        // An empty collection lets the lot loop run zero times.
                        lot_divs = new HtmlNodeCollection(sub_page.DocumentNode);
                    }
                    foreach (var lot_div in lot_divs)
                    {
                        var lot_info_tr = get_lot_info_tr_el(lot_div);
                        //#NullChecker
                        if (lot_info_tr == null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not find: lot_info element"));
                            continue;
                        }
                        var lot_num_el = lot_info_tr.SelectSingleNode("./td[2]");
                        if (lot_num_el == null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not find: lot_num element"));
                            continue;
                        }
                        var lot_num = get_lot_num(lot_num_el.InnerText);
                        var img_a_el = get_img_a_el(lot_info_tr);
                        //#NullChecker
                        if (img_a_el == null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not find: image element"));
                            continue;
                        }
                        // new Uri throws when the href is missing or relative, so the link must be
                        // absolute.
                        var img_a_href = new Uri(img_a_el.Attributes["href"].Value);//no need to Extentions.HtmlDecode here

                        //Extract Realized
                        string realized = null, currency = null;
                        // Both stay null when the row has no "Sold for" text.
                        get_realized_details(lot_info_tr, ref realized, ref currency);
                        {
                            // Each lot gets the shared cookie container and defers its own page
                            // fetch to its InternalInit.
                            var lot = new LesliehindmanLot(img_a_href, CrawlType.Details, lot_num, realized, currency, cookie);
                            lots_.Add(lot);
                            ++lots_count_parsed;
                            // A MaxLotsCount of 0 means no limit; with 5, the fifth lot breaks the
                            // lot loop, and the flag stops the page loop once this page's list is
                            // stored.
                            if (MaxLotsCount != 0 && lots_count_parsed >= MaxLotsCount)
                            {
                                break_pages_loop = true;
                                break;
                            }

                        }
                    }

                    // Reassigned, and Success set, after every page, each time to the same growing
                    // list.
                    lots = lots_;
                    SetStatus(ParseStatus.Success);
                }
            }
        }
        /// <summary>
        /// Sets ps to the shared lots-per-page size and pg to the page number, default 1, keeping
        /// every other query key.
        /// </summary>
        public static Uri update_url_for_max_lots_per_page(Uri URL, int page_num = 1)
        {
            var qs = HttpUtility.ParseQueryString(URL.Query);
            qs["ps"] = GeneralHelper.lots_per_page.ToString();//paging size => per page no.
            qs["pg"] = page_num.ToString();//page size => current page
            URL = URL.set_URL_Query(qs);
            return URL;
        }
        public static string get_lot_num(string lot_num_txt)
        {
            // For "Sale 1234 Lot 56A" it returns "56A"; exactly one whitespace character must sit
            // between the sale word and "Lot".
            return RegexHelper.GetValue(@"Sale\s+\w+\sLot\s*(?<lot_num>\w+)", lot_num_txt, "lot_num");
        }
        public static void get_realized_details(HtmlNode lot_info_tr_el, ref string realized, ref string currency)
        {
            if (lot_info_tr_el == null) return;
            // E.g. "Sold for USD 1,200" gives cur "USD" after trimming and price "1,200"; unless
            // both groups are found, the ref values are left unchanged.
            var cur_price = RegexHelper.GetGroupCollection(@"Sold for\W(?<cur>[^\d]+)\s?(?<price>[\d,]+)", Extentions.HtmlDecode(lot_info_tr_el.InnerText), "cur", "price");
            if (cur_price.Count == 2)
            {
                realized = cur_price["price"].Trim();
                currency = cur_price["cur"].Trim();
            }
        }
        public static HtmlNode get_catalogue_lots_el(HtmlDocument event_doc)
        {
            // The first div whose class is exactly "container" holds the catalogue; the lot and
            // pager lookups search only inside it.
            var catalogue_lots_el = event_doc.DocumentNode.SelectSingleNode("(//div[@class='container'])[1]");
            return catalogue_lots_el;
        }
        public static HtmlNodeCollection get_bottom_pages_info_el_col(HtmlNode catalogue_lots_el)
        {
            // Pager links are the anchors in the first cell of the first row of the container's
            // second table; null when there are none.
            var bottom_pages_info_el_col = catalogue_lots_el.SelectNodes("./table[2]/tr[1]/td[1]/a");
            return bottom_pages_info_el_col;
        }
        public static HtmlNode get_img_a_el(HtmlNode lot_info_tr_el)
        {
            // The page nests the link in another <a>; HtmlAgilityPack closes an open <a> when the
            // next <a> starts, so the nested link is the second child.
            var img_a_el = lot_info_tr_el.SelectSingleNode(".//div[@class='lot-image']/a[2]");
            return img_a_el;
        }
        public static HtmlNode get_lot_info_tr_el(HtmlNode lot_div_el)
        {
            // Takes the first row of the first table found anywhere under the lot box.
            var lot_info_tr = lot_div_el.SelectSingleNode(".//table/tr");
            return lot_info_tr;
        }
        public static HtmlNodeCollection get_lot_div_col(HtmlNode catalogue_lots_el)
        {
            // Only direct fieldset children whose class is exactly "lot-box" count; null when none
            // match.
            var lot_divs = catalogue_lots_el.SelectNodes("./fieldset[@class='lot-box']");
            return lot_divs;
        }
        public static List<string> get_event_pages_url_lst(HtmlNodeCollection bottom_pages_info_el_col)
        {
            List<string> event_pages_url_lst;

            event_pages_url_lst = new List<string>();
            if (bottom_pages_info_el_col != null)
                foreach (var a_el in bottom_pages_info_el_col)
                {
                    // Decoding turns "&amp;" into "&", so the query string appended later keeps
                    // separate keys.
                    var href = a_el.Attributes["href"].Value;
                    href = href.HtmlDecode();
                    event_pages_url_lst.Add(href);
                }

            return event_pages_url_lst;

        }
        public IEnumerable<ILot> Lots => lots.Cast<ILot>();

        public bool HasLots => Lots.Count() != 0;

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && LesliehindmanHelper.IsLesliehindmanEventResultPage(crawlParam);
        }

        public override string ToolName => "Lesliehindman Event Crawling New Tool";
        public event Events.ErrorEventHandler OnCrawlError;
    }
}
