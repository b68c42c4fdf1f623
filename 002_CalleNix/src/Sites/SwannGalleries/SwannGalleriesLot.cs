/*
 * Parses one Swann Galleries lot detail page into lot fields. InternalInit fetches the page with a
 * cookie container and patches two tag sequences. It then takes the image from a lot_img element,
 * rewriting thumb URLs to full size, or falls back to the low-resolution helpers of
 * LesliehindmanLot. It reads the lot number from a Sale/Lot heading, splits the lot-general-info
 * block into cleaned lines, finds the line ending with that lot number, and reads the artist and
 * the name from the lines after it. The remaining lines are matched in turn against signed,
 * provenance, exhibition, estimate, measure, medium and realized patterns.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using CalleNix.Sites.Freemans;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace CalleNix.Sites.SwannGalleries
{
    /// <summary>
    /// http://www.swanngalleries.com/
    /// http://catalogue.swanngalleries.com/BidNow/Asp/FullCatalogue.asp?Datapage=1&SaleNo=2387&SaleLot=84
    /// http://ecatalogue.swanngalleries.com/Asp/FullCatalogue.asp?SaleNo=2242&SaleLot=324
    /// </summary>
    public class SwannGalleriesLot : ParserBase, ILotDetails, ILot
    {
        /// <summary>
        /// Set only by the event constructor, so that the lot page is fetched with the cookies of
        /// the event session; null means a fresh container per fetch.
        /// </summary>
        CookieContainer event_cookie = null;
        bool initialized_by_event = false;

        public SwannGalleriesLot()
        {
        }

        internal SwannGalleriesLot(Uri url)
        {
            this.URL = url;
        }

        /// <summary>
        /// Presets fields that are already known from an event listing. InternalInit later
        /// overwrites URL, and LotNum when the heading yields one, but keeps a preset Realized,
        /// because the realized step fills only a null Realized.
        /// </summary>
        internal SwannGalleriesLot(Uri url, CrawlType Type, string lot_num, string realized, string currency, CookieContainer cookie)
        {
            initialized_by_event = true;

            this.URL = url;
            this.LotNum = lot_num;
            this.Realized = realized;
            this.Currency = currency;
            this.event_cookie = cookie;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.URL = crawlParam.Url;
            string html;
            if (event_cookie != null)
                html = HTTPHelper.get_html_Request_with_Cookie(URL, event_cookie);
            else
            {
                CookieContainer cookie = new CookieContainer();
                html = HTTPHelper.get_html_Request_with_Cookie(URL, cookie);
            }

            // Rewrites "</b><p>" to "</b></p>" and drops "</i></u></span>" before parsing, so the
            // page's broken nesting does not distort the tree that the XPath queries below search.
            html = Regex.Replace(html, "</b><p>", "</b></p>", RegexOptions.Multiline);
            html = Regex.Replace(html, "</i></u></span>", "", RegexOptions.Multiline);

            HtmlDocument h_doc = new HtmlDocument();
            h_doc.LoadHtml(html);

            HtmlNode img_el = get_hi_res_img_el(h_doc);

            bool is_image_loaded = false;

            if (img_el != null)
            {
                string img_url = img_el.GetAttributeValue("src", null);

                if (img_url != null)
                {
                    // A "/full/" source is used as it is. A "/thumb/" source whose name ends in
                    // two non-digits before ".jpg" is mapped to full size, for example
                    // ".../thumb/84ab.jpg" becomes ".../full/84.jpg". Any other form only warns
                    // and leaves the image to the fallback.
                    if (img_url.Contains("/full/"))
                    {
                        Image = img_url;
                        is_image_loaded = true;
                    }
                    else if (img_url.Contains("/thumb/") && RegexHelper.IsMatch(img_url, @"[^\d]{2}\.jpg"))
                    {
                        img_url = img_url.Replace("/thumb/", "/full/");
                        img_url = RegexHelper.Replace(@"[^\d]{2}\.jpg", img_url, ".jpg");
                        Image = img_url;
                        is_image_loaded = true;
                    }
                    else
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "img_url has incorrect format."));
                }
            }

            if (!is_image_loaded)
            {
                // Reached when there is no lot_img element, no src, or a src in an unknown form;
                // the low-resolution image is used with a warning.
                img_el = Lesliehindman.LesliehindmanLot.get_low_res_img_el(h_doc);
                if (img_el != null)
                {
                    string img_pre_abs_path = Lesliehindman.LesliehindmanLot.get_img_pre_abs_path(img_el);
                    Image = Lesliehindman.LesliehindmanLot.get_img_url(URL, img_pre_abs_path);

                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Low Res Image url found."));
                }
                else
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not get Image url."));
                }
            }

            if (Image != null && !Image.StartsWith("http")) {
                Image = URL.Scheme + "://" + URL.Host + Image;
            }

            HtmlNode descr_el = h_doc.DocumentNode.SelectSingleNode(@"//div[@class='lot-general-info']");

                // Takes the first word after "Lot" in a div whose text has both "Sale" and "Lot",
                // so "Sale 2387 - Lot 84" gives "84".
                HtmlNode lot_title_tr = h_doc.DocumentNode.SelectSingleNode(@"//div[contains(text(), 'Sale') and contains(text(), 'Lot')]");
                if (lot_title_tr != null)
                    LotNum = RegexHelper.GetValue(@"Lot\s*(?<lot_num>\w+)", lot_title_tr.InnerText, "lot_num");

                // This check runs before the description check, so a page missing both reports the
                // lot number error.
                if (LotNum == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to retrieve LotNum. Probably because html syntax error."));
                    return;
                }

            if (descr_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve lot-general-info element."));
                return;
            }

            var descr_html = descr_el.InnerHtml.ClearHTML(true);
            // Lines break at two spaces, an asterisk, a period followed by a space, CR or LF, so
            // sentences inside one paragraph become separate lines.
            var delim = "  |\\*|\\. |\\r|\\n";
            var descr_lines = Regex.Split(descr_html, delim, RegexOptions.Multiline);
            var descr_lst = new List<string>(descr_lines);
            // Drops lines made only of whitespace or ">" and lines that start a "<p " tag. Tabs
            // are then stripped, each line is trimmed, and lines left empty are removed.
            descr_lst.RemoveAll(line => Regex.IsMatch(line, @"(^(\r|\n|\t| |>)*$)|(^<p )"));
            descr_lst = new List<string>(descr_lst.Select(line => Regex.Replace(line, "\\t", "").Trim()).Where(line => !string.IsNullOrEmpty(line)).ToArray());

            int i = 0;
            bool is_lot_num_line_found = false;

            // The title line is the one that ends with "Lot " plus the lot number, such as "...
            // Lot 84". The artist and name lines are counted from it, so with no such line nothing
            // else can be placed and parsing fails.
            for (i = 0; i < descr_lst.Count; ++i)
            {
                // title line
                if (descr_lst[i].EndsWith("Lot " + LotNum))
                {
                    is_lot_num_line_found = true;
                    break;
                }
            }

            if (!is_lot_num_line_found) {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Didn't find lot_num_line in description."));
                return;
            }

            // artist line
            i++;
            // A line opening with "(" right after the title line is skipped before the artist is
            // read. Stops with Success if the list ends before the artist.
            if (is_last_line(this, descr_lst, i)) return;
            if (descr_lst[i].StartsWith("(")) i++;
            if (is_last_line(this, descr_lst, i)) return;
            Artist = new Artists(descr_lst[i]);

            // name line
            i++;
            // The same optional "(" skip applies before the name. Running out of lines here ends
            // with Success, with Name left null.
            if (is_last_line(this, descr_lst, i)) return;
            if (descr_lst[i].StartsWith("(")) i++;
            if (is_last_line(this, descr_lst, i)) return;
            Name = descr_lst[i];
            i++;

            // Each remaining line sets at most one of provenance, exhibition, estimate, measure
            // and medium, because a match moves on with continue. Each of these fields keeps the
            // first match it gets. Signed and realized do not skip the later checks.
            for (; i < descr_lst.Count; i++)
            {
                // signed line?
                string line = descr_lst[i];

                if (RegexHelper.IsMatch(line, @"(\bsigned\b)"))
                {
                    Signed = true;
                }

                if (Provenance == null) {
                    Provenance = Lesliehindman.LesliehindmanLot.get_Provenance(line);
                    if (Provenance != null)
                        continue;
                }

                if (ExhibitionHistory == null)
                {
                    // The text after "Exhibited" with an optional colon and one space is kept, so
                    // "Exhibited: Paris" gives "Paris".
                    ExhibitionHistory = RegexHelper.GetValue(@"Exhibited:? (?<exh>.*)", line, "exh").TrimIfNotEmpty();
                    if (ExhibitionHistory != null)
                        continue;
                }

                // estimate
                if (Estimate == null)
                {
                    // The currency is the run of non-digits after "Estimate", so "Estimate
                    // $3,000-5,000" gives Currency "$" and Estimate "3000-5000". A later realized
                    // line can overwrite this Currency.
                    var estimate_col = RegexHelper.GetGroupCollection(@"Estimate\s+(?<cur>[^\d]+)\s*(?<pri>.*)$", line, "cur", "pri");
                    if (estimate_col.Count > 0)
                    {
                        Estimate = estimate_col["pri"].Trim().Replace(",", "");
                        Currency = estimate_col["cur"].Trim();

                        continue;
                    }
                }

                // measure line?
                if (Measure == null && Helpers.MediumHelper.is_measure_line(line, true))
                {
                    Measure = line;
                    continue;
                }


                // medium line?
                if (Medium == null && Helpers.MediumHelper.is_medium_line(line, true, false, true))
                {
                    Medium = line;

                    string created;
                    // A date found in the medium line is moved into Created, and the line without
                    // it becomes Medium; otherwise Medium keeps the whole line.
                    if (ParserHelper.extract_Created_from_Field(ref line, out created))
                    {
                        Medium = line;
                        Created = created;
                    }

                    continue;
                }


                // realized
                NameValueCollection realized_col = Freemans.FreemansLot.get_realized_col(line);
                if (realized_col.Count > 0)
                {
                    if (Realized == null)
                    {
                        Realized = realized_col["pri"].Replace(",", "");
                        Currency = realized_col["cur"];
                    }
                }



                // An HTML comment marker ends the scan, so lines after it are never read.
                if (line.Contains("<!--")) // "See image for different fonts and marks" etc.
                    break;
            }

            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// An index equal to the count means the list ran out before the expected line. The lot is
        /// then marked Success with a warning, and the caller must return at once.
        /// </summary>
        private static bool is_last_line(ParserBase pb, List<string> descr_lst, int i)
        {
            if (i == descr_lst.Count)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Not much info to parse..."));
                pb.SetStatus(ParseStatus.Success);
                return true;
            }
            return false;
        }

        #region ILotDetails Members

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
        public System.IO.Stream ImageStream { get; private set; }

        public string Created { get; private set; }
        public string Edition { get { return ""; } }
        public string Medium { get; private set; }
        public string Condition { get { return null; } }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        #endregion

        /// <summary>
        /// Worked out from Measure on each read, so it is empty in effect until a measure line has
        /// been found.
        /// </summary>
        public Dimensions Dimension
        {
            get
            {
                return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure);
            }
        }

        public static HtmlNode get_hi_res_img_el(HtmlDocument lot_doc)
        {
            // Only the first img whose class contains "lot_img" is used.
            HtmlNode img_el = lot_doc.DocumentNode.SelectSingleNode(@"//img[contains(@class,'lot_img')]");

            return img_el;
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam) 
        {
            // Lot pages are taken only for Details crawls, never for Results crawls.
            return crawlParam.Type == CrawlType.Details && 
                _CanParseThisURL(crawlParam.Url,SwannGalleriesHelper.site_end_url);
        }

        public static bool _CanParseThisURL(Uri URL, string site_end_url)
        {
            // The query is HTML-decoded first so "&amp;" separators split correctly. Keys are
            // looked up case-insensitively, so "SaleLot" matches "salelot". The host suffix, the
            // path ending, salelot and either refno or saleno are required.
            NameValueCollection query_collection = HttpUtility.ParseQueryString(URL.Query.HtmlDecode());

            // For example,
            // ecatalogue.swanngalleries.com/Asp/FullCatalogue.asp?SaleNo=2242&SaleLot=324 passes
            // when the host ends in site_end_url. The path is compared lower-cased, so
            // "/Asp/FullCatalogue.asp" matches.
            return URL.Host.ToLower().EndsWith(site_end_url)
                    && query_collection["salelot"] != null
                    && (query_collection["refno"] != null || query_collection["saleno"] != null)
                    && URL.AbsolutePath.ToLower().EndsWith("/asp/fullcatalogue.asp");
        }

        public override string ToolName
        {
            get { return "SwannGalleries Single Lot Crawling Tool"; }
        }
    }
}
