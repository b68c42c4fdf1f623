/*
 * Reads one lot's detail page into catalogue fields. InternalInit fetches the page, takes the
 * image address, then turns the description block's child nodes into text lines. It reads the lot
 * number, artist and title from the first lines, then matches the remaining lines against tests
 * for medium, measure, signature, date, edition, estimate, sold price and headed sections. Values
 * passed in from the event page (lot number, sold price, currency) are compared with the page's
 * values and replaced by them. Problems are reported through SetStatus as warnings or errors, and
 * parsing mostly continues past them.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using System.Dynamic;
using Newtonsoft.Json.Linq;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.TheodoreBruce
{
    public class TheodoreBruceLot : ParserBase, ILotDetails, ILot
    {
        public TheodoreBruceLot()
        {
        }
        internal TheodoreBruceLot(Uri url, CrawlType Type)
        {
            this.URL = url;
        }
        bool initialized_by_event = false;
        /// <summary>
        /// Builds a stub from event-page values. InternalInit later checks the page's lot number
        /// and sold price against them and overwrites them.
        /// </summary>
        internal TheodoreBruceLot(Uri url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            this.URL = url;
            this.LotNum = lot_num;
            this.Realized = realized;
            this.Currency = currency;
        }
        internal TheodoreBruceLot(Uri url)
        {
            this.URL = url;
        }
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.URL = crawlParam.Url;

            // Fetched through the request helpers without a cookie container, unlike the event
            // crawl.
            var html = this.URL.CreateRequest().GetHttpResponse().Response;
            HtmlDocument htmlDoc = new HtmlDocument();

            htmlDoc.LoadHtml(html);

            // The image is optional: a missing element only warns, a missing or non-absolute src
            // logs an error, and parsing continues in every case. Image keeps the raw src string.
            var image_el = htmlDoc.DocumentNode.SelectSingleNode("//div[@class='lot_detail_image']//img");
            if (image_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not get image_el. Ignoring."));
            }
            else
            {
                var att = image_el.Attributes["src"];
                if (att == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not get image src. Ignoring."));
                }
                else
                {
                    Uri tmp;
                    var url = att.Value;
                    if (!Uri.TryCreate(url, UriKind.Absolute, out tmp))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not get image Url. Ignoring."));
                    }
                    else
                    {
                        Image = url;
                    }
                }
            }


            // Without the description block, InternalInit returns before Success is set.
            var lot_details_el = htmlDoc.DocumentNode.SelectSingleNode("//div[@class='lot_detail_description']");
            if (lot_details_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not get lot_details_el. Aborting."));
                return;
            }

            // Walks the block's direct children, text nodes included. It drops any whose decoded,
            // trimmed text is empty or only † marks, since the pattern also matches the empty
            // string.
            var line_node = lot_details_el.FirstChild;
            List<HtmlNode> lines_nodes = new List<HtmlNode>();
            while (line_node != null)
            {
                var s = line_node.InnerText.HtmlDecode().Trim();
                if (!Regex.IsMatch(s, @"^[\u2020]*$")) //filter † 
                    lines_nodes.Add(line_node);
                line_node = line_node.NextSibling;
            }
            var details_lines = Helpers.SplitterHelper.resplit_desc_lines(
                lines_nodes.Select((l) => l.InnerText.HtmlDecode().Trim()).ToArray()
            );
            // Fields fill in order according to which are still null. i is advanced by hand where
            // a value spans two lines or a heading is followed by its value.
            bool lot_num_found = false;
            for (int i = 0; i < details_lines.Length; i++)
            {
                var line_str = details_lines[i];
                if (!lot_num_found)
                {
                    // Until a line matches, each line is tried here, e.g. "Lot 12" sets LotNum to
                    // "12". A miss logs an error, and the same line still goes on to the artist,
                    // title and later checks.
                    var m = Regex.Match(line_str, @"Lot\s+(?<lot_n>[^\s]+)");
                    if (!m.Success)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Expecting first line to be Lot Number."));
                    }
                    else
                    {
                        var l_num = m.Groups["lot_n"].Value;
                        // A number that differs from the event page only warns; the page's number
                        // wins.
                        if (this.LotNum != null && this.LotNum != l_num)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot Number found is different from in Event page. Ignoring,"));
                        }
                        LotNum = l_num;
                        lot_num_found = true;
                        continue;
                    }
                }
                if (Artist == null)
                {
                    // An artist line followed by a line starting with "(" or matching
                    // Consts.countries_re is joined with it and both are consumed, e.g. a name
                    // plus "(born 1950)" becomes one Artist.
                    if (i + 1 < details_lines.Length)
                    {
                        var next_line_str = details_lines[i + 1];
                        if (next_line_str.StartsWith("(")
                            || Regex.Match(next_line_str, Consts.countries_re).Success)
                        {
                            Artist = new Artists(line_str + " " + next_line_str);
                            i++;
                            continue;
                        }
                    }

                    Artist = new Artists(line_str);
                }
                else if (Name == null)
                {
                    // The title also takes a following "(" line. On the last line the next line
                    // counts as empty, so nothing is joined.
                    var next_line_str = i + 1 < details_lines.Length ? details_lines[i + 1] : "";
                    if (next_line_str.StartsWith("("))
                    {
                        Name = line_str + " " + next_line_str;
                        i++;
                    }
                    else
                        Name = line_str;
                }
                else
                {
                    if (Medium == null)
                    {
                        // While Medium is null, every later line is tested here; a non-matching
                        // line warns and falls through to the checks below.
                        if (!Helpers.MediumHelper.is_medium_line(line_str, true, false, true))
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Line is expected to be Medium."));
                        }
                        else
                        {
                            Medium = line_str;
                            continue;
                        }
                    }
                    if (Measure == null &&
                        Helpers.MediumHelper.is_measure_line(line_str, true))
                    {
                        Measure = line_str;
                        continue;
                    }

                    // \bsigned\b does not match inside "unsigned", so that word reaches the next
                    // test. Both branches set Signed and still try the line for a date and an
                    // edition.
                    if (Helpers.RegexHelper.IsMatch(line_str, @"\bsigned\b"))
                    {
                        Signed = true;
                        handle_created_and_edition(line_str);
                        continue;
                    }
                    if (Helpers.RegexHelper.IsMatch(line_str, @"\bunsigned\b"))
                    {
                        Signed = false;
                        handle_created_and_edition(line_str);
                        continue;
                    }

                    // Lines that give only a date or an edition end here.
                    if (handle_created_and_edition(line_str))
                    {
                        continue;
                    }

                    // e.g. "Estimate AUD 1,000-1,500" gives Currency "AUD" after Trim and Estimate
                    // "1,000-1,500"; only the first estimate is kept.
                    var m = Regex.Match(line_str, @"Estimate\s+(?<cur>[^\d]+)\s*(?<from>[\d,]+)-(?<to>[\d,]+)$");
                    if (m.Success)
                    {
                        if (Estimate != null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estimate price already found. Skeeping line."));
                        }
                        else
                        {
                            Currency = m.Groups["cur"].Value.Trim();
                            Estimate = m.Groups["from"].Value + "-" + m.Groups["to"].Value;
                        }
                        continue;
                    }

                    // An "Unsold" line leaves Realized as it is.
                    if (line_str == "Unsold") { continue; }

                    // e.g. "Sold for $1,200" gives price "1,200". A differing event-page value
                    // warns, and the page value still replaces it along with Currency.
                    m = Regex.Match(line_str, @"Sold for\s+(?<cur>[^\d]+)\s*(?<price>[\d,+]+)$");
                    if (m.Success)
                    {
                        var res = m.Groups["price"].Value;
                        if (Realized != null && Realized != res)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized is different than found in Event page. Skeeping line."));
                        }
                        Currency = m.Groups["cur"].Value.Trim();
                        Realized = res;
                        continue;
                    }

                    // e.g. "numbered 3/25" gives Edition "3/25" unless one was set earlier.
                    m = Regex.Match(line_str, @"numbered\s+(?<edition>\d+/\d+)");
                    if (m.Success)
                    {
                        if (Edition != null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Edition already found. Ignoring."));
                        }
                        else
                        {
                            Edition = m.Groups["edition"].Value;
                        }
                        continue;
                    }

                    // Headings take the line that follows them: EXHIBITIONS and PROVENANCE store
                    // it, while OTHER NOTES and LITERATURE only skip it.
                    if (line_str == "EXHIBITIONS:")
                    {
                        ExhibitionHistory = details_lines[++i];
                        continue;
                    }

                    if (line_str == "OTHER NOTES:")
                    {
                        i++;
                        continue;
                    }


                    if (line_str == "PROVENANCE:")
                    {
                        Provenance = details_lines[++i];
                        continue;
                    }

                    if (line_str == "LITERATURE:")
                    {
                        i++;
                        continue;
                    }

                    // Fallback for lines not caught above: "signed" or "sighned" anywhere in a
                    // word, e.g. "countersigned", sets Signed only while it is still unknown.
                    if (!Signed.HasValue && Regex.IsMatch(line_str, "sigh?ned"))
                        Signed = true;
                }

            }


            // Reached even when earlier lines logged errors or warnings.
            this.SetStatus(ParseStatus.Success);
        }
        /// <summary>
        /// Tries Created and then Edition from one line, each only while still null. The result is
        /// that of the last attempt made, so when Edition is still empty, its outcome decides.
        /// </summary>
        private bool handle_created_and_edition(string line_str)
        {
            bool res = false;
            if (Created == null)
            {
                Created = Helpers.CreatedHelper.get_Created_from_line_string(line_str);
                res = Created != null;
            }
            if (Edition == null)
            {
                Edition = Helpers.EditionHelper._get_Edition(this, line_str);
                res = Edition != null;
            }
            return res;
        }

        public string Estimate { get; private set; }
        public string Description { get; private set; }
        public string FullDescription { get; private set; }
        public string Provenance { get; private set; }
        public Artists Artist { get; private set; }
        public string CatalogueNotes { get; private set; }
        public virtual string LotNum { get; set; }
        public virtual Uri URL { get; set; }
        public string Image { get; private set; }
        public Stream ImageStream { get; private set; }
        public string Created { get; private set; }
        public string Name { get; private set; }
        public string Edition { get; private set; }
        public virtual string Currency { get; private set; }
        public string Medium { get; private set; }
        public string Measure { get; private set; }
        public string Condition
        {
            get { return null; }
        }
        public virtual string Realized { get; private set; }

        public string ExhibitionHistory { get; private set; }
        /// <summary>
        /// Computed from Measure with the default regexes on every read; it is not stored.
        /// </summary>
        public Dimensions Dimension
        {
            get
            {
                return Helpers.DimensionsHelper.get_Dimensions(this, Helpers.DimensionsHelper.default_regexs, Measure);
            }
        }
        /// <summary>
        /// Stays null when no line mentions signing.
        /// </summary>
        public bool? Signed { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details &&
                _CanParseThisURL(crawlParam.Url);
        }

        public static bool _CanParseThisURL(Uri URL)
        {
            // The pattern is anchored only at the end, so any path ending in asp/fullcatalogue.asp
            // matches.
            return URL.Host.ToLower().Contains("theodorebruceauctions.com.au") &&
                Helpers.RegexHelper.IsMatch(URL.AbsolutePath, @"asp/fullcatalogue.asp$");

        }

        public override string ToolName
        {
            get
            {
                return "TheodoreBruce Single Lot Crawling Tool";
            }
        }
    }
}
