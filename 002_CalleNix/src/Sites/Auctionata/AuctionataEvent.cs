/*
 * Parses an Auctionata sale page into AuctionataLot entries. InternalInit downloads the page as
 * UTF-8, walks each item of the lot list and reads the lot link, the title and the price lines.
 * get_lot_num_and_desc splits the title and is also used by AuctionataLot for the lot page
 * heading; get_prices turns the price lines into realized, estimate and currency. Any missing
 * link, href or title records an Error and stops at once, leaving lots unassigned and discarding
 * the entries already built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Newtonsoft.Json.Linq;

namespace CalleNix.Sites.Auctionata
{
    public class AuctionataEvent : ParserBase, IEvent
    {
        //from_event variable
        IEnumerable<AuctionataLot> lots;

       


        internal AuctionataEvent() { }
        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.Url = crawlParam.Url;
            var html = HTTPHelper.get_page_html(this.Url, Encoding.UTF8);

            var document = new HtmlDocument();
            document.LoadHtml(html);





            // A page without the item list gives an Error and no lots.
            var lots_col = document.DocumentNode.SelectNodes("//ul[contains(@class, 'itemslist pattern')]/li");
            if (lots_col == null)
            {
                this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve lots_col. Aborting."));
                return;
            }

            var lots_list = new List<AuctionataLot>();
            foreach (var lot_el in lots_col)
            {
                var lot_link_el = lot_el.SelectSingleNode(".//figure/a");
                if (lot_link_el == null)
                {
                    this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve lot_link_el. Aborting."));
                    return;
                }
                var lot_href_attr = lot_link_el.Attributes["href"];
                if (lot_href_attr == null)
                {
                    this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve lot_href_attr. Aborting."));
                    return;
                }

                // The href is appended straight after the host, so it has to be a root-relative
                // path starting with a slash.
                var lot_url = new Uri(Url.Scheme + "://" + Url.Host + lot_href_attr.Value);

                var details_el = lot_el.SelectSingleNode(".//h3[@class='item_title']/a");
                string lot_num = null, lot_desc = null;
                // A failure here is recorded twice: once inside get_lot_num_and_desc and once by
                // this Error.
                if (!get_lot_num_and_desc(this, details_el, ref  lot_num, ref  lot_desc))
                {
                    this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve lot_num_and_desc element. Aborting."));
                    return;
                }



                // Each feature span is HTML-decoded and trimmed before matching, because
                // get_prices anchors its pattern at both ends.
                // An entry without feature spans, e.g. one showing no prices, gives no lines.
                var item_features_col = lot_el.SelectNodes(".//div[@class='item_features']/span");
                var item_features_ar = new string[item_features_col == null ? 0 : item_features_col.Count];
                for (int i = 0; i < item_features_ar.Length; i++)
                {
                    var item_features_el = item_features_col[i];
                    var item_features_txt = item_features_el.InnerText.HtmlDecode().Trim();
                    item_features_ar[i] = item_features_txt;
                }
                string realized = null, from_event_lot_est = null, from_event_lot_cur = null;
                get_prices(this, item_features_ar, ref realized, ref from_event_lot_est, ref from_event_lot_cur);

                lots_list.Add(new AuctionataLot(lot_url, lot_num, lot_desc, realized, from_event_lot_est, from_event_lot_cur));

                // A MaxLotsCount of 0 means no limit; with 5, the loop stops right after the fifth
                // lot is added.
                if (this.MaxLotsCount != 0 && lots_list.Count >= this.MaxLotsCount)
                    break;
            }

            this.lots = lots_list;

            this.SetStatus(ParseStatus.Success);
            return;
        }

        /// <summary>
        /// Fills realized, estimate and currency from the feature lines. realized and cur are
        /// written only when a line matches, while estimate is always overwritten at the end.
        /// </summary>
        public static void get_prices(ParserBase pb, string[] item_features_ar, ref string realized, ref string estimate, ref string cur)
        {
            string from_est_txt = null;
            string to_est_txt = null;

            // A line is a non-digit title, then a price ending in .00 and a currency separated by
            // whitespace. For "Sold for 1,200.00 EUR" the title is "Sold for", the price
            // "1,200.00" and the currency "EUR"; "Sold for 1,200.50 EUR" does not match and is
            // skipped without a warning.
            string item_features_exp = String.Format(@"^(?<title>[^\d]+)(({0}\s{1})|({1}\s{0}))$", @"(?<price>[\d,]+\.00)", @"(?<cur>.+)");
            foreach (var item_features_txt in item_features_ar)
            {
                if (item_features_txt == "") continue;
                var m = Regex.Match(item_features_txt, item_features_exp);
                if (m.Success)
                {
                    var title_txt = m.Groups["title"].Value.Trim();
                    var price_txt = m.Groups["price"].Value;
                    var cur_txt_inner = m.Groups["cur"].Value;

                    // Every recognised line also sets the currency, so when there are several
                    // lines the last one's currency wins.
                    switch (title_txt)
                    {
                        case "Sold for":
                            realized = price_txt;
                            cur = cur_txt_inner;
                            break;
                        case "Starting price":
                        case "Starting at":
                            from_est_txt = price_txt;
                            cur = cur_txt_inner;
                            break;
                        case "Estimated value":
                        case "Estimated":
                            to_est_txt = price_txt;
                            cur = cur_txt_inner;
                            break;
                        default:
                            pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("Unrecognized item_features text: {0}. Ignoring.", item_features_txt)));
                            break;
                    }
                }
            }
            // The estimate exists only when a starting price was seen, and its commas are removed:
            // "1,000.00" and "2,500.00" give "1000.00-2500.00", while a starting price alone gives
            // "1000.00-". Realized keeps its commas.
            estimate = from_est_txt != null ? from_est_txt + "-" + to_est_txt : null;
            estimate = estimate != null ? estimate.Replace(",", "") : null;
        }

        public static bool get_lot_num_and_desc(ParserBase pb, HtmlNode details_el, ref string lot_num, ref string lot_desc)
        {
            if (details_el == null)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve details_el. Aborting."));
                return false;
            }

            var details_txt = details_el.InnerText.HtmlDecode().Trim();
            // The greedy lot_num runs up to the last whitespace before a pipe: "Lot 12 | Chair"
            // gives "Lot 12" and " Chair", and the description keeps its leading space. Text
            // without whitespace before a pipe fails and is reported as an Error.
            var m = Regex.Match(details_txt, @"(?<lot_num>.*)\s+\|(?<desc>.*)");
            if (!m.Success)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Error, "details_txt could not be parsed. So cannot get lot_num. Aborting."));
                return false;
            }



            lot_num = m.Groups["lot_num"].Value;
            lot_desc = m.Groups["desc"].Value;

            return true;
        }


        //implement the interfaces
        //from IEvent
        #region IEvent Members

        public IEnumerable<ILot> Lots
        {
            get { return from l in lots select (ILot)l; }
        }

        public bool HasLots
        {
            // HasLots enumerates all lots to count them.
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Only Details crawls are accepted; results crawls are left to other parsers.
            return crawlParam.Type == CrawlType.Details && AuctionataHelper.IsAuctionataEventPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Auctionata Event Crawling New Tool";
            }
        }

        public event CalleNix.Events.ErrorEventHandler OnCrawlError;
        #endregion

    }
}
