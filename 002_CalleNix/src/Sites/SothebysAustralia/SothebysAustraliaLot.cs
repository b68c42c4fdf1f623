/*
 * Parses one Sothebys Australia lot page into detail fields: lot number, image, artist and title,
 * creation date, medium, signed flag, measure, estimate, price and currency, provenance and
 * exhibition history. Lots built by the event parser already carry number, price and currency; for
 * the Results crawl type they return Success without fetching, but for Details they fetch and
 * parse like any other lot. A missing lot number or info block is an error that stops parsing
 * without Success, while other missing parts only warn. Currency symbols go through get_currency,
 * and a sale price found later replaces an earlier one.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using HtmlAgilityPack;
using System.Web;

using CalleNix.Helpers;
using CalleNix.Events;
using CalleNix.Interfaces;
using Newtonsoft.Json;
using System.IO;


namespace CalleNix.Sites.SothebysAustralia
{
    public class SothebysAustraliaLot : ParserBase, ILotDetails
    {
        /// <summary>
        /// Raw HTML of the fetched lot page, kept after parsing.
        /// </summary>
        private string html;
        private bool initialized_by_event = false;

        public SothebysAustraliaLot() { }

        internal SothebysAustraliaLot(Uri url)
        {
            this.URL = url;
        }

        internal SothebysAustraliaLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;

            this.URL = lot_url;
            this.LotNum = lot_num;
            this.Realized = realized;
            // get_currency can record a warning on this lot while it is being constructed.
            this.Currency = get_currency(currency);
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // Only event-built lots in Results mode skip the fetch; every other case continues and
            // overwrites the fields.
            if (initialized_by_event)
            {
                if (crawlParam.Type == CrawlType.Results)
                {
                    SetStatus(ParseStatus.Success);
                    return;
                }
            }

            //==================================
            // General
            //==================================

            this.URL = crawlParam.Url;
            this.html = this.URL.CreateRequest().GetHttpResponse().Response;


            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            HtmlNode lot_num_el = doc.DocumentNode.SelectSingleNode(
                "//div[@class='listContent']/div[@class='lotHeader']/span[@class='lotNumber']");
            // Returning here sets no Success, and every later field stays unset.
            if (lot_num_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_num_el"));
                return;
            }
            else this.LotNum = lot_num_el.InnerText;

            HtmlNode image_a_el = doc.DocumentNode.SelectSingleNode("//div[@class='lotImageSet']//a");
            if (image_a_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get img_el"));
            else this.Image = this.URL.Scheme + "://" + this.URL.Host + image_a_el.Attributes["href"].Value;

            HtmlNode lot_info_div_el = doc.DocumentNode.SelectSingleNode("//div[@class='lotInfo']");
            // Artist, title and the remaining details depend on this block, so its absence stops
            // parsing.
            if (lot_info_div_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_info_el"));
                return;
            }

            // Searched across the whole document, not only inside the info block.
            HtmlNode artist_el = doc.DocumentNode.SelectSingleNode("//h1[@class='lotInfoTitle']");

            if (artist_el == null)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get artist_el"));
            else
            {
                // "John<br>  Smith" becomes "John Smith": breaks turn into spaces, then runs of
                // whitespace collapse to one.
                string replaced_artist = RegexHelper.Replace(@"<br>", artist_el.InnerHtml, " ");
                replaced_artist = RegexHelper.Replace(@"\s+", replaced_artist, " ");
                this.Artist = new CalleNix.Interfaces.Artists(replaced_artist);
            }

            // The em that follows the heading is taken as the title.
            HtmlNode name_el = artist_el == null ? null : artist_el.SelectSingleNode("./following-sibling::em");
            // With no em element after the heading, the heading text, if any, becomes the title
            // and Artist is cleared.
            if (name_el == null)
            {
                // Uses the heading's FullSourceName as the title before Artist is cleared.
                if (this.Artist != null) this.Name = this.Artist.FullSourceName;
                this.Artist = null;
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get Artist"));
            }
            else this.Name = name_el.InnerText;

            string source_name = Name;
            string created;
            // Name and Created change only when the helper reports that it found a date in the
            // title.
            if (ParserHelper.extract_Created_from_Field(ref source_name, out created))
            {
                Name = source_name;
                Created = created;
            }

            // The second paragraph after the h2 holds details separated by line breaks.
            HtmlNode other_details_el = lot_info_div_el.SelectSingleNode("./h2/following-sibling::p[2]");
            if (other_details_el == null)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get other_details_el"));
            else
            {
                string[] other_details_ar = get_other_details_ar(other_details_el);
                if (other_details_ar == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get other_details_ar"));
                else
                {
                    // Every line goes through all three tests independently, so when several lines
                    // qualify, the last one wins for Medium and for Measure; Signed is only ever
                    // set true and otherwise stays null.
                    for (int i = 0; i < other_details_ar.Length; i++)
                    {
                        string detail_line = other_details_ar[i];
                        if (MediumHelper.is_medium_line(detail_line, true, false, true)) this.Medium = detail_line;
                        if (RegexHelper.IsMatch(detail_line, @"\bsigned\b")) this.Signed = true;
                        if (MediumHelper.is_measure_line(detail_line, true)) this.Measure = detail_line;
                    }
                }
            }

            //==================================
            // Estimate/PRice (from right side)
            //==================================
            HtmlNode estimate_or_price_el = doc.DocumentNode.SelectSingleNode("//p[@class='itemInfo']/strong[contains(text(), 'Estimate')]/..");
            // "Estimate † $20,000 - $30,000" loses its commas, then gives Estimate "20000-30000"
            // and currency "$", which get_currency maps to "AUD".
            if ((estimate_or_price_el != null))
            {
                NameValueCollection estimate_gp = RegexHelper.GetGroupCollection(
                        @"Estimate\s+†?\s*(?<cur>[^\d]+)\s*(?<from_pri>\d+)\s*\-\s*([^\d]*)\s*(?<to_pri>\d+)",
                        Extentions.HtmlDecode(estimate_or_price_el.InnerText).Replace(",", ""),
                        new string[] { "cur", "from_pri", "to_pri" });
                if (estimate_gp.Count != (3))
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to extract Estimate from element"));
                else
                {
                    this.Estimate = estimate_gp["from_pri"] + "-" + estimate_gp["to_pri"];
                    this.Currency = get_currency( estimate_gp["cur"]);
                }
            }
            else
            {
                // Fallback block, which may hold either an estimate range or a single price.
                estimate_or_price_el = lot_info_div_el.SelectSingleNode("./div[@class='price']/strong[1]");
                if ((estimate_or_price_el != null))
                {
                    NameValueCollection estimate_gp = RegexHelper.GetGroupCollection(
                            @"(?<cur>[^\d]+)\s*(?<from_pri>\d+)\s*\-\s*([^\d]*)\s*(?<to_pri>\d+)",
                            Extentions.HtmlDecode(estimate_or_price_el.InnerText).Replace(",", ""),
                            new string[] { "cur", "from_pri", "to_pri" });
                    if (estimate_gp.Count == (3))
                    {
                        this.Estimate = estimate_gp["from_pri"] + "-" + estimate_gp["to_pri"];
                        this.Currency = get_currency(estimate_gp["cur"]);
                    }
                    else
                    {
                        // A single amount such as "$15,000" is stored as Realized "15000", not as
                        // an estimate.
                        NameValueCollection price_gp = RegexHelper.GetGroupCollection(
                                @"(?<cur>[^\d]+)\s*(?<pri>\d+)",
                                Extentions.HtmlDecode(estimate_or_price_el.InnerText).Replace(",", ""),
                                new string[] { "cur", "pri" });
                        if (price_gp.Count == (2))
                        {
                            this.Realized = price_gp["pri"];
                            this.Currency = get_currency(price_gp["cur"]);
                        }
                        else
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to extract Price"));
                    }
                }
            }

            //==================================
            // Price / Realized (from right side)
            //==================================

            HtmlNodeCollection sold_for_lot_info_el_col = lot_info_div_el.SelectNodes(".//span[@class='lotInfoSalePrice']");
            if (sold_for_lot_info_el_col != null)
            {
                // When several sale price spans exist, only the last one is read.
                HtmlNode sold_for_lot_info_el = sold_for_lot_info_el_col[sold_for_lot_info_el_col.Count - 1];

                string raw_realized_sol = Extentions.HtmlDecode(sold_for_lot_info_el.InnerText).Replace(",", "");
                // "Lot Sold † $45,000" becomes "Lot Sold † $45000"; the optional prefix takes "Lot
                // Sold †", leaving currency "$" and price "45000".
                NameValueCollection realized_vars_sol = RegexHelper.GetGroupCollection(@"(Lot Sold(\s*†?)?)?\s*(?<cur>[^\d]+)\s*(?<pri>\d+)",
                    raw_realized_sol,
                    new string[] { "cur", "pri" });
                if (realized_vars_sol.Count != (2))
                {
                    // Text starting "Lot Sold SOLD (Hammer Price)" has no amount, and no warning
                    // is recorded for it.
                    if (!raw_realized_sol.StartsWith("Lot Sold SOLD (Hammer Price)"))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to extract Realized from element"));
                    }
                }
                else
                {
                    string raw_realized = realized_vars_sol["pri"];

                    // A price taken from the fallback block is replaced here; a different value
                    // adds a warning, but the sale span still wins.
                    if (Realized != null && Realized != raw_realized)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized already extracted and does not match."));
                    Realized = raw_realized;
                    Currency = get_currency(realized_vars_sol["cur"]);
                }
            }

            //----------------------------------------------------

            HtmlNode provenance_h3_el = lot_info_div_el.SelectSingleNode(".//h3[text() = 'Provenance']");

            // The text of the first paragraph after the heading becomes the provenance.
            if (provenance_h3_el != null)
                this.Provenance = Extentions.HtmlDecode(provenance_h3_el.SelectSingleNode("./following-sibling::p[1]").InnerText);

            HtmlNode exhibited_h3_el = lot_info_div_el.SelectSingleNode(
                ".//h3[text() = 'Exhibited']");

            if (exhibited_h3_el != null)
                this.ExhibitionHistory = Extentions.HtmlDecode(exhibited_h3_el.SelectSingleNode("./following-sibling::p[1]").InnerText);

            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Splits on the literal "&lt;br&gt;" and trims each piece; empty entries are removed
        /// before trimming, so whitespace-only pieces survive as empty strings.
        /// </summary>
        private static string[] get_other_details_ar(HtmlNode other_details_el)
        {
            string[] separator = new string[] { "<br>" };

            return other_details_el.InnerHtml.Split(separator, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()).ToArray();
        }

        /// <summary>
        /// There are currency symbols. So need to set To International Currency Code
        /// </summary>
        /// <param name="currency"></param>
        /// <returns></returns>
        private string get_currency(string currency)
        {
            // Empty input gives null. Any value ending in "$", such as " $" or "A $", becomes
            // "AUD". Anything else, for example "EUR", adds a warning and is returned unchanged.
            if (string.IsNullOrEmpty(currency)) return null;
            if (currency.EndsWith("$")) return "AUD";
            if (!string.IsNullOrEmpty(currency)) SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpected currency."));
            return currency;
        }

        public virtual string LotNum
        {
            get;
            private set;
        }

        public virtual Uri URL
        {
            get;
            private set;
        }

        public string Estimate
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public string FullDescription
        {
            get;
            private set;
        }

        public string Provenance
        {
            get;
            private set;
        }

        public Artists Artist
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public virtual string Currency
        {
            get;
            private set;
        }

        public string Measure
        {
            get;
            private set;
        }

        public virtual string Realized
        {
            get;
            private set;
        }

        public virtual bool IsWithdrawn
        {
            get;
            private set;
        }

        public string CatalogueNotes
        {
            get;
            private set;
        }

        public string Image
        {
            get;
            private set;
        }

        public Stream ImageStream
        {
            get;
            private set;
        }

        public string Created
        {
            get;
            private set;
        }

        /// <summary>
        /// This parser never reads an edition; the value is always the empty string.
        /// </summary>
        public string Edition
        {
            get { return ""; }
        }

        public string Medium
        {
            get;
            private set;
        }

        /// <summary>
        /// Always null; condition is not read from the page.
        /// </summary>
        public string Condition
        {
            get { return null; }
        }

        public string ExhibitionHistory
        {
            get;
            private set;
        }

        public bool? Signed
        {
            get;
            private set;
        }

        /// <summary>
        /// Recomputed from Measure on every read.
        /// </summary>
        public Dimensions Dimension
        {
            get
            {
                return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, this.Measure);
            }
        }

        /// <summary>
        /// Lot pages are taken only for the Details crawl type; Results crawls go to
        /// SothebysAustraliaResultsLot.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Details) && SothebysAustraliaHelper.IsSothebysAustraliaLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "SothebysAustralia Single Lot Crawling Tool"; }
        }
    }
}
