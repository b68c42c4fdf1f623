/*
 * Scrapes one Catawiki lot page into the ILotDetails fields. InternalInit loads the page and reads
 * the lot reference and main image. It maps each row of the details table to a field by its
 * header, then parses the estimate and any winning bid. Finally it mines the description text for
 * size and signature hints, which fill or override the table values. A lot with no estimate stops
 * with an Error carrying no_estimate_message, which CatawikiEvent uses to drop it; Dimension is
 * derived from Measure on each read.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using CalleNix.Interfaces;
using System.IO;
using HtmlAgilityPack;
using CalleNix.Helpers;

namespace CalleNix.Sites.Catawiki
{
    public class CatawikiLot : ParserBase, ILotDetails
    {
        public CatawikiLot()
        {
        }

        /// <summary>
        /// CatawikiEvent uses this constructor; InternalInit still sets URL again from the crawl
        /// parameters.
        /// </summary>
        internal CatawikiLot(Uri lot_url)
        {
            URL = lot_url;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // A non-null Name means the page was already parsed, so success is reported without
            // fetching again. A page with no "title of artwork" row is fetched anew on every call.
            if (Name != null)
            {
                SetStatus(ParseStatus.Success);
                return;
            }

            URL = crawlParam.Url;
            Match m;

            var pageHtml = HTTPHelper.get_page_html(URL, Encoding.UTF8);

            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(pageHtml);

            // The reference text must be exactly "Lot reference <digits>"; otherwise LotNum is the
            // empty string. If the reference div or the image link is missing, SelectSingleNode
            // returns null and this line or the next throws.
            LotNum = Regex.Match(htmlDoc.DocumentNode.SelectSingleNode("//div[@class='cw-lot-reference']").InnerText, @"^Lot reference (?<lot_id>\d+)$").Groups["lot_id"].Value;
            Image = htmlDoc.DocumentNode.SelectSingleNode("//a[contains(@class,'cw-image-big-link')]").Attributes["href"].Value;


            // Each th is a row header; its value is read from the td in the same row.
            HtmlNodeCollection detailsHeaders = htmlDoc.DocumentNode.SelectNodes("//table[@class='cw-spacious']/tbody/tr/th");

            if (detailsHeaders == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "No details with headers found."));
            }
            else
            {

                foreach (var header in detailsHeaders)
                {

                    string val = Extentions.HtmlDecode( header.SelectSingleNode("../td").InnerText ).Trim();
                    string header_str = header.InnerText.TrimEnd(':');
                    string header_units = null;

                    // Headers that carry units are normalised for the switch, and the original
                    // text is kept in header_units to supply a unit later. For example, "Total
                    // dimensions (cm)" becomes "Total dimensions".
                    if (Regex.IsMatch(header_str, @"^Weight", RegexOptions.IgnoreCase))
                    {
                        header_str = "Weight";
                    }
                    else if (Regex.IsMatch(header_str, @"^Total dimensions", RegexOptions.IgnoreCase))
                    {
                        header_units = header_str;
                        header_str = "Total dimensions";
                    }
                    else if (Regex.IsMatch(header_str, @"^Picture size", RegexOptions.IgnoreCase)) {
                        header_units = header_str;
                        header_str = "Picture size";
                    }

                    switch (header_str.ToLower())
                    {
                        case "title of artwork":
                            Name = val;
                            break;
                        case "artist":
                            Artist = new Artists(val);
                            break;
                        case "technique":
                            Medium = val;
                            break;
                        case "signature":
                            // "not signed" must be tested before "signed", which it contains. The
                            // continue moves on to the next header and leaves Signed null rather
                            // than false.
                            if (Regex.IsMatch(val, "not signed", RegexOptions.IgnoreCase))
                            {
                                continue;
                            }
                            else if (Regex.IsMatch(val, "signed", RegexOptions.IgnoreCase))
                            {
                                Signed = true;
                            }
                            break;
                        case "total dimensions":
                        case "picture size":
                            var cmRegex = "\\bcm\\b";
                            var inRegex = "\\bin\\.\\b";

                            // A missing unit is taken from the header, with cm checked first. For
                            // example, header "Total dimensions (cm)" with value "40 x 30" gives
                            // "40 x 30 cm.". A later row of either kind overwrites Measure.
                            if (!Regex.IsMatch(val, cmRegex, RegexOptions.IgnoreCase) && Regex.IsMatch(header_units, cmRegex, RegexOptions.IgnoreCase))
                            {
                                val += " cm.";
                            }
                            else if (!Regex.IsMatch(val, inRegex, RegexOptions.IgnoreCase) && Regex.IsMatch(header_units, inRegex, RegexOptions.IgnoreCase))
                            {
                                val += " in.";
                            }
                            Measure = val;
                            break;
                        case "edition":
                            Edition = val;
                            break;
                        case "condition":
                            Condition = val;
                            break;
                        case "period":
                        case "year":
                            Created = val;
                            break;
                        case "sold with frame":
                        case "weight":
                            //ignore
                            break;
                        // Unknown headers only add a warning and do not stop the parse.
                        default:
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized header: '" + header_str + "'. Ignoring"));
                            break;
                    }
                }
            }

            // The estimate sits under an h2 whose text contains "estimate"; XPath contains is
            // case-sensitive.
            var estimateSpan = htmlDoc.DocumentNode.SelectSingleNode("//h2[contains(text(), \"estimate\")]/following-sibling::p[1]/span[contains(@class,'cw-currency-amount')]");
            if (estimateSpan == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, no_estimate_message));
                return;
            }

            // For example, "€ 1,000 - € 1,500" gives Estimate "1,000 - 1,500" and Currency "€ ",
            // trailing space included. Commas are kept in the numbers.
            if ((m = Regex.Match(estimateSpan.InnerText, @"^\s*(?<cur>[^\d]+)(?<est_from>[\d,]+)\s*-\s*[^\d]+(?<est_to>[\d,]+)\s*$")).Success)
            {
                Estimate = m.Groups["est_from"].Value + " - " + m.Groups["est_to"].Value;
                Currency = m.Groups["cur"].Value;
            }
            else
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "auctioneer's estimate was not parsed."));
            }

            // A closed lot shows its winning bid the same way, e.g. "€ 1,200" gives Realized "1,200".
            var realizedSpan = htmlDoc.DocumentNode.SelectSingleNode("//h2[contains(text(), \"bid\")]/following-sibling::p[1]/span[contains(@class,'cw-currency-amount')]");
            // Realized stays null when there is no bid span or the span has no digits.
            if (realizedSpan != null && (m = Regex.Match(realizedSpan.InnerText, @"(?<price>\d[\d,]*)")).Success)
                Realized = m.Groups["price"].Value;


            // desc_measure_in_par holds a labelled or parenthesised size, and desc_measure holds
            // the first line the helper takes as a measure. signed_in_desc holds the last
            // signature mention found.
            string desc_measure_in_par = null;
            string desc_measure = null;
            bool? signed_in_desc = null;

            HtmlNode titleNode = htmlDoc.DocumentNode.SelectSingleNode("//h2[contains(@class,'lot_subtitle')]");
            HtmlNode descriptionNode = htmlDoc.DocumentNode.SelectSingleNode("//p[contains(@class,'lot_description')]");

            // The subtitle and the description are joined by a blank line. Both nodes must exist,
            // or this line throws.
            Description = Extentions.HtmlDecode(titleNode.InnerText).Trim() + "\r\n\r\n" + Extentions.HtmlDecode(descriptionNode.InnerText).Trim();

            HtmlNodeCollection descTexts = descriptionNode.SelectNodes(".//text()");
            foreach (var descText in descTexts)
            {
                string descTextStr = Extentions.HtmlDecode(descText.InnerText).Trim();
                // Whitespace-only text nodes are skipped.
                if (descTextStr == "")
                {
                    continue;
                }
                else if ((m = Regex.Match(descTextStr, @"(Dimensions|Work size|Size): (?<size>.+)$")).Success)
                {
                    desc_measure_in_par = m.Groups["size"].Value.Trim();
                    continue;
                }
                else if (Regex.IsMatch(descTextStr, @"\bnot\b[^\.,]{0,10}\bsigned\b", RegexOptions.IgnoreCase))
                {
                    signed_in_desc = false;
                    continue;
                }
                else if (Regex.IsMatch(descTextStr, @"\bsigned\b", RegexOptions.IgnoreCase))
                {
                    signed_in_desc = true;
                    continue;
                }

                // Only the first parenthesised measure is kept, and only if none has been found
                // yet.
                var matches_in_par = Regex.Matches(descTextStr, @"\((?<in_par>[^\)]+)\)");
                foreach (Match match in matches_in_par)
                {
                    var in_par = match.Groups["in_par"].Value;
                    if (desc_measure_in_par == null && MediumHelper.is_measure_line(in_par, true))
                    {
                        desc_measure_in_par = in_par;
                        break;
                    }
                }

                // The text is re-split into lines, and the first line the helper accepts as a
                // measure is kept.
                var splitted_lines = SplitterHelper.resplit_desc_lines(new[] { descTextStr });
                if (desc_measure == null)
                {
                    foreach (string splitted_line in splitted_lines)
                    {
                        if (MediumHelper.is_measure_line(splitted_line, true))
                        {
                            desc_measure = splitted_line;
                            break;
                        }
                    }
                }
            }

            // Description sizes are used only when the table gave no Measure. A labelled or
            // parenthesised size wins over a plain measure line.
            if (Measure == null)
            {
                if (desc_measure_in_par != null)
                {
                    Measure = desc_measure_in_par;
                }
                else
                {
                    Measure = desc_measure;
                }
            }

            // Any signature mention in the description overrides the table value, including a null
            // one.
            if (signed_in_desc != null && signed_in_desc != Signed)
            {
                Signed = signed_in_desc;
            }

            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum { get; set; }

        public virtual System.Uri URL { get; set; }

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

        public System.IO.Stream ImageStream { get; private set; }

        public string Created { get; private set; }

        public string Edition { get; private set; }

        public string Medium { get; private set; }

        public string Condition { get; private set; }

        public string ExhibitionHistory { get; private set; }

        public bool? Signed { get; private set; }

        /// <summary>
        /// CatawikiEvent compares error text with this field to drop lots that have no estimate.
        /// </summary>
        public static String no_estimate_message = "Lot without auctioneer's estimate is not collected.";

        public Dimensions Dimension
        {
            get
            {
                // Recomputed on every read from the current Measure, using the helper's default
                // patterns.
                return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure);
            }
        }

        /// <summary>
        /// For example, "/kavels/12345-painting" matches. A trailing slash does not, and neither
        /// does a different host.
        /// </summary>
        public static bool IsCatawikiLotPage(SiteCrawlParams crawlParam)
        {
            if (crawlParam.Url.Host != "auction.catawiki.com")
                return false;
            if (Regex.IsMatch(crawlParam.Url.AbsolutePath, @"/kavels/\d+[^/]+$"))
                return true;

            return false;
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details
                && IsCatawikiLotPage(crawlParam);
        }


        public override string ToolName
        {
            get { return "Catawiki Single Lot Crawling Tool"; }
        }

    }
}
