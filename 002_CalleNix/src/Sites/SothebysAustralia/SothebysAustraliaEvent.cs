/*
 * Reads a Sothebys Australia catalogue in a single request and makes a SothebysAustraliaLot for
 * each listed item, holding its URL and, when shown, lot number, sold price and currency. The
 * listing URL is normalized from "/list/" to "/catalogue/", and per_page is set so one page can
 * hold every wanted item; there is no paging. An empty or missing item list is an error that sets
 * no Success and leaves Lots empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using HtmlAgilityPack;
using System.Web;
using CalleNix.Helpers;
using CalleNix.Events;
using CalleNix.Interfaces;
using Newtonsoft.Json;

namespace CalleNix.Sites.SothebysAustralia
{
    public class SothebysAustraliaEvent : ParserBase, IEvent
    {

        private Uri url;

        internal SothebysAustraliaEvent() { }

        public Uri Url
        {
            get { return this.url; }
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {

            // Rewrites "/list/ABC123" to "/catalogue/ABC123" so both URL forms share one path; the
            // query string is dropped.
            this.url = new Uri(crawlParam.Url.Scheme + "://" + crawlParam.Url.Host +
                RegexHelper.Replace("/(list)/", crawlParam.Url.AbsolutePath, "/catalogue/"));

            string auction_id = RegexHelper.GetValue(@"/(catalogue|list)/(?<auction_id>\w+)", url.AbsolutePath, "auction_id");

            // per_page is 1000 when unlimited, otherwise the limit itself; MaxLotsCount 20 gives
            // "/catalogue/ABC123?per_page=20".
            Uri url_with_lots_count = new Uri(url.Scheme + "://" + url.Host + "/catalogue/" + auction_id + "?per_page="
            + (this.MaxLotsCount == 0 ? "1000" : Convert.ToString(MaxLotsCount)));

            string http_response_url_with_lots_total = url_with_lots_count.CreateRequest().GetHttpResponse().Response;
 
            HtmlDocument doc_url_widh_lots_count = new HtmlDocument();
            doc_url_widh_lots_count.LoadHtml(http_response_url_with_lots_total);
            HtmlNodeCollection lots_el_col = doc_url_widh_lots_count.DocumentNode.SelectNodes(
                "//div[@class='listContent']/div[@class='listItems']/div");

            // A listing with no items is reported as an error, Success is not set and Lots stays
            // empty.
            if (lots_el_col.IsNullOrEmpty())
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lots_el_col"));
            }
            else
            {
                List<SothebysAustraliaLot> lots = new List<SothebysAustraliaLot>();
                foreach (HtmlNode lot_el in lots_el_col)
                {
                    bool is_valid_lot = true;
                    // Every item must have the image link; its href is treated as site-relative.
                    Uri lot_url = new Uri(url.Scheme + "://" + url.Host + 
                                lot_el.SelectSingleNode(".//a[@class='listItemImg']").Attributes["href"].Value);
                    string lot_num = null;
                    HtmlNode lot_num_el = lot_el.SelectSingleNode(".//span[@class='itemCount']");
                    // An item without the count span still becomes a lot, but through the URL-only
                    // constructor below.
                    if (lot_num_el == null) is_valid_lot = false; else lot_num = lot_num_el.InnerText;

                    HtmlNode lot_realized_el = lot_el.SelectSingleNode(
                        ".//div[@class='listItemDetails']/span[@class='itemPrice']/strong[text() = 'Lot Sold:']");
                    string lot_realized = null;
                    string lot_currency = null;
                    if (lot_realized_el != null)
                    {
                        // Reads the text node after the "Lot Sold:" label with commas removed; "
                        // $12,000" becomes " $12000", giving currency " $" and price "12000". The
                        // lot constructor then maps the currency to "AUD" through get_currency.
                        string realized_text = lot_realized_el.NextSibling.InnerText.Replace(",", "");
                        NameValueCollection realized_vars = RegexHelper.GetGroupCollection(@"(?<cur>[^\d]+)\s*(?<pri>\d+)",
                            realized_text,
                            new string[] { "cur", "pri" });
                        if (realized_vars.Count != (2))
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to extract realized from element"));
                        else
                        {
                            lot_realized = realized_vars["pri"];
                            lot_currency = realized_vars["cur"];
                        }
                    }

                    if(lot_num == null)
                        lots.Add(new SothebysAustraliaLot(lot_url));
                    else
                        lots.Add(new SothebysAustraliaLot(lot_url, lot_num, lot_realized, lot_currency));
                    
                    // The limit counts lots actually added, so with MaxLotsCount 3 the loop stops
                    // after the third.
                    if (MaxLotsCount != 0 && (lots.Count >= MaxLotsCount))
                    {
                        break;
                    }

                }
                    

                this.lots = lots;

                // Success is set even when some items only produced price warnings.
                SetStatus(ParseStatus.Success);
            }
        }
        public IEnumerable<ILot> Lots { get { return this.lots.Cast<ILot>(); } }
        /// <summary>
        /// Starts empty so Lots works when InternalInit reports an error.
        /// </summary>
        private IEnumerable<SothebysAustraliaLot> lots = new List<SothebysAustraliaLot>();
        public bool HasLots { get { return Lots.Count() > 0; } }

        public int MaxLotsCount { get; set; }


        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && SothebysAustraliaHelper.IsSothebysAustraliaEventPage(crawlParam);
        }
        public override string ToolName
        {
            get { return "SothebysAustralia Event Crawling New Tool"; }
        }
    }
}
