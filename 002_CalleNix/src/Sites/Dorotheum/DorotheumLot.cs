/*
 * Parses one catalogue lot page into the ILotDetails fields. InternalInit fetches the page and
 * checks the lot number, then finds an image, following a full-size link to a second page when one
 * exists. It reads the artist, realized price and estimate, then walks the description paragraph
 * line by line through handle_description_line to fill name, date, medium, measure, condition and
 * edition. An appendix span is split into paragraphs whose headers send text to provenance,
 * exhibition history or catalogue notes. State set by earlier lines, such as Name or Measure,
 * decides how later lines are classified.
 */
using System;
using System.Linq;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Xml.XPath;
using System.Xml.Schema;

using CalleNix.Interfaces;
using CalleNix.Helpers;


namespace CalleNix.Sites.Dorotheum
{
    public class DorotheumLot : ParserBase, ILotDetails
    {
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
            get
            {
                if (Measure == null)
                    return null;
                // Null without a measure; otherwise ", " becomes "." before parsing, so "50, 5 x
                // 60 cm" is read as "50.5 x 60 cm".
                return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure.Replace(", ", "."));
            }
        }

        /// <summary>
        /// Set only by the value constructor; InternalInit then compares the page's lot number with
        /// the one given.
        /// </summary>
        private bool initialized_by_event = false;

        public DorotheumLot()
        {
        }

        /// <summary>
        /// For lots whose number and prices came from an event page; InternalInit still fetches the
        /// page, always replaces LotNum and replaces the prices when they parse.
        /// </summary>
        internal DorotheumLot(string lot_url, string lot_num, string realized, string currency)
        {
            this.initialized_by_event = true;
            this.URL = new Uri(lot_url);
            this.LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.URL = crawlParam.Url;

            // The page is fetched on every call, including for lots built with event values.
            string html = URL.CreateRequest().GetHttpResponse().Response;

            var docLot = new HtmlDocument();
            docLot.LoadHtml(html);

            // An XPath union accepts either heading layout; the first matching node in document
            // order is used.
            string heading_h2 = docLot.DocumentNode.SelectSingleNode("//div[contains(@class, 'headline h2')] | //h2[@class='title']").InnerText.HtmlDecode();
            // "Lot No. 123" gives "123", case ignored, up to the next whitespace; without a match
            // the parse stops with an error and no success status.
            var lot_num_match = Regex.Match(heading_h2, @"Lot No\.\s+(?<lot_num>[^\s]+)", RegexOptions.IgnoreCase);
            if (!lot_num_match.Success)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Lot No Not Found. Aborting."));
                return;
            }
            string lot_num = lot_num_match.Groups["lot_num"].Value;
            // A different number only adds a warning; the page's value is kept.
            if (initialized_by_event && LotNum != lot_num)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot Number is not the same as found in the Event page. Ignoring."));
            }
            LotNum = lot_num;
            var image_status = false;
            var img_el = docLot.DocumentNode.SelectSingleNode("//div[@id='lotDetailMainImage']/img");
            var a_img_el = docLot.DocumentNode.SelectSingleNode("//a[text()='fullsize picture']");
            // Without a "fullsize picture" link, the inline image, if any, is used. Its src is
            // treated as host-relative and prefixed with this page's scheme and host.
            if (a_img_el == null)
            {
                Uri img_url;
                if (img_el != null && Uri.TryCreate(URL.Scheme + "://" + URL.Host + img_el.Attributes["src"].Value, UriKind.Absolute, out img_url))
                {
                    Image = img_url.ToString();
                    image_status = true;
                }
            }
            else if (a_img_el.Attributes["href"] != null)
            {
                // With a full-size link, its host-relative href is fetched as a second page and
                // the hires anchor's href becomes Image; on this path the inline image is never
                // used.
                Uri hq_el_url;
                if (Uri.TryCreate(URL.Scheme + "://" + URL.Host + a_img_el.Attributes["href"].Value, UriKind.Absolute, out hq_el_url))
                {
                    var html_hq = hq_el_url.CreateRequest().GetHttpResponse().Response;
                    var doc_hq = new HtmlDocument();
                    doc_hq.LoadHtml(html_hq);
                    var img_hq_el = doc_hq.DocumentNode.SelectSingleNode("//div[@class='hires']/a");
                    if (img_hq_el != null && img_hq_el.Attributes["href"] != null)
                    {
                        Image = URL.Scheme + "://" + URL.Host + img_hq_el.Attributes["href"].Value;
                        image_status = true;
                    }
                }
            }
            // Any path that sets no Image adds a warning, and parsing continues.
            if (!image_status)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to Get Image."));
            }

            //Artist
            Artist = new Artists(docLot.DocumentNode.SelectSingleNode("//div[@class='headline h1 titleDisplay1'] | //h1[@class='titleDisplay1']").InnerText);

            //Realized
            string realized_label = "realized price";
            // Each price is found through a price-label div containing the label text and its
            // following price div, with whitespace collapsed; null means no such label.
            string realized_price_txt = get_price_txt(docLot.DocumentNode, realized_label);
            string currency = null, realized_str = null;
            // currency and realized_str are shared by all three lookups, so a parsed estimate's
            // currency replaces the realized price's currency.
            if (extract_amout_and_currency(realized_price_txt, ref currency, ref realized_str))
            {
                Currency = currency;
                Realized = realized_str;
            }

            //Estimation
            string estimation_price_txt = get_price_txt(docLot.DocumentNode, "estimate");
            // Estimate keeps the range as the page gives it, with ' to ' turned into '-' by the
            // extractor.
            if (extract_amout_and_currency(estimation_price_txt, ref currency, ref realized_str))
            {
                Currency = currency;
                Estimate = realized_str;
            }
            else
            {
                // With no estimate, an opening price is used with a trailing '-' for an open
                // range, so "EUR 500" gives Estimate "500-".
                string open_price_txt = get_price_txt(docLot.DocumentNode, "opening price");
                if (extract_amout_and_currency(open_price_txt, ref currency, ref realized_str))
                {
                    Currency = currency;
                    Estimate = realized_str + "-";
                }
            }

            //Description Lines
            var doc = new HtmlDocument();
            // The description is the first p after the images div. Its parent's inner HTML is
            // reparsed with "</p>" appended, and the same XPath is read from that copy.
            string description_xpath = "//div[contains(@class, 'detail-images')]/following-sibling::p";
            string normalized_html = docLot.DocumentNode.SelectSingleNode(description_xpath).ParentNode.InnerHtml;
            doc.LoadHtml(normalized_html + "</p>");
            string html_content = doc.DocumentNode.SelectSingleNode(description_xpath).InnerHtml;

            // Each <br> starts a new line. Decoding happens after the split, so an encoded
            // "&lt;br&gt;" in the text does not split a line.
            string[] description_lines = Regex.Split(html_content, "<br>", RegexOptions.IgnoreCase);
            description_lines = HtmlDecode_Array(description_lines);
            description_lines = SplitterHelper.split_not_inside_brackets_ToArray(this, description_lines, new string[] { @",\s" }, null); // descriptions sometimes contain more than 1 line in a paragraph separated by comma


            // Turns true at the first line that begins with a span and stays true, which stops
            // date detection for the remaining lines.
            var span_found = false;
            for (int i = 0; i < description_lines.Length; i++)
            {
                string line = description_lines[i];
                HtmlDocument docHTML = new HtmlDocument();
                docHTML.LoadHtml(line);
                // Lines that parse to no nodes are skipped.
                if (docHTML.DocumentNode.FirstChild == null)
                    continue;
                if (docHTML.DocumentNode.FirstChild.Name == "span")
                {
                    if (Regex.IsMatch(docHTML.DocumentNode.FirstChild.InnerText, "^(provenance|exhibit)", RegexOptions.IgnoreCase))
                        break;
                    span_found = true;
                }
                handle_description_line(line, span_found);
            }


            //Provenance,
            //Exhibition History,Illustrated and listed in,Literature,
            //Comparative works
            var anhang = docLot.DocumentNode.SelectSingleNode("//span[@class='anhang']");
            // Without the appendix span, Provenance, ExhibitionHistory and CatalogueNotes stay
            // null.
            if (anhang != null)
            {
                var anhang_html = anhang.InnerHtml;

                // Paragraphs are separated by two br tags with optional whitespace between them.
                string[] paragraphs = Regex.Split(anhang_html, "<br>\\s*<br>", RegexOptions.IgnoreCase);
                // Gathers header-less text across paragraphs, joined by newlines; each recognized
                // or unknown header resets it to null.
                string pending_field_not_prechar = null;
                for (int p_i = 0; p_i < paragraphs.Length; p_i++)
                {
                    string pargraph = paragraphs[p_i];
                    string[] details_lines = get_paragraph_lines(pargraph);

                    for (int i = 0; i < details_lines.Length; i++)
                    {
                        string line = details_lines[i];
                        // get_field_description takes every remaining line of the paragraph and
                        // leaves i on the last one, so a header claims everything after it in that
                        // paragraph.
                        if (Regex.IsMatch(line, @"Provenance:"))
                        {
                            Provenance += get_field_description(details_lines, ref i);
                            pending_field_not_prechar = null;
                        }
                        else if (Regex.IsMatch(line, @"Exhibit(ion|ed)[\s\w]*:"))
                        {
                            ExhibitionHistory += get_field_description(details_lines, ref i);
                            pending_field_not_prechar = null;
                        }
                        else if (Regex.IsMatch(line, @"(Illustrated and listed in|Literature|Compare|Photo certificate|Comparative works):", RegexOptions.IgnoreCase))
                        {
                            // These sections are consumed so that their lines never reach
                            // CatalogueNotes.
                            string add_to_desc = get_field_description(details_lines, ref i);
                            pending_field_not_prechar = null;
                        }
                        else if (Regex.IsMatch(line, @":\s*$"))
                        {
                            // Any other line ending in a colon counts as an unknown header: a
                            // warning is added and its section is consumed and dropped.
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("Unrecognized Header: '{0}'. Ignoring.", line)));
                            string other = get_field_description(details_lines, ref i);
                            pending_field_not_prechar = null;
                        }
                        else
                        {
                            // Header-less text keeps its first line because the header skip is
                            // turned off.
                            if (pending_field_not_prechar != null)
                                pending_field_not_prechar += "\n";
                            pending_field_not_prechar += get_field_description(details_lines, ref i, false);
                        }
                    }

                }
                // Holds only text gathered after the last header, or all of it when no header
                // appeared.
                CatalogueNotes = pending_field_not_prechar;
            }

            this.SetStatus(ParseStatus.Success);
        }

        private static string[] HtmlDecode_Array(string[] lines)
        {
            return lines.Select(s => s.HtmlDecode().Trim()).ToArray();
        }

        /// <summary>
        /// Classifies one description line using state left by earlier lines. While Name is null,
        /// the line becomes Name once a leading life-dates group is removed, so "(1900-1980) Still
        /// life" gives "Still life", and a line that is only dates is skipped. Later lines may
        /// extend the artist name and set Signed, Created, Medium, Measure, Condition or Edition.
        /// </summary>
        private void handle_description_line(string line, bool found_span)
        {
            // Trailing spaces and commas are stripped before any matching.
            line = line.TrimEnd(new char[] { ' ', ',' });
            if (Name == null)
            {
                var dates_match = Regex.Match(line, @"^\(([^\d\)]*\d{4}|born)[^\)]*\)(?<rest>.*)$");
                if (dates_match.Success)
                {
                    line = dates_match.Groups["rest"].Value.Trim();
                    if (line == "")
                        return;
                }
                Name = line;

            }
            else
            {
                if (this.Artist != null)
                {
                    // The source name with '?' escaped, followed by a parenthesized group with
                    // text on both sides of four digits, replaces FullSourceName, so "Name (Vienna
                    // 1900 - 1980 Paris)" becomes the full name.
                    var artist_replace_match = Regex.Match(line, @"(?<artist>" + Artist.FullSourceName.Replace("?", @"\?") +
                        @"\s*\([^\)]+\d{4}[^\)]+\))");
                    if (artist_replace_match.Success)
                    {
                        Artist.FullSourceName = artist_replace_match.Groups["artist"].Value;
                    }
                }
                // Signed is set by any of these words, and the line still goes through the checks
                // below.
                if (Regex.IsMatch(line, "signed|marked|monogrammed", RegexOptions.IgnoreCase))
                {
                    this.Signed = true;
                }
                // A date is sought only before any span line and until one is found; a line
                // mentioning an illegible date is dropped entirely.
                if (!found_span && Created == null)
                {
                    if (Regex.IsMatch(line, "illegible date", RegexOptions.IgnoreCase))
                        return;
                    string created_found = CreatedHelper.get_Created_form_Description_string(line, this, true);
                    if (created_found != null)
                    {
                        Created = created_found;
                        return;
                    }
                }
                // A line that is both medium and measure becomes Medium, with a warning when no
                // measure is set yet. When an earlier Medium exists and the new line passes the
                // stricter check, the earlier Medium is appended to Name before being replaced.
                // Only the first measure line is kept, and a line containing "damaged" becomes
                // Condition.
                if (MediumHelper.is_medium_line(line, true, false, true))
                {
                    if (Medium != null)
                        if (MediumHelper.is_medium_line(line, true, true, true))
                            Name += ", " + Medium;
                    Medium = line;
                    if (Measure == null && MediumHelper.is_measure_line(line, true))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Line is Recognized Both as Medium and Measure. Assuming Medium."));
                    }
                }
                else if (Measure == null && MediumHelper.is_measure_line(line, true))
                    Measure = line;
                else if (Regex.IsMatch(line, "damaged", RegexOptions.IgnoreCase))
                    Condition = line;
                else
                {
                    // Only the first edition found is kept.
                    string posible_edition = EditionHelper._get_Edition(this, line); 
                    if (Edition == null && posible_edition != null)
                        Edition = posible_edition;
                }
            }
        }

        /// <summary>
        /// Splits paragraph HTML at br tags, decodes and trims each piece and drops empty ones.
        /// </summary>
        private static string[] get_paragraph_lines(string paragraph_txt)
        {
            return Regex.Split(paragraph_txt, "<br>", RegexOptions.IgnoreCase).Select(s => s.HtmlDecode().Trim() ).Where(line => line != "").ToArray();
        }

        /// <summary>
        /// Joins lines from i to the end with newlines, skipping the header line when skeep_header
        /// is true, then leaves i on the last index so the caller's loop ends. A one-line array is
        /// first passed through the ':' resplit helper, so a header and its text on the same line
        /// can be told apart.
        /// </summary>
        private static string get_field_description(string[] details_lines, ref int i, bool skeep_header = true)
        {
            if (details_lines.Length == 1) //try to workaround this so won't ever merge header with description when phasing lines
            {
                details_lines = SplitterHelper._resplit_desc_lines(details_lines, new string[] { ":" });
            }
            string prov = null;
            i += (skeep_header) ? 1 : 0;
            for (; i < details_lines.Length; i++)
            {
                var prov_line = details_lines[i].Trim();
                if (prov != null)
                    prov += "\n";
                prov += prov_line;
            }
            i--;
            return prov.Trim();
        }

        private static string get_price_txt(HtmlNode lot_el, string label)
        {
            string price_txt = null;
            // The label goes into the XPath as given, and XPath contains is case-sensitive, so the
            // label must match the page's text exactly.
            HtmlNode price_label_el = lot_el.SelectSingleNode(".//div[@class='price-label' and contains(text(), '"+ label +"')]/following-sibling::div[@class='price']");
            if (price_label_el != null)
            {
                price_txt = price_label_el.InnerText;
                price_txt = Regex.Replace(price_txt, @"\s+", " ").Trim();
            }
            return price_txt;
        }

        #region overloading NEW
        /// <summary>
        /// Returns false on null text, or on text that is not a non-digit currency followed only by
        /// digits, commas, hyphens and spaces, adding a warning in that case. "EUR 2,000 to 3,000"
        /// gives currency "EUR" and amount "2,000-3,000".
        /// </summary>
        public Boolean extract_amout_and_currency(string price_txt, ref string currency, ref string realized)
        {
            if (price_txt == null)
                return false;

            // A standalone "to" with its surrounding spaces becomes '-', while "to" inside a word
            // is kept.
            price_txt = Regex.Replace(price_txt, @"\s*(?<!\w)to(?!\w)\s*", "-");
            if (price_txt == null)
                return false;


            Match rep_price_Match = Regex.Match(price_txt, @"^(?<currency>[^\d]+)\s*(?<price>[\d,\-\s]+)\s*$");
            if (!rep_price_Match.Success)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized Realized Price text in the Event page."));
                return false;
            }

            currency = rep_price_Match.Groups["currency"].Value.Trim();
            realized = rep_price_Match.Groups["price"].Value.Trim();
            return true;
        }
        #endregion 
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && is_dorotheum_lot_page(crawlParam);
        }

        /// <summary>
        /// The host must match exactly once lower-cased, and the path must start with /en/ and
        /// contain the lot-detail segment.
        /// </summary>
        public static bool is_dorotheum_lot_page(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Url.Host.ToLower() == "www.dorotheum.com" &&
                    crawlParam.Url.AbsolutePath.StartsWith("/en/") &&
                    crawlParam.Url.AbsolutePath.IsMatch("/kataloge/list-lots-detail/"));
        }

        public override string ToolName
        {
            get
            {
                return "Dorotheum Lot Crawling Tool";
            }
        }
    }
}
