/*
 * Collects the lots of one Forever auction from its results listing. InternalInit requests the
 * incoming URL with its query passed through HTTPHelper.set_URL_Query together with
 * auction_p=results. It then reads each li of the lot-wrapper-ul list into a ForeverLot carrying
 * the lot URL, lot number and, where shown, the realized price and currency. The static
 * get_realize_and_curency splits a realized-price text into currency and amount, and ForeverLot
 * reuses it on lot pages. MaxLotsCount caps the lots read, with 0 meaning no cap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;
using HtmlAgilityPack;
using System.Web;
using CalleNix.Helpers;

namespace CalleNix.Sites.Forever
{
    public class ForeverEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }

        IEnumerable<ForeverLot> lots;
        internal ForeverEvent() { }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            {
                // ParseQueryString("?") gives an empty collection, so auction_p is its only key.
                var query = HttpUtility.ParseQueryString("?");
                query["auction_p"] = "results";

                var url = HTTPHelper.set_URL_Query(Url, query);

                var response = url.CreateRequest().GetHttpResponse();

                var response_str = response.Response;

                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(response_str);

                var lots = new List<ForeverLot>();

                var lots_count = 0;
                var lots_lis = doc.DocumentNode.SelectNodes("//ul[@id='lot-wrapper-ul']/li");
                // A listing without entries gives an empty lot list.
                if (lots_lis == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "No lot entries found in the listing."));
                    // An empty collection makes the loop below run zero times, so lots becomes an
                    // empty list and Success is still set.
                    lots_lis = new HtmlNodeCollection(doc.DocumentNode);
                }
                foreach (var li in lots_lis)
                {

                    var lot_info = li.SelectSingleNode("./div[@class='lot-info']");

                    var lot_desc = lot_info.SelectSingleNode("./div[@class='lot-desc']");


                    // Lot links are relative; scheme and host come from the event URL.
                    var lot_url = new Uri(Url.Scheme + "://" + Url.Host + lot_desc.SelectSingleNode("./h3/a").Attributes["href"].Value);

                    var lot_num = lot_desc.SelectSingleNode("./p/strong").InnerText;


                    string realized = null;
                    string currency = null;

                    var realized_el = lot_info.SelectSingleNode("./div[@class='lot-price']/span[text() = 'REALIZED RMB']/following-sibling::text()[2]");
                    if (realized_el != null)
                        get_realize_and_curency(this, realized_el, ref realized, ref currency);

                    lots.Add(new ForeverLot(lot_url, lot_num, realized, currency));

                    lots_count++;

                    // The check follows the add, so MaxLotsCount 5 yields exactly 5 lots when the
                    // listing has more.
                    if (MaxLotsCount != 0 && lots_count >= MaxLotsCount)
                        break;
                }

                this.lots = lots;
            }

            SetStatus(ParseStatus.Success);
        }


        public static void get_realize_and_curency( ParserBase pb, HtmlNode realized_el, ref string realized, ref string currency)
        {

            var realized_txt = realized_el.InnerText.HtmlDecode().Trim();
            // The lazy cur group stops where a digit run reaches the end, e.g. "RMB 1,150,000"
            // gives cur "RMB " with its space and price "1,150,000".
            var groups = RegexHelper.GetGroupCollection("^(?<cur>.+?)(?<price>[\\d,]+)$", realized_txt, new[] { "cur", "price" });

            // On a failed match a Warning is set on pb, and realized and currency keep the values
            // passed in.
            if (groups.Count != 2)
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "realized_txt not parsed correctly."));
            else{
                realized = groups["price"];
                currency = groups["cur"];
            }
        }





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
            return crawlParam.Type == CrawlType.Details && ForeverHelper.IsForeverEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Forever Event Crawling New Tool"; }
        }
    }
}
