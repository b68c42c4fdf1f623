/*
 * Parses a single lot page into its details: image, lot number, title, artist with life dates,
 * medium, size, estimate, sold price, signature, creation year, edition, catalogue text and
 * provenance. InternalInit fetches the page once and reads each field from the div whose class
 * names it, recording a warning or error through SetStatus for each field it cannot find or
 * understand. It also counts the fields it handled and compares that with the field divs beside
 * the lot number, so an unhandled field on the page is reported. The internal constructors let
 * other parsers create it with values already known.
 */
#region

using System;
using System.Linq;
using System.Text.RegularExpressions;

using HtmlAgilityPack;

using CalleNix.Helpers;
using CalleNix.Interfaces;

#endregion

namespace CalleNix.Sites.DeutscherAndHackett {
    public class DeutscherAndHackettLot : ParserBase, ILotDetails {
        /// <summary>
        /// Raw HTML of the page read by the last InternalInit.
        /// </summary>
        string html;

        #region Constructor

        public DeutscherAndHackettLot() {
        }

        /// <summary>
        /// Used by DeutscherAndHackettResultsLot before it calls InternalInit, which then replaces
        /// URL and LotNum from the page.
        /// </summary>
        internal DeutscherAndHackettLot(Uri url, string lot_num) {
            URL = url;
            LotNum = lot_num;
        }


        /// <summary>
        /// Used by the event parser to build a lot from its summary without fetching the lot page,
        /// so every other detail stays null.
        /// </summary>
        internal DeutscherAndHackettLot(Uri url, string lot_num, string realized, string currency) {
            URL = url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        #endregion

        internal override void InternalInit(SiteCrawlParams crawlParam) {

            URL = crawlParam.Url;

            html = Extentions.GetHttpResponse(Extentions.CreateRequest(URL)).Response;

            var document = new HtmlDocument();
            document.LoadHtml(html);

            // The first img inside any field-content div is the lot image; its src is stored as
            // written.
            var img_el = document.DocumentNode.SelectSingleNode("//div[contains(@class, 'field-content')]//img");

            if (img_el == null)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get img_el"));
            else
                Image = img_el.Attributes["src"].Value;

            // titles is the container around the lot number and is used at the end to count the
            // field divs; expected_count tallies each field handled here so the two can be
            // compared.
            HtmlNode titles;
            int expected_count = 0;
            {
                var lot_num_el = document.DocumentNode.SelectSingleNode("//div[contains(@class, 'field-name-field-lot-number')]");

                // The lot number is the only required field: without it nothing else is parsed and
                // Success is not recorded.
                if (lot_num_el == null) {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_num_el"));
                    return;
                }

                LotNum = lot_num_el.InnerText.Trim();

                titles = lot_num_el.ParentNode;
                expected_count++;
            }

            {
                var lot_name_el = document.DocumentNode.SelectSingleNode("//div[contains(@class, 'field-lot-title')]");

                if (lot_name_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_name_el"));
                else {
                    expected_count++;
                    Name = lot_name_el.InnerText.Trim();

                    // Catalog Title may have Created 
                    var name = Name;
                    string created;
                    // extract_Created_from_Field may take a creation date out of the title through
                    // ref; Name and Created change only when it reports a match.
                    if (ParserHelper.extract_Created_from_Field(ref name, out created))
                    {
                        Name = name;

                        Created = created;
                    }
                }
            }

            {
                var artist_el = document.DocumentNode.SelectSingleNode("//div[contains(@class, 'field-name-field-lot-artist')]");

                if (artist_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_artist_el"));
                else {
                    expected_count++;
                    var lotLifeDetailHolder = "";
                    var lot_life_details_el = document.DocumentNode.SelectSingleNode("//div[contains(@class, 'field-name-field-lot-life-details')]");

                    if (lot_life_details_el != null)
                    {
                        // Life details count as their own field but are joined to the artist text
                        // after a single space, and the combined string is handed to Artists.
                        expected_count++;

                        lotLifeDetailHolder = " " + lot_life_details_el.InnerText.Trim();
                    }

                    Artist = new Artists(artist_el.InnerText.Trim() + lotLifeDetailHolder);
                }
            }

            {
                var medium_el = document.DocumentNode.SelectSingleNode("//div[contains(@class, 'field-name-field-lot-medium')]");

                if (medium_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_medium_el"));
                else {
                    Medium = medium_el.InnerText.Trim();
                    expected_count++;

                    // Unrecognized medium text is still kept; only a warning is added. The size
                    // check below works the same way.
                    if (!MediumHelper.is_medium_line(Medium, true, false, true))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Medium is Not Recognized."));
                    }
                }
            }

            {
                var size_el = document.DocumentNode.SelectSingleNode("//div[contains(@class, 'field-name-field-lot-size')]");

                if (size_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get Size Element."));
                else
                {
                    Measure = size_el.InnerText.Trim();
                    expected_count++;

                    if (!MediumHelper.is_measure_line(Measure, true))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Measure is Not Recognized."));
                    }

                }
            }

            {
                var estimate_el = document.DocumentNode.SelectSingleNode("//div[contains(@class, 'field-name-field-lot-estimate')]");

                if (estimate_el != null)
                {
                    expected_count++;

                    // Example: 'Estimate: $10,000 – 15,000 (note)' gives cur '$' and est '10,000 –
                    // 15,000', whose en dash is then replaced to give '10,000 - 15,000'. At least
                    // one whitespace must follow the colon, and text from an opening parenthesis
                    // on is dropped.
                    var match = Regex.Match(Extentions.HtmlDecode(estimate_el.InnerText), @"Estimate:\s+(?<cur>[^\d]+)(?<est>[^(]*)", RegexOptions.Multiline);

                    if (match.Success)
                    {
                        Currency = match.Groups["cur"].Value.Trim();
                        Estimate = match.Groups["est"].Value.Trim().Replace("–", "-");
                    }
                    else
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to parse estimate"));
                    }
                }
            }

            {
                // Runs after the estimate, so when both are present Currency ends up as the sold
                // price's currency.
                var price_sold_el = document.DocumentNode.SelectSingleNode("//div[contains(@class, 'field-price-sold')]");

                if (price_sold_el != null)
                {
                    expected_count++;

                    // Matches only when whitespace directly follows 'Sold for', in any case; sold
                    // takes everything up to an opening parenthesis.
                    var match = Regex.Match(Extentions.HtmlDecode(price_sold_el.InnerText), @"Sold for\s+(?<cur>[^\d]+)(?<sold>[^(]*)", RegexOptions.Multiline | RegexOptions.IgnoreCase);

                    if (match.Success)
                    {
                        Currency = match.Groups["cur"].Value.Trim();
                        Realized = match.Groups["sold"].Value.Trim();
                    }
                    else
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to parse estimate"));
                    }
                }
            }

            {
                var signed_contents_el = document.DocumentNode.SelectSingleNode("//div[starts-with(@class, 'field field-name-field-lot-signed')]");

                if (signed_contents_el != null) {
                    expected_count++;

                    var signed = signed_contents_el.InnerText.Trim();

                    // is_signed records whether anything in this text was understood (signature
                    // words, a year or an edition) and only decides the final warning; Signed is
                    // set only by the signature words and otherwise stays null.
                    var is_signed = false;

                    if (Regex.IsMatch(signed, @"signed|inscribed", RegexOptions.IgnoreCase))
                    {
                        Signed = true;
                        is_signed = true;
                    }

                    string created;
                    if (ParserHelper.extract_Created_from_Field(ref signed, out created))
                    {

                        // The year from the signature text goes through fix_Year with the artist's
                        // source name, or null when no artist was parsed.
                        created = CreatedHelper.fix_Year(created, Artist == null ? null : Artist.FullSourceName);

                        // A year already taken from the title wins; a differing year here only
                        // warns.
                        if (Created != null && Created != created)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Created from Title is different than Signed."));
                        }
                        else
                        {
                            Created = created;
                        }
                        is_signed = true;
                    }

                    // Set from the signature text here, and replaced by the dedicated edition
                    // field below when that exists.
                    Edition = get_Edition(signed);

                    if (Edition != null)
                    {
                        is_signed = true;
                    }
                    else if (Regex.IsMatch(signed, "edition", RegexOptions.IgnoreCase))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Edition might not be recognized."));
                    }

                    // The warning is skipped when initialled or dated appears as a whole word
                    // followed by a non-word character, e.g. 'initialled lower right'.
                    if (!is_signed && !(Regex.IsMatch(signed, @"(^|\W)(initialled|dated)\W", RegexOptions.IgnoreCase)))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Signed or Edition might not be recognized."));                        
                    }
                }
            }

            {
                var edition_contents_el = document.DocumentNode.SelectSingleNode("//div[starts-with(@class, 'field field-name-field-lot-edition')]");

                if (edition_contents_el != null)
                {
                    expected_count++;

                    // Overrides any edition found in the signature text.
                    Edition = get_Edition(Extentions.HtmlDecode(edition_contents_el.InnerText));

                    if (Edition == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Edition Not Recognized."));
                    }
                }
            }


            // Links divs directly under titles are not parsed but are added to the expected total
            // so they are not reported as unprocessed.
            var links_contents_collection = titles.SelectNodes("./div[starts-with(@class, 'links')]");
            if (links_contents_collection != null)
            {
                expected_count += links_contents_collection.Count;
            }

            // Example: lot number, title, artist, medium and size found give 5, plus one links div
            // gives 6; if titles has seven matching direct children, the error below is raised.
            // Fields were looked up across the whole page, while this count covers only direct
            // children of titles.
            var parsed_count = titles.SelectNodes("./div[starts-with(@class, 'field field-name-field-') or contains(@class, 'field-price-sold') or starts-with(@class, 'links') or starts-with(@class, 'field field-lot-title')]").Count;

            if (expected_count != parsed_count)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Some Fields might not be processed."));
            }

            // The class must start with 'details ' including the trailing space.
            var detail_contents_collection = document.DocumentNode.SelectNodes("//div[starts-with(@class, 'details ')]");

            if (detail_contents_collection != null)
            {
                foreach (var detail_contents_el in detail_contents_collection)
                {
                    var header_el = detail_contents_el.SelectSingleNode(".//div[@class='field-label']");

                    if (header_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Details Element is not be parsed."));
                        continue;
                    }

                    // The content is the element directly holding the first paragraph, so all
                    // paragraphs under that element are read together.
                    var contents_el = detail_contents_el.SelectSingleNode(".//p/..");

                    if (contents_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Details Content Element is not found."));
                        continue;
                    }

                    var detail = Extentions.HtmlDecode(contents_el.InnerText).Trim();
                    // Headers are compared exactly and case-sensitively; a repeated header
                    // overwrites the earlier value.
                    switch (header_el.InnerText.Trim())
                    {
                        case "Catalogue text":
                            CatalogueNotes = detail;
                            break;
                        case "Provenance":
                            Provenance = detail;
                            break;
                        default:
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Details Header is not recognized."));
                            break;
                    }
                }
            }

            // Reached whenever the lot number was found, even if other fields logged errors above.
            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Returns the digits, slashes and whitespace after 'edition:' or 'edition of', untrimmed:
        /// 'Edition of 25' gives '25', 'edition: 3/25 copies' gives '3/25 '; null when neither form
        /// appears.
        /// </summary>
        static string get_Edition(string txt)
        {
            var match = Regex.Match(txt, "edition(:|\\s+of)\\s*(?<ed>[\\s\\d/]+)", RegexOptions.IgnoreCase);

            if (match.Success)
            {
                return match.Groups["ed"].Value;
            }

            return null;
        }

        #region ILot Members

        public virtual string LotNum {
            get; private set;
        }

        public virtual Uri URL {
            get; private set;
        }

        #endregion

        #region ILotDetails Members

        public string Estimate {
            get; private set;
        }

        public string Description {
            get; private set;
        }

        public string FullDescription {
            get; private set;
        }

        public string Provenance {
            get; private set;
        }

        public Artists Artist {
            get; private set;
        }

        public string Name {
            get; private set;
        }

        public virtual string Currency {
            get; private set;
        }

        public string Measure {
            get; private set;
        }

        public virtual string Realized {
            get; private set;
        }

        public virtual bool IsWithdrawn {
            get; private set;
        }

        public string CatalogueNotes {
            get; private set;
        }

        public string Image {
            get; private set;
        }

        public System.IO.Stream ImageStream {
            get; private set;
        }

        public string Created {
            get; private set;
        }

        public string Edition {
            get; private set;
        }

        public string Medium {
            get; private set;
        }

        /// <summary>
        /// Always null; no condition is read from the page.
        /// </summary>
        public string Condition {
            get { return null; }
        }

        public string ExhibitionHistory {
            get; private set;
        }

        public bool? Signed {
            get; private set;
        }

        /// <summary>
        /// Recomputed on every read from the current Measure text with DimensionsHelper's default
        /// patterns.
        /// </summary>
        public Dimensions Dimension {
            get {
                return CalleNix.Helpers.DimensionsHelper.get_Dimensions(this, CalleNix.Helpers.DimensionsHelper.default_regexs, Measure);
            }
        }

        #endregion

        #region ICrawler Members

        /// <summary>
        /// Claims Details crawls of lot pages; DeutscherAndHackettResultsLot claims the same pages
        /// for Results crawls.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam) {
            return crawlParam.Type == CrawlType.Details && DeutscherAndHackettHelper.IsDeutscherAndHackettLotPage(crawlParam);
        }

        #endregion

        public override string ToolName {
            get { return "DeutscherAndHackett Single Lot Crawling Tool"; }
        }


    }
}
