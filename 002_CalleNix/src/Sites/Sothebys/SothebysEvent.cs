using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace CalleNix.Sites.Sothebys
{
    /// <summary>
    /// Details-mode event parser. It reads the lot list either from the event page or, with
    /// use_graphql=true in the URL, from the site's GraphQL endpoint, and builds one SothebysLot per
    /// lot with the URL, number, realized price and currency found there.
    /// </summary>
    public class SothebysEvent : ParserBase, IEvent
    {
        private Uri url;
        private List<SothebysLot> lots = new List<SothebysLot>();

        internal SothebysEvent() { }

        public Uri Url
        {
            get { return url; }
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // A Details crawl reaches here through Init, so the URL flag is honoured here as well.
            if (SothebysHelper.is_url_use_graphql_param(crawlParam))
            {
                InternalInit_use_graphql(crawlParam);
                return;
            }

            url = crawlParam.Url;
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(url.CreateRequest().GetHttpResponse().Response);

            // Each lot of the event page:
            // <div class="lot"><a class="lot-link" href="/en/auctions/ecatalogue/2019/sale/lot.1.html">
            // <span class="lot-number">1</span><span class="lot-sold">USD 12,500</span></div>
            // The lot-sold span is there only for sold lots.
            HtmlNodeCollection lots_el_col = doc.DocumentNode.SelectNodes("//div[@class='lot']");
            if (lots_el_col.IsNullOrEmpty())
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lots_el_col"));
                return;
            }

            foreach (HtmlNode lot_el in lots_el_col)
            {
                HtmlNode link_el = lot_el.SelectSingleNode(".//a[@class='lot-link']");
                if (link_el == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get lot_link_el. Ignoring Lot."));
                    continue;
                }
                HtmlNode lot_num_el = lot_el.SelectSingleNode(".//span[@class='lot-number']");
                HtmlNode sold_el = lot_el.SelectSingleNode(".//span[@class='lot-sold']");

                string realized = null, currency = null;
                if (sold_el != null)
                    get_realized(sold_el.InnerText.HtmlDecode(), out realized, out currency, this);

                lots.Add(new SothebysLot(new Uri(url, link_el.Attributes["href"].Value.HtmlDecode()),
                    lot_num_el == null ? null : lot_num_el.InnerText.Trim(), realized, currency));
                // A MaxLotsCount of 0 means no limit.
                if (MaxLotsCount != 0 && lots.Count >= MaxLotsCount)
                    break;
            }

            SetStatus(ParseStatus.Success);
        }

        internal void InternalInit_use_graphql(SiteCrawlParams crawlParam)
        {
            url = crawlParam.Url;

            // Answer: {"data":{"auction":{"lots":[{"url":"/en/auctions/ecatalogue/2019/sale/lot.1.html",
            // "lotNumber":"1","realized":12500,"currency":"USD"}, ...]}}}; realized is null for
            // unsold lots, and url may be absolute or relative to the event URL. The lot URLs keep
            // the use_graphql=true flag, so their results lots read through GraphQL too.
            JArray lots_ar = post_graphql(url, "query Auction($path: String!) { auction(path: $path) { lots { url lotNumber realized currency } } }")
                .SelectToken("auction.lots") as JArray;
            if (lots_ar == null || lots_ar.Count == 0)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get auction.lots"));
                return;
            }

            foreach (JToken json_lot in lots_ar)
            {
                string currency = (string)json_lot["currency"];
                lots.Add(new SothebysLot(new Uri(url, (string)json_lot["url"] + "?use_graphql=true"), (string)json_lot["lotNumber"],
                    (string)json_lot["realized"], currency == null ? null : CurrencyHelper.fix_currency_code(currency)));
                if (MaxLotsCount != 0 && lots.Count >= MaxLotsCount)
                    break;
            }

            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// POSTs {"query":query,"variables":{"path":page path}} as JSON to /graphql on the page's
        /// host and returns the answer's "data" object, or an empty one when it has none. Shared
        /// with SothebysLot.
        /// </summary>
        internal static JToken post_graphql(Uri page_url, string query)
        {
            Uri graphql_url = new Uri(page_url.Scheme + "://" + page_url.Host + "/graphql");
            string post_data = JsonConvert.SerializeObject(new { query = query, variables = new { path = page_url.AbsolutePath } });
            JToken answer = JsonConvert.DeserializeObject<JToken>(HTTPHelper.get_json_with_post_data(graphql_url, null, post_data));
            return answer["data"] ?? new JObject();
        }

        /// <summary>
        /// "USD 12,500" gives realized "12500" and currency "USD"; "US$" is mapped to "USD".
        /// Without a match both stay null and a warning goes to pb. Shared with SothebysLot.
        /// </summary>
        internal static void get_realized(string text, out string realized, out string currency, ParserBase pb)
        {
            realized = currency = null;
            NameValueCollection gc = RegexHelper.GetGroupCollection(ParserHelper.realized_re, text.Trim(), "currency", "price", null);
            if (gc.Count == 0)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized exist but not extracted"));
                return;
            }
            realized = gc["price"].Replace(",", "");
            currency = CurrencyHelper.fix_currency_code(gc["currency"].Trim());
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

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            //http://www.sothebys.com/en/auctions/2014/impressionist-modern-art-day-sale-n09105.html
            if (crawlParam.Type != CrawlType.Details)
                return false;

            // A use_graphql=true flag accepts the URL whatever its host or path, save a lot page,
            // which the lot parser listed after this one takes.
            if (SothebysHelper.is_url_use_graphql_param(crawlParam))
            {
                return !SothebysHelper.IsSothebysLotPage(crawlParam);
            }

            return SothebysHelper.IsSothebysEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Sothebys Event Crawling New Tool"; }
        }
    }
}
