/*
 * Reads an auction event page and turns each lot summary on it into a lightweight
 * DeutscherAndHackettLot holding only its URL, lot number and, when shown, sold price and
 * currency. InternalInit does the single fetch and fills the private lots list, which Lots and
 * HasLots then read, so those follow a completed InternalInit. MaxLotsCount caps how many
 * summaries are taken, with zero meaning no cap.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

using HtmlAgilityPack;

using CalleNix.Helpers;
using CalleNix.Interfaces;

#endregion

namespace CalleNix.Sites.DeutscherAndHackett {
    public class DeutscherAndHackettEvent : ParserBase, IEvent {
        Uri url;
        CrawlType type;


        IEnumerable<DeutscherAndHackettLot> lots;

        #region Constructor

        internal DeutscherAndHackettEvent() {
        }

        public Uri Url {
            get { return url; }
        }

        #endregion

        internal override void InternalInit(SiteCrawlParams crawlParam) {

            url = crawlParam.Url;

            var html = Extentions.GetHttpResponse(Extentions.CreateRequest(url)).Response;

            var document = new HtmlDocument();

            document.LoadHtml(html);

            // Only divs whose class attribute is exactly 'summary col-sm-7' match; a summary with
            // extra or reordered classes is not picked up.
            var lots_el_col = document.DocumentNode.SelectNodes("//div[@class='summary col-sm-7']");

            if (lots_el_col.IsNullOrEmpty()) {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lots_el_col"));
            } else {

                var list = new List<DeutscherAndHackettLot>();

                foreach (var lot_el in lots_el_col) {

                    var lot_a = lot_el.SelectSingleNode(".//div[@class='field field-view']/a");

                    if (lot_a == null) {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get lot_a element. ignoring Lot."));
                        continue;
                    }

                    // The href is appended straight after scheme and host, so it has to be a
                    // root-relative path beginning with a slash.
                    var lot_url = new Uri(url.Scheme + "://" + url.Host + lot_a.Attributes["href"].Value);

                    var lot_num_el = lot_el.SelectSingleNode(".//div[contains(@class, 'field-name-field-lot-number')]");
                    // A missing lot number only warns; the lot is still added with a null number.
                    string lot_num = null;
                    if (lot_num_el == null)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get lot_num_el element."));
                    else
                        lot_num = lot_num_el.InnerText.Trim();

                    var price_sold_el = lot_el.SelectSingleNode(".//div[contains(@class, 'field-price-sold')]");
                    string prc = null;
                    string cur = null;
                    if (price_sold_el != null) {
                        // Example: 'Sold for: $12,000' has its colon taken by the optional
                        // literal, so cur is ' $', trimmed to '$', and pri is '12,000'. The values
                        // are used only when the helper returns two entries; otherwise price and
                        // currency stay null.
                        var dc = RegexHelper.GetGroupCollection(@"Sold for:?(?<cur>[^\d]+)(?<pri>[\d,\–\-\s]+)", Extentions.HtmlDecode(price_sold_el.InnerText), "cur", "pri");
                        if (dc.Count == 2) {
                            cur = dc["cur"].Trim();
                            prc = dc["pri"].Trim();
                        }
                    }

                    list.Add(new DeutscherAndHackettLot(lot_url, lot_num, prc, cur));

                    // The check follows the add, so MaxLotsCount 3 keeps exactly three lots; 0
                    // never breaks.
                    if (MaxLotsCount != 0 && list.Count >= MaxLotsCount)
                        break;

                }

                // lots is assigned only here, so a page with no summaries leaves it unset.
                lots = list;

                SetStatus(ParseStatus.Success);
            }
        }

        #region IEvent Members

        public IEnumerable<ILot> Lots {
            get { return lots.Cast<ILot>(); }
        }

        public bool HasLots {
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount {
            get; set;
        }
		
        public override bool CanParseThisURL(SiteCrawlParams crawlParam) {
            return crawlParam.Type == CrawlType.Details && DeutscherAndHackettHelper.IsDeutscherAndHackettEventPage(crawlParam);
        }

        #endregion

        public override string ToolName {
            get { return "DeutscherAndHackett Event Crawling New Tool"; }
        }
    }
}
