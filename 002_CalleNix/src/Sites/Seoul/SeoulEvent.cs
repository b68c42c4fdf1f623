using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Seoul
{
    /// <summary>
    /// Reads a sale page in one request and builds each SeoulLot from its listing row, all fields
    /// included. Lot pages are never fetched.
    /// </summary>
    public class SeoulEvent : ParserBase, IEvent
    {
        private IEnumerable<SeoulLot> lots = new List<SeoulLot>();

        internal SeoulEvent() { }

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            string html = Url.CreateRequest().GetHttpResponse().Response;
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            // One div per lot, each field in its own span (any span may be missing):
            // <div class="lot-list"><div class="lot">
            //   <a class="lot-link" href="/sale/123/lot/7"><img src="/img/123/7.jpg"></a>
            //   <span class="lot-num">7</span> <span class="artist"/> <span class="title"/>
            //   <span class="created"/> <span class="medium"/> <span class="size"/> <span class="edition"/>
            //   <span class="signed"/> <span class="estimate">KRW 10,000,000 - 20,000,000</span>
            //   <span class="realized">KRW 15,000,000</span> <span class="exhibited"/> <span class="provenance"/>
            // </div></div>
            HtmlNodeCollection lot_els = doc.DocumentNode.SelectNodes("//div[@class='lot-list']/div[@class='lot']");
            if (lot_els.IsNullOrEmpty())
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_els"));
                return;
            }

            List<SeoulLot> lots_list = new List<SeoulLot>();
            foreach (HtmlNode lot_el in lot_els)
            {
                HtmlNode lot_a = lot_el.SelectSingleNode("./a[@class='lot-link']");
                string lot_num = get_field(lot_el, "lot-num");
                // A row without a link or a lot number is reported and skipped.
                if (lot_a == null || lot_num == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot link or lot number"));
                    continue;
                }
                Uri lot_url = new Uri(Url, lot_a.Attributes["href"].Value);

                HtmlNode img_el = lot_a.SelectSingleNode("./img");
                string image = img_el == null ? null : new Uri(Url, img_el.Attributes["src"].Value).ToString();

                // Commas are removed: "KRW 10,000,000 - 20,000,000" gives estimate
                // "10000000-20000000" and "KRW 15,000,000" gives realized "15000000". The currency
                // comes from the estimate, else from the realized price.
                string estimate = null;
                string realized = null;
                string currency = null;
                string estimate_txt = get_field(lot_el, "estimate");
                if (estimate_txt != null)
                {
                    NameValueCollection estimate_gp = RegexHelper.GetGroupCollection(
                        @"(?<cur>[^\d]+?)\s*(?<from_pri>\d+)\s*-\s*(?<to_pri>\d+)", estimate_txt.Replace(",", ""),
                        "cur", "from_pri", "to_pri");
                    if (estimate_gp.Count != 3)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to extract Estimate from element"));
                    else
                    {
                        estimate = estimate_gp["from_pri"] + "-" + estimate_gp["to_pri"];
                        currency = CurrencyHelper.fix_currency_code(estimate_gp["cur"].Trim());
                    }
                }
                string realized_txt = get_field(lot_el, "realized");
                if (realized_txt != null)
                {
                    NameValueCollection realized_gp = RegexHelper.GetGroupCollection(
                        @"(?<cur>[^\d]+?)\s*(?<pri>\d+)", realized_txt.Replace(",", ""), "cur", "pri");
                    if (realized_gp.Count != 2)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to extract Realized from element"));
                    else
                    {
                        realized = realized_gp["pri"];
                        if (currency == null) currency = CurrencyHelper.fix_currency_code(realized_gp["cur"].Trim());
                    }
                }

                string signed_txt = get_field(lot_el, "signed");

                lots_list.Add(new SeoulLot(
                    lot_url
                    , lot_num
                    , image
                    , get_field(lot_el, "artist")
                    , get_field(lot_el, "title")
                    , get_field(lot_el, "medium")
                    , get_field(lot_el, "size")
                    , get_field(lot_el, "created")
                    , get_field(lot_el, "edition")
                    , estimate
                    , realized
                    , currency
                    , get_field(lot_el, "exhibited")
                    , get_field(lot_el, "provenance")
                    , signed_txt != null && RegexHelper.IsMatch(signed_txt, @"\bsigned\b")
                    , Url
                    ));

                // A MaxLotsCount of 0 means no limit.
                if (MaxLotsCount != 0 && lots_list.Count >= MaxLotsCount)
                    break;
            }

            lots = lots_list;
            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Decoded, trimmed text of the row's span with that class; a missing or blank span gives
        /// null.
        /// </summary>
        private static string get_field(HtmlNode lot_el, string name)
        {
            HtmlNode el = lot_el.SelectSingleNode("./span[@class='" + name + "']");
            return el == null ? null : el.InnerText.HtmlDecode().TrimIfNotEmpty();
        }

        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        public bool HasLots { get { return Lots.Count() > 0; } }
        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && SeoulHelper.IsSeoulEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Seoul Event Crawling New Tool"; }
        }
    }
}
