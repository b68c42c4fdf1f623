/*
 * Crawls a Lempertz catalogue page into a list of lots. InternalInit downloads the catalogue page
 * only to read the catalogue uid from the detailview div. It then pages through a JSON AJAX
 * endpoint 50 products at a time and builds one LempertzLot per product. Paging stops on a short
 * page or when MaxLotsCount is reached. The finished list is stored in the lots field, which Lots
 * and HasLots read, so both need InternalInit to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Lempertz
{
    public class LempertzEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Stays null until InternalInit assigns the completed list, so Cast in Lots throws
        /// ArgumentNullException before that.
        /// </summary>
        IEnumerable<LempertzLot> lots = null;
        internal LempertzEvent()
        {

        }

        public Uri Url { get; set; }

        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        /// <summary>
        /// Count enumerates the whole Lots sequence, so this shares Lots' requirement that
        /// InternalInit has run.
        /// </summary>
        public bool HasLots { get { return Lots.Count() > 0; } }

        /// <summary>
        /// Zero means no limit. Any other value caps the number of lots counted across all pages,
        /// not per page.
        /// </summary>
        public int MaxLotsCount { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            // Serves both as the limit sent in each request and as the test for whether another
            // page may exist.
            int page_size = 50;

            string html = HTTPHelper.get_page_html(this.Url);

            HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
            htmlDoc.LoadHtml(html);

            HtmlAgilityPack.HtmlNode detailview = htmlDoc.DocumentNode
                .SelectSingleNode("//div[" + GeneralHelper.XpathContainingClass("detailview") + "]");
            // The catalogue uid in this attribute is the only value taken from the HTML page; it
            // keys every JSON request below.
            HtmlAgilityPack.HtmlAttribute attr = detailview.Attributes["data-catalogue-uid"];

            // global_lot_idx counts lots across every page for the MaxLotsCount check, while nLots
            // is reset per page and drives the paging condition.
            int global_lot_idx = 0;
            List<LempertzLot> lots = new List<LempertzLot>();
            int page = 0;
            int nLots;
            bool max_lot_reached = false;
            // The loop repeats only while the last page returned exactly page_size products. A
            // catalogue of exactly 100 lots therefore makes a third request that returns no
            // products.
            do
            {
                // Incremented before the request, so the first request asks for page 1.
                page++;
                // Query carries the catalogue uid, the 1-based page number and the page size, in
                // that order.
                Uri url = new Uri(
                    string.Format(
                        "https://www.lempertz.com/index.php?id=75" +
                        "&tx_lempertzfrontend_ajax[catalogue]={0}" +
                        "&tx_lempertzfrontend_ajax[action]=getTags" +
                        "&tx_lempertzfrontend_ajax[controller]=Ajax" +
                        "&type=1234&L=1" +
                        "&tx_lempertzfrontend_ajax%5BcurrentPage%5D={1}" +
                        "&tx_lempertzfrontend_ajax%5Blimit%5D={2}",
                        new object[] {
                            attr.Value,
                            page,
                            page_size
                        }
                    )
                );
                string json = HTTPHelper.get_page_html(url);

                var obj = JsonConvert.DeserializeObject<JToken>(json);

                var products = obj["products"];
                var pCount = products.Count();

                nLots = 0;
                for (int pI = 0; pI < pCount; pI++)
                {
                    global_lot_idx++;
                    nLots++;

                    var product = products[pI];
                    string lot_num = (string)product["number"];
                    string title = ((string)(product["title"])).HtmlDecode();
                    string subtitle = ((string)(product["subtitle"])).HtmlDecode();
                    
                    // When upper is null or empty only the lower value is kept, so lower "EUR
                    // 1.000" with no upper gives "EUR 1.000".
                    var est = product["estimated_price"];
                    // Joined as the lot page shows a range, e.g. "EUR 1.000 - EUR 1.500".
                    string estimate = ((string)est["lower"]) + (string.IsNullOrEmpty((string)est["upper"]) ? "" : " - " + (string)est["upper"]);

                    string realized = ((string)product["hammerprice"]);
                    string description = ((string)product["description"]);

                    string preview_url = ((string)product["media"]["resource"]);
                    // The Uri(string) constructor rejects relative strings, so detailUrl has to be
                    // an absolute URL.
                    Uri lot_url = new Uri((string)product["detailUrl"]);


                    lots.Add(new LempertzLot(lot_url, lot_num, subtitle, title, preview_url, estimate, realized, description));
                    
                    // Example with MaxLotsCount 120: pages 1 and 2 add 100 lots, and page 3 stops
                    // after its 20th product with global_lot_idx at 120.
                    if (MaxLotsCount != 0 && global_lot_idx >= MaxLotsCount)
                    {
                        max_lot_reached = true;
                        break;
                    }
                }
            } while (!max_lot_reached && nLots == page_size);

            this.lots = lots;
            // Success is set even when no products came back and the list is empty.
            SetStatus(ParseStatus.Success);
        }


        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && LempertzHelper.IsLempertzEventPage(crawlParam);
        }
     
        public override string ToolName { get { return "Lempertz Event Crawling New Tool"; } }
        public event Events.ErrorEventHandler OnCrawlError;
    }
}
