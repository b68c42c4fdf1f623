/*
 * Parses one lot's details into the ILotDetails properties, either by scraping the lot page's HTML
 * with XPath or, when the crawl URL carries the GraphQL flag, by posting a lot query and reading
 * the JSON answer. Both paths set URL first. Both stop with an Error status when the lot number is
 * missing, record Warnings for other missing parts, and pass the description to set_description to
 * derive Medium, Measure and Created. The constructors that take listing values let an event build
 * lot entries before any Init runs. Dimension is worked out from Measure each time it is read.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;

namespace CalleNix.Sites.Sothebys
{
    /// <summary>
    /// Details parser for one lot, read from the lot page or, with use_graphql=true in the URL,
    /// from the site's GraphQL endpoint. It also serves as the event's lot entry, where the
    /// number, price and currency come from the listing until the lot is initialised.
    /// </summary>
    public class SothebysLot : ParserBase, ILotDetails
    {
        /// <summary>
        /// Leaves every property null until InternalInit fills them in.
        /// </summary>
        public SothebysLot() { }

        internal SothebysLot(Uri url)
        {
            URL = url;
        }

        internal SothebysLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // A Details crawl reaches here through Init, so the URL flag is honoured here as well.
            if (SothebysHelper.is_url_use_graphql_param(crawlParam))
            {
                // The return right after this call means the HTML page below is never requested
                // for a GraphQL lot.
                InternalInit_use_graphql(crawlParam);
                return;
            }

            URL = crawlParam.Url;
            HtmlDocument doc = new HtmlDocument();
            // The page is fetched once and parsed into one document, and every XPath lookup below
            // queries that document.
            doc.LoadHtml(URL.CreateRequest().GetHttpResponse().Response);

            // The lot page:
            // <span class="lot-number">1</span> <div class="artist">Name (1900-1980)</div>
            // <h1 class="title">Title</h1> <img class="lot-image" src="/images/lot1.jpg">
            // <div class="estimate">USD 10,000 - 15,000</div> <div class="lot-sold">USD 12,500</div>
            // <div class="description">oil on canvas<br>50 x 60 cm<br>painted in 1950</div>
            // Only the lot number is required; lot-sold is there only for sold lots.
            HtmlNode lot_num_el = doc.DocumentNode.SelectSingleNode("//span[@class='lot-number']");
            // With no lot number the parse ends with an Error here, so none of the fields below
            // are read; only URL has been set.
            if (lot_num_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_num_el"));
                return;
            }
            LotNum = lot_num_el.InnerText.Trim();

            HtmlNode artist_el = doc.DocumentNode.SelectSingleNode("//div[@class='artist']");
            // The artist is optional: when it is absent, Artist is left null and no Warning is
            // recorded.
            Artist = artist_el == null ? null : new Artists(artist_el.InnerText.HtmlDecode().Trim2());

            HtmlNode name_el = doc.DocumentNode.SelectSingleNode("//h1[@class='title']");
            if (name_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get name_el"));
            else Name = name_el.InnerText.HtmlDecode().Trim2();

            HtmlNode image_el = doc.DocumentNode.SelectSingleNode("//img[@class='lot-image']");
            if (image_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get image_el"));
            else Image = new Uri(URL, image_el.Attributes["src"].Value.HtmlDecode()).ToString();

            // Both values stay null unless they are found, and both are still written to Realized
            // and Currency below. A lot page with neither an estimate nor a sold price therefore
            // ends with both null, even when the listing gave values to the constructor.
            string realized = null, currency = null;
            HtmlNode estimate_el = doc.DocumentNode.SelectSingleNode("//div[@class='estimate']");
            if (estimate_el != null)
            {
                // "USD 10,000 - 15,000" gives Estimate "10000-15000" and currency "USD".
                var gc = RegexHelper.GetGroupCollection(@"(?<cur>[^\d\s]+)\s*(?<from>[\d,]+)\s*-\s*(?<to>[\d,]+)",
                    estimate_el.InnerText.HtmlDecode(), "cur", "from", "to", null);
                // An empty result means the text did not match: Estimate stays unset, the currency
                // stays null, and only a Warning is recorded.
                if (gc.Count == 0)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to extract Estimate from element"));
                else
                {
                    Estimate = gc["from"].Replace(",", "") + "-" + gc["to"].Replace(",", "");
                    currency = CurrencyHelper.fix_currency_code(gc["cur"]);
                }
            }

            HtmlNode sold_el = doc.DocumentNode.SelectSingleNode("//div[@class='lot-sold']");
            if (sold_el != null)
            {
                string sold_currency;
                SothebysEvent.get_realized(sold_el.InnerText.HtmlDecode(), out realized, out sold_currency, this);
                // The sold price's currency takes precedence. When get_realized gives no currency,
                // the one from the estimate is kept; for example, an estimate of "USD 10,000 -
                // 15,000" with a sold text that has no code still gives USD.
                currency = sold_currency ?? currency;
            }
            Realized = realized;
            Currency = currency;

            HtmlNode description_el = doc.DocumentNode.SelectSingleNode("//div[@class='description']");
            // A missing description only raises a Warning, and Medium, Measure and Created then
            // stay null.
            if (description_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get description_el"));
            else set_description(description_el.InnerHtml);

            // Reached whenever the lot number was found, whatever Warnings were recorded above.
            SetStatus(ParseStatus.Success);
        }

        internal void InternalInit_use_graphql(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;

            // Answer: {"data":{"lot":{"lotNumber":"1","title":"Title","artist":"Name (1900-1980)",
            // "description":"oil on canvas<br>50 x 60 cm<br>painted in 1950","estimateLow":10000,
            // "estimateHigh":15000,"realized":12500,"currency":"USD","image":"https://.../lot1.jpg"}}}
            // realized is null for an unsold lot.
            JObject lot = SothebysEvent.post_graphql(URL, "query Lot($path: String!) { lot(path: $path) { lotNumber title artist description estimateLow estimateHigh realized currency image } }")
                .SelectToken("lot") as JObject;
            // A missing lot object or a null lotNumber ends the parse with an Error, as in the
            // HTML path. Casting a missing or JSON null token to string gives null rather than
            // throwing.
            if (lot == null || (string)lot["lotNumber"] == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot.lotNumber"));
                return;
            }
            LotNum = ((string)lot["lotNumber"]).Trim();
            Name = ((string)lot["title"]).TrimIfNotEmpty();
            string artist = ((string)lot["artist"]).TrimIfNotEmpty();
            Artist = artist == null ? null : new Artists(artist);
            Image = (string)lot["image"];

            // The numeric bounds are cast to strings, so estimateLow 10000 and estimateHigh 15000
            // give Estimate "10000-15000". If either bound is null, Estimate stays unset.
            string low = (string)lot["estimateLow"], high = (string)lot["estimateHigh"];
            if (low != null && high != null) Estimate = low + "-" + high;
            // The realized price is taken as given, so 12500 becomes "12500"; it stays null for an
            // unsold lot.
            Realized = (string)lot["realized"];
            Currency = (string)lot["currency"];
            // The currency goes through the same normalisation as in the HTML path, but only when
            // it is present.
            if (Currency != null) Currency = CurrencyHelper.fix_currency_code(Currency);

            // The description HTML goes through the same set_description as in the page path, so
            // Medium, Measure and Created come from the same rules.
            if ((string)lot["description"] != null) set_description((string)lot["description"]);

            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// The description is HTML with one item a line (br or block ends); Medium, Measure and
        /// Created are read from its lines.
        /// </summary>
        private void set_description(string description_html)
        {
            // Name must already be set, because Medium is read with it; both Init paths assign
            // Name before calling this. For example, "oil on canvas<br>50 x 60 cm<br>painted in
            // 1950" gives three lines: the medium, the size and the date text.
            Description = description_html.HtmlToText();
            string[] lines = Description.Split('\n').Select(l => l.Trim()).Where(l => l != "").ToArray();
            Medium = MediumHelper.get_medium_from_description(lines, true, Name).TrimIfNotEmpty();
            Measure = MediumHelper.get_measure_from_description(lines, true).TrimIfNotEmpty();
            // Created reads the cleaned lines joined again, so blank lines and edge spaces have
            // already been dropped.
            Created = CreatedHelper.get_Created_form_Description_string(lines.JoinArray("\n"), this);
        }

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public string Estimate { get; private set; }
        public string Description { get; private set; }
        public string FullDescription { get; private set; }
        public string Provenance { get; private set; }
        public Artists Artist { get; private set; }
        public string Name { get; private set; }
        public virtual string Currency { get; private set; }
        public string Measure { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }
        public string CatalogueNotes { get; private set; }
        public string Image { get; private set; }
        public Stream ImageStream { get; private set; }
        public string Created { get; private set; }
        public string Edition { get; private set; }
        public string Medium { get; private set; }
        public string Condition { get; private set; }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }

        public Dimensions Dimension
        {
            // Recomputed from Measure with the default patterns on every read; nothing is stored,
            // so it follows whichever Init path set Measure.
            get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); }
        }

        /// <summary>
        /// Only Details crawls are accepted. A URL with the GraphQL flag is accepted without the
        /// lot-page pattern check; any other URL must match that pattern.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            //http://www.sothebys.com/en/auctions/ecatalogue/2014/fine-elegant-wines-n09067/lot.2.html
            if (crawlParam.Type != CrawlType.Details)
                return false;

            if (SothebysHelper.is_url_use_graphql_param(crawlParam))
            {
                return true;
            }

            return SothebysHelper.IsSothebysLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Sothebys Single Lot Crawling Tool"; }
        }
    }
}
