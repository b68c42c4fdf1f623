/*
 * Parses one Freemans lot page into lot details such as image, lot number, artist, title, medium,
 * date, measure, sections and prices. A lot created from a sale listing carries that listing's
 * values. These serve as fallbacks, or as cross-checks that only raise warnings while the lot page
 * value is kept. InternalInit reads the description block as a sequence of fragments split on <br>
 * and assigns them in order, so a fragment's position decides which field it fills. A missing lot
 * number aborts the parse, and a missing description block stops it after a warning; most other
 * gaps only add warnings.
 */
#region

using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

#endregion

namespace CalleNix.Sites.Freemans
{
    public class FreemansLot : ParserBase, ILotDetails, ILot
    {
        /// <summary>
        /// Listing values set by the six-argument constructor; they are null when the lot was built
        /// from a URL alone, which turns off the related fallbacks and cross-checks.
        /// </summary>
        private string Image_from_event_page = null;
        private string LotNum_from_event_page = null;
        private string artist_from_event_page = null;
        private string Name_from_event_page = null;
        private string lot_price_txt_from_event_page = null;

        public FreemansLot()
        {
        }

        internal FreemansLot(Uri url)
        {
            URL = url;
        }

        internal FreemansLot(Uri lot_url, string lot_img_url, string lot_number, string artist, string lot_name, string lot_price_txt)
        {
            URL = lot_url;
            Image_from_event_page = lot_img_url;
            LotNum_from_event_page = lot_number;
            artist_from_event_page = artist;
            Name_from_event_page = lot_name;
            lot_price_txt_from_event_page = lot_price_txt;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;

            // The lot page is read as UTF-8, while the sale pages are read with FreemansHelper's
            // encoding.
            string page_content = HTTPHelper.get_page_html(URL, Encoding.UTF8);

            HtmlDocument lot_doc = new HtmlDocument();
            lot_doc.LoadHtml(page_content);


            //image
            HtmlNode img = lot_doc.DocumentNode.SelectSingleNode("//div[@class='lot-gallery']//img");
            // Without a usable gallery image, the listing image is used when present; either way a
            // warning is added and parsing goes on.
            string warning_image_is_from_event_page = " Using the Image from Event page.";
            if (img == null)
            {
                string warning = "Image was not found in Lot Page.";
                if (Image_from_event_page != null)
                {
                    Image = Image_from_event_page;
                    warning += warning_image_is_from_event_page;
                }
                SetStatus(
                    new ParseExeption(
                        ExeptionLevel.Warning, warning));
            }
            else
            {
                HtmlAttribute src_attr = img.Attributes["src"];
                if (src_attr == null)
                {
                    string warning = "Could not get Image because img element did not specify the address.";
                    if (Image_from_event_page != null)
                    {
                        Image = Image_from_event_page;
                        warning += warning_image_is_from_event_page;
                    }
                    SetStatus(
                        new ParseExeption(
                        ExeptionLevel.Warning, warning));
                }
                else
                {
                    if (src_attr.Value.StartsWith("/"))
                    {
                        Image = URL.Scheme + "://" + URL.Host + src_attr.Value;
                    }
                    else
                    {
                        Image = src_attr.Value;
                    }
                }
            }

            //lot number
            HtmlNode lot_number_el = lot_doc.DocumentNode.SelectSingleNode("//h2[@class='lot-no']");
            // The lot number element is required; without it the parse stops before any
            // description field is read.
            if (lot_number_el == null)
            {
                SetStatus(
                    new ParseExeption(ExeptionLevel.Error, "Could not get Lot Number Element. Aborting."));
                return;
            }
            string lot_number = lot_number_el.InnerText.Trim();

            // When the listing gave a lot number, a differing lot page value wins with a warning;
            // without one, an empty lot page value aborts.
            if (LotNum_from_event_page != null)
            {
                if (lot_number == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning,
                                                "Using Lot Number detected only from Event page."));
                    LotNum = LotNum_from_event_page;
                }
                else if (LotNum_from_event_page == lot_number)
                {
                    LotNum = lot_number;
                }
                else
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning,
                                                "Lot Num detected in Event page does not match the Lot Num detected from the Lot Page. Using Lot page Value."));
                    LotNum = lot_number;
                }
            }
            else
            {
                if (lot_number == "")
                {
                    SetStatus(
                        new ParseExeption(ExeptionLevel.Error, "Lot Number not found. Aborting."));
                    return;
                }
                LotNum = lot_number;
            }

            // If the description block is missing, the parse returns after a warning, without the
            // price cross-check or the success status.
            HtmlNode lot_info_container = lot_doc.DocumentNode
                .SelectSingleNode("//div[@class='lot_detail_description']");

            if (lot_info_container == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning,
                                            "Didn't find lot_info_container_div element."));
                return;
            }

            // The block's HTML is cut at each <br>, each piece trimmed and turned into a node, and
            // pieces yielding no node are dropped. The loop below tells the pieces apart by node
            // name: #text for plain text, or a tag name such as span or b.
            HtmlNode[] lot_info_spans =
                Regex.Split(lot_info_container.InnerHtml, "<br>")
                    .Select(
                        s => s.Trim())
                    .Select(
                        s => ParserHelper.HtmlNode_from_String(s))
                    .Where(
                        s => s != null)
                    .ToArray();

            // Fields are filled in a fixed order: artist, then name, then medium and date lines,
            // then measure, then labelled sections and bold price lines. Both the artist step and
            // get_description_from_array move i forward themselves, so one pass can consume
            // several pieces.
            for (int i = 0; i < lot_info_spans.Length; i++)
            {
                if (Artist == null)
                {
                    if (lot_info_spans[i].Name != "#text")
                    {
                        // A tagged first piece naming a category such as prints or paintings is
                        // skipped, leaving Artist null so the next piece is tried as the artist;
                        // any other tagged piece is used with a warning.
                        if (
                            Regex.IsMatch(lot_info_spans[i].InnerText, "print|paintings|multiples|photograph|copies|book|letter", RegexOptions.IgnoreCase))
                            continue;
                        SetStatus(
                            new ParseExeption(ExeptionLevel.Warning,
                                              "Expecting first Info Text to be #text (not " +
                                              lot_info_spans[i].Name + ")"));
                    }

                    string Artist0 = lot_info_spans[i].InnerText.Trim();
                    // A span right after the artist text is joined to it, e.g. "Artist" and "(b.
                    // 1900)" become "Artist (b. 1900)", and i moves past the span.
                    if (i + 1 < lot_info_spans.Length && lot_info_spans[i + 1].Name == "span")
                    {
                        i++;
                        Artist0 += " " + lot_info_spans[i].InnerText.Trim();
                    }
                    if (artist_from_event_page != null)
                    {
                        if (Artist0 == null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning,
                                                        "Using Artist detected only from Event page."));
                            Artist = new Artists(artist_from_event_page);
                        }
                        else
                        {
                            // A mismatch with the listing artist only warns; the lot page value is
                            // kept.
                            if (!my_is_string_equal(artist_from_event_page, Artist0))
                            {
                                SetStatus(new ParseExeption(ExeptionLevel.Warning,
                                                            "Artist detected in Event page does not match the Artist detected from the Lot Page. Using Lot page Value."));
                            }
                            Artist = new Artists(Artist0);
                        }
                    }
                    else if (Artist0 != null)
                    {
                        Artist = new Artists(Artist0);
                    }
                }
                else if (Name == null)
                {
                    if (lot_info_spans[i].Name != "#text")
                    {
                        SetStatus(
                            new ParseExeption(ExeptionLevel.Warning,
                                              "Expecting Info to be #text after Artist."));
                    }
                    // Surrounding spaces and double quotes are stripped, so a quoted "Title" gives
                    // Title.
                    string Name0 = lot_info_spans[i].InnerText.Trim(' ', '"');

                    if (Name_from_event_page != null)
                    {
                        if (Name0 == null)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning,
                                                        "Using Lot Name detected only from the Event."));
                            Name = Name_from_event_page;
                        }
                        else
                        {
                            if (!my_is_string_equal(Name_from_event_page, Name0))
                            {
                                SetStatus(new ParseExeption(ExeptionLevel.Warning,
                                                            "Lot Name detected in Event page does not match the Lot Name detected from the Lot Page. Using Lot page Value."));
                            }
                            Name = Name0;
                        }
                    }
                    else
                    {
                        Name = Name0;
                    }
                }
                else
                {
                    // While medium or date is missing, each line is split on ". " and ", " outside
                    // brackets, with the l. and c./ca. patterns also passed to the splitter. Each
                    // piece is tried first as a date until one is found, then as medium, signature
                    // or edition.
                    if (Medium == null || Created == null)
                    {
                        string line = Extentions.HtmlDecode(lot_info_spans[i].InnerText);
                        string[] narr = SplitterHelper.split_not_inside_brackets_ToArray(this, new[] { line },
                                                                                        new[] { "\\. ", ", " },
                                                                                        new[] { "l\\.", "ca?\\." })
                            .ToArray();
                        string[] separators = SplitterHelper.get_separators_array(line, narr);

                        // null means no piece has been handled yet, true means the first handled
                        // piece was recognised, and false means some piece was not recognised.
                        // Once false it stays false, so a line is consumed only when every piece
                        // was recognised or it split into nothing. Otherwise the same line goes on
                        // to the measure and section checks below.
                        bool? line_changed_info = null;
                        for (int j = 0; j < narr.Length; j++)
                        {
                            string piece = narr[j];

                            if (Created == null)
                            {
                                Created = CreatedHelper.get_Created_form_Description_string(piece, this, true);
                                if (Created != null)
                                {
                                    if (!line_changed_info.HasValue) line_changed_info = true;
                                    continue;
                                }
                            }

                            if (MediumHelper.is_medium_line(piece, true, true, true))
                            {
                                // A second medium-like piece extends Medium only if the piece
                                // before it ends the current Medium, joined with the separator
                                // recorded for it. E.g. "oil on canvas" and "laid down on board"
                                // give "oil on canvas, laid down on board"; otherwise the piece is
                                // dropped with a warning.
                                if (Medium != null)
                                {
                                    if (j > 0 && Regex.IsMatch(Medium, narr[j - 1] + "$"))
                                    {
                                        Medium = Medium + separators[j] + piece;
                                        if (!line_changed_info.HasValue) line_changed_info = true;
                                    }
                                    else
                                    {
                                        SetStatus(
                                            new ParseExeption(ExeptionLevel.Warning, "More than one line is like Medium. Ignoring."));
                                    }
                                }
                                else
                                {
                                    Medium = piece;
                                    if (!line_changed_info.HasValue) line_changed_info = true;
                                }
                            }
                            else if (Regex.IsMatch(piece, "signed", RegexOptions.IgnoreCase))
                            {
                                // Any piece mentioning signed sets Signed to true; it is never set
                                // to false here, so it stays null when no such piece appears.
                                Signed = true;
                                if (!line_changed_info.HasValue) line_changed_info = true;
                            }
                            else
                            {
                                if (Edition == null)
                                {
                                    Edition = EditionHelper.get_Edition(this, new[] { piece });
                                    if (Edition != null)
                                    {
                                        if (!line_changed_info.HasValue) line_changed_info = true;
                                        continue;
                                    }
                                }
                                // Pieces starting with circa or ending in ca raise no warning, but
                                // they still mark the line as not fully recognised.
                                if (!is_circa_txt(piece))
                                {
                                    SetStatus(
                                        new ParseExeption(ExeptionLevel.Warning, "Unrecognized phrase: " + piece));
                                }
                                line_changed_info = false;
                            }
                        }
                        if (line_changed_info != false)
                            continue;
                    }

                    string LotInfoLine = Extentions.HtmlDecode(lot_info_spans[i].InnerText);
                    // The first line left after the medium and date phase is expected to be the
                    // measure; if it is not, a warning is added and the line is still tried as a
                    // section or price below.
                    if (Measure == null)
                    {
                        if (!MediumHelper.is_measure_line(LotInfoLine, true))
                        {
                            SetStatus(
                                new ParseExeption(ExeptionLevel.Warning, "Expecting Measure line."));
                        }
                        else
                        {
                            Measure = LotInfoLine;
                            continue;
                        }
                    }

                    switch (lot_info_spans[i].Name.ToLower())
                    {
                        case "span":
                            // Section labels are compared case-sensitively after trailing colons
                            // are removed, so "provenance:" matches but "Provenance:" falls to the
                            // default warning.
                            switch (LotInfoLine.TrimEnd(':'))
                            {
                                case "provenance":
                                    if (Provenance != null)
                                    {
                                        SetStatus(
                                            new ParseExeption(ExeptionLevel.Warning,
                                                              "provenance Reapear. Ignoring."));
                                        // A repeated section is still read so that i skips its
                                        // text lines, but that text is discarded.
                                        get_description_from_array(lot_info_spans, ref i);
                                    }
                                    else
                                    {
                                        Provenance = get_description_from_array(lot_info_spans, ref i);
                                    }
                                    break;
                                case "exhibited":
                                    if (ExhibitionHistory != null)
                                    {
                                        SetStatus(
                                            new ParseExeption(ExeptionLevel.Warning,
                                                              "ExhibitionHistory Reapear. Ignoring."));
                                        get_description_from_array(lot_info_spans, ref i);
                                    }
                                    else
                                    {
                                        ExhibitionHistory = get_description_from_array(lot_info_spans, ref i);
                                    }
                                    break;
                                case "note":
                                    if (CatalogueNotes != null)
                                    {
                                        SetStatus(
                                            new ParseExeption(ExeptionLevel.Warning,
                                                              "CatalogueNotes Reapear. Ignoring."));
                                        get_description_from_array(lot_info_spans, ref i);
                                    }
                                    else
                                    {
                                        CatalogueNotes = get_description_from_array(lot_info_spans, ref i);
                                    }
                                    break;
                                default:
                                    SetStatus(
                                        new ParseExeption(ExeptionLevel.Warning,
                                                          "Unhandled section: " + LotInfoLine));
                                    break;
                            }
                            break;
                        // Bold lines hold the estimate or the sold price; a line fills whichever
                        // of the two still-unset values it matches first, and each match also sets
                        // Currency, so a later sold price overrides the estimate currency. E.g.
                        // "Estimate $1,000-2,000" gives $ and 1,000-2,000; "Sold for $1,250" gives
                        // $ and 1,250.
                        case "b":
                            //is sold for or estimate
                            if (Estimate == null)
                            {
                                Match es = Regex.Match(LotInfoLine, "Estimate\\s+(?<cur>[^\\d]+)\\s*(?<pri>.*)$",
                                                       RegexOptions.IgnoreCase);
                                if (es.Success)
                                {
                                    Estimate = es.Groups["pri"].Value;
                                    Currency = es.Groups["cur"].Value;
                                    break;
                                }
                            }
                            if (Realized == null)
                            {
                                Match sold = Regex.Match(LotInfoLine, "Sold for\\s+(?<cur>[^\\d]+)\\s*(?<pri>[\\d,]+)",
                                                         RegexOptions.IgnoreCase);
                                if (sold.Success)
                                {
                                    Realized = sold.Groups["pri"].Value;
                                    Currency = sold.Groups["cur"].Value;
                                    break;
                                }
                            }

                            SetStatus(
                                new ParseExeption(ExeptionLevel.Warning,
                                                  "Unhandled section <b>: " + LotInfoLine));
                            break;
                        default:
                            SetStatus(
                                new ParseExeption(ExeptionLevel.Warning,
                                                  "Unhandled section: " + LotInfoLine));
                            break;
                    }
                }
            }

            {
                // The listing's price text is accepted when it reads Unsold with no sold price, or
                // when it contains the estimate or sold price, matched as a regex ignoring case;
                // otherwise only a warning is added.
                if (lot_price_txt_from_event_page != null)
                {
                    if (!(((lot_price_txt_from_event_page == "Unsold" && Realized == null)
                          || (Estimate != null && Regex.IsMatch(lot_price_txt_from_event_page, Estimate, RegexOptions.IgnoreCase))
                          || (Realized != null && Regex.IsMatch(lot_price_txt_from_event_page, Realized, RegexOptions.IgnoreCase)))))
                    {
                        SetStatus(
                           new ParseExeption(
                           ExeptionLevel.Warning,
                           "lot_price_txt from Event page does not match values in the Lot page."));
                    }
                }
            }

            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Compares a listing value with a lot page value loosely: an empty listing value counts as
        /// equal, and an empty lot page value as different. Otherwise both lose commas and
        /// apostrophes and are lowercased, e.g. "Artist's, (b. 1900)" becomes "artists (b. 1900)".
        /// The lot page value is then turned into a pattern by Extentions.to_regex_string and must
        /// match the listing value.
        /// </summary>
        private bool my_is_string_equal(string str_from_event_page, string str_from_lot_page)
        {
            if (string.IsNullOrEmpty(str_from_event_page))
            {
                return true;
            }
            if (string.IsNullOrEmpty(str_from_lot_page))
            {
                return string.IsNullOrEmpty(str_from_event_page);
            }
            bool is_equal = Regex.IsMatch(remove_insignificant_chars_and_to_lower(str_from_event_page),
                Extentions.to_regex_string(remove_insignificant_chars_and_to_lower(str_from_lot_page)),
                RegexOptions.IgnoreCase);
            return is_equal;
        }

        private static string remove_insignificant_chars_and_to_lower(string str)
        {
            return Regex.Replace(str, ",|'", "").ToLower();
        }

        private bool is_circa_txt(string txt)
        {
            // True for text starting with circa or ending with ca, e.g. "circa 1950" or "1950 ca";
            // used only to skip the unrecognised-phrase warning.
            return Regex.IsMatch(txt, "^circa|ca$");
        }

        /// <summary>
        /// Collects the #text pieces that follow index j, joined with newlines, and leaves j on the
        /// last one taken, so the caller's loop resumes at the next tagged piece. Returns null when
        /// the next piece is not text or no piece follows.
        /// </summary>
        private string get_description_from_array(HtmlNode[] ar, ref int j)
        {
            string NotesArray = null;
            for (; j + 1 < ar.Length; j++)
            {
                if (ar[j + 1].Name != "#text")
                {
                    return NotesArray;
                }
                if (NotesArray != null)
                {
                    NotesArray += "\n";
                }
                NotesArray += ar[j + 1].InnerText;
            }
            return NotesArray;
        }

        /// <summary>
        /// Pulls the currency (cur) and amount (pri) from a line starting with Sold for or Price
        /// Realized (with Buyer's Premium), e.g. "Sold for $1,250" gives $ and 1,250.
        /// </summary>
        public static NameValueCollection get_realized_col(string realized)
        {
            return RegexHelper.GetGroupCollection("(Sold for|Price Realized \\(with Buyer's Premium\\))\\s+(?<cur>[^\\d]+)\\s*(?<pri>[\\d,]+)",
                                                  realized,
                                                  new[] { "cur", "pri" });
        }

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
        /// Always null; condition is never read from the page.
        /// </summary>
        public string Condition
        {
            get { return null; }
        }

        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }

        /// <summary>
        /// Recomputed on every read from Measure, using the default dimension patterns.
        /// </summary>
        public Dimensions Dimension
        {
            get
            {
                return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs,
                                                       Measure);
            }
        }

        /// <summary>
        /// Returns the image inside the lot_detail_image table cell, or null when the page has
        /// none.
        /// </summary>
        public static HtmlNode get_hi_res_img_el(HtmlDocument lot_doc)
        {
            HtmlNode img = lot_doc.DocumentNode.SelectSingleNode("//div[@class='lot_detail_image']/table/tr/td/img");
            return img;
        }

        /// <summary>
        /// Handles detail crawls only, for URLs that FreemansHelper accepts as lot pages.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details
                   && FreemansHelper.IsFreemansLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Freemans Single Lot Crawling Tool"; }
        }
    }
}
