/*
 * Collects the lots of one Dreweatts sale by paging through its sale-details listing. InternalInit
 * reads saleId from the query and loads the given page. It then walks pages 1 to the pager's last
 * page, turning each listed item into a DreweattsLot with its URL, lot number and, where a Sold
 * Price is shown, the realized price and currency. MaxLotsCount caps the total across all pages,
 * with 0 meaning no cap, and Lots and HasLots read the list that InternalInit stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;
using System.Text.RegularExpressions;
using CalleNix.Helpers;
using System.Web;
using HtmlAgilityPack;

namespace CalleNix.Sites.Dreweatts
{
    public class DreweattsEvent : ParserBase, IEvent
    {
        IEnumerable<DreweattsLot> lots;
        internal DreweattsEvent() { }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            var dlots = new List<DreweattsLot>();

            var query = HttpUtility.ParseQueryString(crawlParam.Url.Query);
            var saleId = query["saleId"];

            var response = Url.CreateRequest().GetHttpResponse();
            var raw_sale_page = response.Response;

            var doc = new HtmlDocument();
            doc.LoadHtml(raw_sale_page);

            // The page count comes from the last pager link other than "next", e.g. an href ending
            // in "/page/7/?saleId=…" gives 7. A sale page without pager links has one page.
            var last_page_el_arr = doc.DocumentNode.SelectNodes("//ul[@class='pager']/li[not(contains(@class,'page-control-next'))]/a");
            var n_last_page = 1;
            if (last_page_el_arr != null)
            {
                var last_page_el = last_page_el_arr.Last();

                // The href must hold a /page/N/ segment; without one the group value is empty and
                // Int32.Parse throws.
                n_last_page = Int32.Parse(Regex.Match(last_page_el.Attributes["href"].Value, @"/page/(?<n_last_page>\d+)/").Groups["n_last_page"].Value);
            }

            // "https://www.dreweatts.com/auctions/sale-details/page/{0}/?saleId=10548";

            for (var i = 1; i <= n_last_page && (MaxLotsCount == 0 || dlots.Count < MaxLotsCount); i++)
            {
                // Page 1 reuses the document already loaded above; later pages come from a fixed
                // dreweatts.com URL built from the page number and saleId, not from the incoming
                // URL's host.
                if (i > 1)
                {
                    var page_n_url = new Uri(String.Format("https://www.dreweatts.com/auctions/sale-details/page/{0}/?saleId={1}", i, saleId));
                    var page_n_response = page_n_url.CreateRequest().GetHttpResponse();
                    raw_sale_page = page_n_response.Response;

                    doc = new HtmlDocument();
                    doc.LoadHtml(raw_sale_page);
                }

                // Each selected node is a w-content div with a direct a child, so the lot link and
                // the w-body div below are read relative to it.
                var lot_items = doc.DocumentNode.SelectNodes("//div[contains(@class, 'w-content')]/a/..");
                // A page without items adds no lots.
                if (lot_items == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "found no lot items on page " + i + "."));
                    continue;
                }
                // Both loops check the cap, so with MaxLotsCount 30 and 24 items a page, page 1
                // adds 24, page 2 stops after 6, and no page 3 is fetched.
                for (var j = 0; j < lot_items.Count && (MaxLotsCount == 0 || dlots.Count < MaxLotsCount); j++)
                {
                    var lot_item = lot_items[j];

                    var lot_url = new Uri("https://www.dreweatts.com" + lot_item.SelectSingleNode("./a").Attributes["href"].Value);

                    var lot_body = lot_item.SelectSingleNode("./div[@class='w-body']");

                    // Takes everything after "Lot " in the first paragraph, e.g. "Lot 12A" gives
                    // "12A"; text without "Lot " gives an empty string.
                    var lot_num = Regex.Match(lot_body.SelectSingleNode("./p[1]").InnerText, @"Lot (?<lot_num>.+)").Groups["lot_num"].Value;

                    string realized = null;
                    string currency = null;
                    // Lots without a Sold Price line keep null realized and currency.
                    var sold_price_el = lot_body.SelectSingleNode("./p/strong[contains(text(),'Sold Price')]");
                    if (sold_price_el != null)
                    {
                        var sold_price_el_txt = sold_price_el.InnerText.HtmlDecode();
                        // The currency is the run of non-digit, non-space characters right before
                        // the trailing digits, e.g. "Sold Price: £1,200" gives "£" and "1,200".
                        var match = Regex.Match(sold_price_el_txt, @"(?<cur>[^\d\s]+)(?<price>[\d,]+)$");
                        if (!match.Success)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Error, "failed to parse Sold Price."));
                            // One unparseable price ends the whole crawl with an Error, before any
                            // lots are stored.
                            return;
                        }

                        realized = match.Groups["price"].Value;
                        currency = match.Groups["cur"].Value;
                    }
                    dlots.Add(new DreweattsLot(lot_url, lot_num, realized, currency));
                }
            }

            lots = dlots;

            SetStatus(ParseStatus.Success);
        }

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

        public event CalleNix.Events.ErrorEventHandler OnCrawlError;

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && DreweattsHelper.IsDreweattsEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Dreweatts Event Crawling New Tool"; }
        }
    }
}
