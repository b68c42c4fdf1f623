/*
 * Parses a single Leonard Joel lot page into lot details. InternalInit reads the lot number and
 * primary image. It then splits the details paragraph into cleaned lines and classifies them one
 * by one: first line as artist, second as name, then estimate, sold price, medium, measure,
 * edition, created date, signature, and provenance or exhibition sections. When LeonardJoelEvent
 * built the lot, the lot number, estimate and realized price are checked against the listing
 * values, and any mismatch becomes a warning. A missing lot number or details paragraph aborts
 * with an error status, while unrecognised lines only add warnings.
 */
using System;
using System.IO;
using System.Linq;

using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.LeonardJoel
{
    public class LeonardJoelLot : ParserBase, ILotDetails, ILot
    {
        public virtual string LotNum { get; set; }
        public virtual Uri URL { get; set; }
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
        /// <summary>
        /// Always null; no condition is parsed from the page.
        /// </summary>
        public string Condition { get { return null; } }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        public Dimensions Dimension
        {
            get
            {
                // Computed on every read from the current Measure string, so it changes only when
                // Measure does.
                return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure);
            }
        }

        /// <summary>
        /// The *_from_event fields are set only by the four-argument constructor and are read only
        /// for the mismatch warnings in InternalInit.
        /// </summary>
        public string lot_num_from_event = null;
        private string estimate_from_event = null;
        public string realized_from_event = null;
        bool initialized_by_event = false;

        public LeonardJoelLot()
        {
        }

        internal LeonardJoelLot(Uri url)
        {
            this.URL = url;
        }

        internal LeonardJoelLot(string url, string lot_num, string estimate, string realized)
        {
            this.initialized_by_event = true;
            // The listing href must be absolute, or this Uri constructor throws.
            URL = new Uri(url);
            this.lot_num_from_event = lot_num;
            this.estimate_from_event = estimate;
            this.realized_from_event = realized;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // Replaced by the crawl URL regardless of how the constructor set it.
            URL = crawlParam.Url;
        
            string lot_html = HTTPHelper.get_page_html(URL);

            HtmlDocument lot_doc = new HtmlDocument();
            lot_doc.LoadHtml(lot_html);

            HtmlNode lot_num_el = lot_doc.DocumentNode.SelectSingleNode("//span[@class='lot-no']");
            if (lot_num_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get lot_num element. Aborting."));
                return;
            }
            // The lot number is the first run of non-whitespace characters after "Lot".
            Match match = Regex.Match(lot_num_el.InnerText.Trim(), @"Lot\s+(?<lot_num>[^\s]+)", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "could not parse lot_num. Aborting."));
                return;
            }
            LotNum = match.Groups["lot_num"].Value;

            // Exact string comparison with the listing's lot number; a mismatch warns but parsing
            // continues.
            if (initialized_by_event && LotNum != lot_num_from_event)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot Num is different than in the Event page."));
            }

            HtmlNode img_el = lot_doc.DocumentNode.SelectSingleNode("//img[@id='primary-image']");
            if (img_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get Image element."));
            }
            else
            {
                HtmlAttribute attr = img_el.Attributes["src"];
                Image = attr.Value;
            }
            
            HtmlNode details_el = lot_doc.DocumentNode.SelectSingleNode("//div[@class='details']/p");
            if (details_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get details_el. Aborting."));
                return;
            }
            
            string details_html = details_el.InnerHtml;
            // The order of these lines matters below, because the first two are taken as artist
            // and name whatever they contain.
            string[] lines = get_details_lines(details_html);
            lines = SplitterHelper._resplit_desc_lines(lines, ", ");

            string current_header = null;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];

                // After the first line Artist is never null again, so only line one becomes the
                // artist.
                if (Artist == null)
                {
                    Artist = new Artists(line);
                    continue;
                }

                if (Name == null)
                {
                    string created;
                    // The line is passed by ref, so the helper may change it before the rest is
                    // stored as Name.
                    if (Created == null && ParserHelper.extract_Created_from_Field(ref line, out created))
                    {
                        Created = created;
                    }
                    Name = line;
                    continue;
                }

                // Matches "Estimate" or "Estimated" with an optional colon, and the currency is
                // everything before the first digit. "Estimate: $2,000 - 3,000" gives Currency "$"
                // and Estimate "$2,000 - 3,000".
                match = Regex.Match(line, @"Estimated?:?\s+(?<cur>[^\d]+)(?<est>.+)", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    Currency = match.Groups["cur"].Value.Trim();
                    Estimate = Currency + match.Groups["est"].Value;
                    // Whitespace and commas are ignored on both sides, so "$2,000 - 3,000" equals
                    // "$2000-3000". A null listing estimate counts as empty.
                    if (initialized_by_event &&
                        Regex.Replace(Estimate, @"[\s,]+", "") != Regex.Replace(estimate_from_event ?? "", @"[\s,]+", "")
                    )
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estimate is different than in the Event page."));
                    }
                    continue;
                }

                string cur;
                string rlzd;
                if (get_realized(line, out cur, out rlzd))
                {
                    // Unlike the estimate check, this compares the strings exactly.
                    if (initialized_by_event && rlzd != realized_from_event)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized is different than in the Event page."));
                    }
                    Currency = cur;
                    Realized = rlzd;
                    continue;
                }

                if (Medium == null && MediumHelper.is_medium_line(line))
                {
                    // "oil on canvas 3/10" gives Medium "oil on canvas" and Edition "3/10", and
                    // "bronze from an edition of 8" gives Edition "from an edition of 8". Without
                    // an edition suffix the whole line is the medium.
                    match = Regex.Match(line, @"(?<med>.+)\s+(?<ed>(from an edition of |\d+/)\d+)", RegexOptions.IgnoreCase);
                    if(match.Success)
                    {
                        Medium = match.Groups["med"].Value;
                        Edition = match.Groups["ed"].Value;
                    }
                    else
                        Medium = line;
                    continue;
                }

                if (Measure == null && MediumHelper.is_measure_line(line))
                {
                    Measure = line;
                    continue;
                }

                if (Edition == null && EditionHelper._get_Edition(null, line) != null)
                {
                    Edition = line;
                    continue;
                }

                string created2 = CreatedHelper.get_Created_form_Description_string(line, this);
                if (created2 != null)
                {
                    Created = created2;
                    continue;
                }

                // Any matching line sets Signed to true; with no such line Signed stays null
                // rather than false.
                if (Regex.IsMatch(line, @"signed|initialled|thumb print", RegexOptions.IgnoreCase))
                {
                    Signed = true;
                    continue;
                }

                if (Regex.IsMatch(line, @"PROVENANCE:", RegexOptions.IgnoreCase))
                {
                    // The header line itself is dropped and the next line starts the section.
                    // Unclassified lines after it are appended with newlines. A header on the last
                    // line leaves the field unset.
                    if (i + 1 < lines.Length)
                        Provenance = lines[++i];
                    current_header = "Provenance";
                    continue;
                }

                if (Regex.IsMatch(line, @"EXHIBITIONS:", RegexOptions.IgnoreCase))
                {
                    if (i + 1 < lines.Length)
                        ExhibitionHistory = lines[++i];
                    current_header = "ExhibitionHistory";
                    continue;
                }

                // Reached only by lines no earlier test claimed. A line under PROVENANCE that also
                // matches, say, the signed pattern is taken by that test and is not appended to
                // the section.
                switch (current_header)
                {
                    case "Provenance":
                        Provenance += "\n" + line;
                        continue;
                    case "ExhibitionHistory":
                        ExhibitionHistory += "\n" + line;
                        continue;
                    default:
                        // Any other line ends the open section. Lines matching the keyword list
                        // are then accepted without a warning.
                        current_header = null;
                        if(Regex.IsMatch(line, @"Unsold|with letterpress verso|LITERATURE:|titled|editioned|inscribed|diptych|triptych|pair of works", RegexOptions.IgnoreCase)) continue;
                        break;
                }
                // Each unrecognised line adds one warning, and the loop moves on.
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized description line."));
            }
            // Reached only when neither abort path returned early.
            SetStatus(ParseStatus.Success);
        
        }

        /// <summary>
        /// With with_header the line must start with "Sold for" and an optional colon; without it a
        /// bare price is parsed. "Sold for $ 4,500" gives currency "$" and realized "$4,500". A
        /// null or unmatched line returns false with both outputs null.
        /// </summary>
        public static bool get_realized(string line, out string currency, out string realized, bool with_header = true)
        {
            currency = null;
            realized = null;
            if (line == null) return false;
            Match match = Regex.Match(line, (with_header ? @"Sold for:?\s+" : "") + @"(?<cur>[^\d]+)(?<est>.+)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                currency = match.Groups["cur"].Value.Trim();
                realized = currency + match.Groups["est"].Value.Trim();
                return true;
            }
            return false;
        }

        static string[] get_details_lines(string details_html)
        {   
            // Splits only on the exact lowercase text "<br>"; each piece is converted to text,
            // inner whitespace is collapsed, and empty pieces are dropped.
            return Regex.Split(details_html, @"<br>")
                .Select(s => s.HtmlToText().Trim())
                .Select(s => Regex.Replace(s, @"\s+", " ").Trim())
                .Where(s => s != "")
                .ToArray();
        }

        public static HtmlNode get_hi_res_img_el(HtmlDocument lot_doc)
        {
            // Returns null when the page has no img with class fullcat.
            HtmlNode full_img_el = lot_doc.DocumentNode.SelectSingleNode(@"//img[@class='fullcat']");
            return full_img_el;
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && LeonardJoelHelper.IsLeonardJoelLotPage(crawlParam);
        }
     
        public override string ToolName { get { return "LeonardJoel Single Lot Crawling Tool"; } }
    }
}
