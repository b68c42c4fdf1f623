/*
 * Reads one Forever lot page into the ILotDetails fields. InternalInit fetches the page and fills,
 * in turn, lot number, image, name, estimate, realized price and currency, and the labelled detail
 * lines. Each block sets a Warning and moves on when its element is missing; only a missing lot
 * number with no earlier value stops the parse with an Error. Where the page disagrees with a
 * value already set, such as one passed in by ForeverEvent, a Warning is set and the earlier value
 * is kept.
 */
using System;
using System.Linq;
using CalleNix.Interfaces;
using CalleNix.Helpers;
using HtmlAgilityPack;
using System.IO;
using System.Web;

namespace CalleNix.Sites.Forever
{
    public class ForeverLot : ParserBase, ILotDetails
    {
        /// <summary>
        /// Set only by the four-value constructor; it makes the lot-number check compare against
        /// the event value instead of overwriting it.
        /// </summary>
        private bool initialized_by_event = false;
        public ForeverLot() { }

        internal ForeverLot(Uri url) { URL = url; }
        internal ForeverLot(Uri url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            URL = url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;

            var response = URL.CreateRequest().GetHttpResponse();
            var raw_lot_page = response.Response;

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(raw_lot_page);

            {
                var lot_num_el = doc.DocumentNode.SelectSingleNode("//div[@class='title clearfix']/p/strong");
                if (lot_num_el == null)
                {
                    if (LotNum == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to retrieve LotNum."));
                        return;
                    }
                    else
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "LotNum is not extracted at Lot page (using Event value)."));
                }
                else
                {
                    var lot_num = lot_num_el.InnerText;
                    // A page value replaces LotNum unless the event set one and the two differ;
                    // then the event value stays.
                    if (initialized_by_event && LotNum != lot_num)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "LotNum does not equal to value extracted at Event."));
                    else
                        LotNum = lot_num;
                }
            }


            {
                var img_el = doc.DocumentNode.SelectSingleNode("//ul[@class='large-image']/li/a/img");

                if (img_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get img_el."));
                else
                {
                    Image = img_el.Attributes["src"].Value;

                    // Swaps one path segment of the image URL for the other given here; a src
                    // without the first segment is kept unchanged.
                    Image = Image.Replace("/lot_photo-321x240/", "/multimedia-image-448x264/");
                }
            }


            {
                var name_el = doc.DocumentNode.SelectSingleNode("//div[@class='sl-content']/h2");
                // The name pattern drops leading non-word characters, and since . stops at a line
                // break only the first line is kept, e.g. "** Landscape" gives "Landscape".
                if (name_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to retrieve name_el."));
                else
                    Name = RegexHelper.GetValue("[^\\w]*\\s*(?<name>.*)", name_el.InnerText.HtmlDecode(), "name");
            }

            {

                var prices_el = doc.DocumentNode.SelectSingleNode("//div[@class='sl-desc fl']");
                if (prices_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to retrieve prices_el."));
                else
                {
                    var estimate_col = prices_el.SelectSingleNode("./p[@class='heading' and text() = 'Estimate RMB']/following-sibling::p");
                    if (estimate_col != null)
                    {
                        // For example, "RMB 800,000 - RMB 1,200,000" gives currency "RMB ", from
                        // "800,000" and to "1,200,000", so Estimate becomes "800,000 - 1,200,000".
                        var groups = RegexHelper.GetGroupCollection("(?<currency>[^\\d]+)(?<from>[\\d,]+)\\s*\\-\\s*[^\\d]+(?<to>[\\d,]+)",
                                                                    estimate_col.InnerText.HtmlDecode(), new[] { "currency", "from", "to" });
                        if (groups.Count == 3)
                        {
                            Estimate = groups["from"] + " - " + groups["to"];
                            Currency = groups["currency"];
                        }
                        else
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to extract Estimate from ."));
                    }

                    // Estimate assigns Currency without a check, so the realized currency below is
                    // compared against the estimate currency when one was parsed, else against the
                    // event's value.
                    var realized_col = prices_el.SelectSingleNode("./p[@class='heading' and text() = 'Price Realized RMB']/following-sibling::p");
                    if (realized_col != null)
                    {
                        string realized = null, currency = null;

                        // Uses the same splitter as the event listing, so both realized values are
                        // split by one rule before they are compared below.
                        ForeverEvent.get_realize_and_curency(this, realized_col, ref realized, ref currency);

                        // When the realized text fails to parse, currency stays null, so an
                        // already set Currency is reported as a mismatch and kept.
                        if (Currency != null && Currency != currency)
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized Currency is not the same as Eealized."));
                        else
                            Currency = currency;

                        if (Realized != null && Realized != realized)
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized price is not the same as Event value."));
                        else
                            Realized = realized;
                    }
                }
            }
            
            HtmlNodeCollection other_details_col = null;
            {
                // Only the first li of the tabs list is read; each of its strong labels precedes
                // its value text.
                var other_details_col_el = doc.DocumentNode.SelectSingleNode("//ul[@class='tabs']/li");
                if (other_details_col_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to retrieve other_details_col."));
                else
                {
                    other_details_col = other_details_col_el.SelectNodes("./p/strong");
                    // SelectNodes gives null when nothing matches, which IsNullOrEmpty also
                    // covers.
                    if (other_details_col.IsNullOrEmpty())
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to retrieve other_details_col."));
                    else
                    {
                        foreach (var lot_detail_name_el in other_details_col)
                        {
                            // Colons are trimmed from both ends, e.g. "Artist Name:" becomes
                            // "Artist Name". A label with no text after it reads as empty.
                            var name_str = lot_detail_name_el.InnerText.Trim(':');
                            // The value is the first text node after the label, e.g.
                            // "<strong>Date:</strong> 1965" gives Created "1965".
                            var value_el = lot_detail_name_el.SelectSingleNode("./following-sibling::text()");
                            var value_str = value_el == null ? "" : value_el.InnerText.HtmlDecode().Trim();

                            switch (name_str)
                            {
                                case "Artist Name":
                                    Artist = new Artists(value_str);
                                    break;
                                case "Texture":
                                    Medium = value_str;
                                    break;
                                case "Dimensions":
                                    Measure = value_str;

                                    // The structured parse sets Dimension only when it fully
                                    // succeeds; otherwise Dimension stays as it was and, if null,
                                    // the DimensionsHelper default patterns parse Measure instead.
                                    extract_Structured_Dimensions();
                                    if (Dimension == null)
                                        Dimension = DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure);
                                    break;
                                case "Signature":
                                    // Signed becomes true whatever the value text says; without a
                                    // Signature label it stays null.
                                    Signed = true;
                                    break;
                                case "Date":
                                    Created = value_str;
                                    break;
                                case "Provenance":
                                    Provenance = value_str;
                                    break;
                                case "Exhibition":
                                    ExhibitionHistory = value_str;
                                    break;
                                // These labels are known but not stored, so they raise no Warning.
                                case "Description":
                                case "Seals":
                                case "Quantity":
                                case "Literature":
                                case "Versions":
                                case "Period":
                                    
                                    break;
                                default:
                                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized header: " + name_str));
                                    break;
                            }
                        }
                    }
                }
            }

            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Parses Measure into a Dimensions value of a unit plus H, W and D, and leaves Dimension
        /// untouched with a Warning when the pattern, unit, names or counts do not fit.
        /// </summary>
        private void extract_Structured_Dimensions()
        {
            // For example, "54.2×60.5 cm., high×wide" gives measure "54.2×60.5" (the space goes to
            // the middle group, which needs at least one character). It gives unit "cm", with the
            // "." before the comma taken by the next part, and dimension " high×wide".
            var groups = RegexHelper.GetGroupCollection("(?<measure>[\\d\\.\\s×]+)[\\d\\.\\-\\s×]+(?<unit>[^\\(]+)[^\\,]+,(?<dimension>[\\w\\s×]+)", Measure, new[] { "measure", "unit", "dimension" });
            // e.g. "horizontal scroll, ink and gouache on silk. 54.2×60.5 cm, 21 1/4×23 7/8 in."
            // e.g. "90×120 cm. 35 3/8×47 1/4 in."

            if (groups.Count == 3)
            {
                // Numbers and names pair up by position after trimming, e.g. "54.2","60.5" with
                // "high","wide" fill H and W.
                var measure_ar = groups["measure"].Split('×').Select(s => s.Trim()).ToArray();
                var dimension_ar = groups["dimension"].Split('×').Select(s => s.Trim()).ToArray();
                if (measure_ar.Length != dimension_ar.Length)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Structured Dimension: Expecting measur_ar.Length == dimension_ar.Length"));
                    return;
                }

                var dim = new Dimensions();

                // Only dots are trimmed, e.g. "in." becomes "in"; any other unit text stops the
                // parse with a Warning.
                var unit_str = groups["unit"].Trim('.');
                switch (unit_str)
                {
                    case "cm":
                        dim.Unit = Units.Cm;
                        break;
                    case "in":
                        dim.Unit = Units.Inch;
                        break;
                    default:
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Can't recognize Structured Dimension Unit: " + unit_str));
                        return;
                }

                for (Int32 i = 0; i < dimension_ar.Length; i++)
                {
                    var measure_num = DimensionsHelper.ToFloat(measure_ar[i]);
                    var dimension_txt = dimension_ar[i];
                    switch (dimension_txt)
                    {
                        case "high":
                            dim.H = measure_num;
                            break;
                        case "wide":
                            dim.W = measure_num;
                            break;
                        // Both long and diam fill D.
                        case "long":
                        case "diam":
                            dim.D = measure_num;
                            break;
                        default:
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpected Structured Dimension name: " + dimension_txt));
                            return;
                    }
                }

                Dimension = dim;
            }
            else
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to extract Structured Dimension from Measure."));
        
        }

        #region ILot

        public virtual string LotNum { get; set; }

        public virtual Uri URL { get; set; }

        #endregion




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

        /// <summary>
        /// Edition is always the empty string and Condition always null; neither is read from the
        /// page.
        /// </summary>
        public string Edition
        {
            get { return ""; }
        }

        public string Medium { get; private set; }

        public string Condition
        {
            get { return null; }
        }

        public string ExhibitionHistory { get; private set; }

        public bool? Signed { get; private set; }

        public Dimensions Dimension { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && ForeverHelper.IsForeverLotPage(crawlParam);
        }

        public override string ToolName
        {
            get{ return "Forever Single Lot Crawling Tool";}
        }
    }
}
