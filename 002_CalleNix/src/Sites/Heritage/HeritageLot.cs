/*
 * Parses one lot detail page into the lot number, image link, price, estimate and description
 * fields. A lot built by the event arrives with its URL, number, price, currency and signed-in
 * cookies; a lot started directly gets a fresh container and signs in itself. Values read from the
 * page replace the event's values, with a warning when they differ. The image comes from a
 * separate image page, with an attribute on the main page as fallback. The description is split on
 * line breaks, and each line is given to a field by its position and content.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Net;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Helpers;
using System.IO;

namespace CalleNix.Sites.Heritage
{
    public class HeritageLot : ParserBase, ILotDetails
    {
        private CookieContainer cookies;
        /// <summary>
        /// True only for lots built by the event constructor. It decides whether the cookies are
        /// kept and whether a missing sign-in counts as an error.
        /// </summary>
        private bool initialized_by_event = false;
        public HeritageLot()
        { }

        internal HeritageLot(Uri url)
        {
            URL = url;
        }

        internal HeritageLot(Uri lot_url, CookieContainer _cookies, string lot_num, string realized, string currency)
        {
            URL = lot_url;
            cookies = _cookies;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
            initialized_by_event = true;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // The crawl URL replaces any URL given to a constructor.
            URL = crawlParam.Url;

            if (!initialized_by_event)
            {
                cookies = new CookieContainer();
            }

            string html = HTTPHelper.get_html_Request_with_Cookie(URL, cookies);
            HtmlAgilityPack.HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);


            if (!HeritageHelper.Is_SignedIn(doc))
            {
                // Lots built by the event share the event's session, so they never sign in
                // themselves.
                if (initialized_by_event)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Should be Signed-In already by Event."));
                    return;
                }
                if (!HeritageHelper.Heritage_SignIn(this, ref cookies, ref doc))
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to Sign-In."));
                    return;
                }
            }
            // Re-parses the current document's own markup, which may be a replaced document after
            // sign-in.
            html = doc.DocumentNode.OuterHtml;
            doc.LoadHtml(html);

            var span = doc.DocumentNode.SelectSingleNode("//div[@class='item-carousel']//span");
            // The lot number comes from the carousel span on the page first, then from the event's
            // value, and last from the lotIdNo query parameter when neither of the others exists.
            if (span == null && LotNum == null)
            {
                NameValueCollection query = HttpUtility.ParseQueryString(URL.Query);
                string lot_num = query["lotIdNo"];
                if (lot_num != null)
                {
                    LotNum = lot_num;
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "LotNum is extracted from the url."));
                }
                else
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get LotNum."));
            }
            else if (span != null)
            {
                // The leading '#' is dropped, e.g. "#12345" gives "12345", and this page value
                // wins over the event's.
                string lot_num = span.InnerText.Trim().TrimStart('#');
                if (LotNum != null)
                if (lot_num != LotNum) SetStatus(new ParseExeption(ExeptionLevel.Warning, "LotNum in Lot Page is not equal to Event's page LotNum."));
                LotNum = lot_num;
            }
            else if (initialized_by_event && LotNum != null)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "LotNum was not detectd in Lot Page. Using Event's page LotNum."));
            else
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "LotNum was not detectd."));

            bool success = false;
            
            // get the image url from the 'lot-image.zx' page
            try
            {
                // The image page takes the lot URL's query. For a URL with no query whose path
                // ends in "<saleNo>-<lotNo>.s", the query is rebuilt, e.g. "...-5123-1001.s" gives
                // "?saleNo=5123&lotNo=1001".
                string u = URL.Query;
                if (u == "")
                {
                    Match m = Regex.Match(URL.AbsolutePath, @"(?<saleNo>\d+)-(?<lotNo>\d+)\.s$");
                    if (m.Success)
                    {
                        u = String.Format("?saleNo={0}&lotNo={1}", m.Groups["saleNo"].Value, m.Groups["lotNo"].Value);
                    }
                }
                if (u != "")
                {
                    Uri img_url = new Uri(URL.Scheme + "://" + URL.Host + "/c/lot-image.zx" + u);
                    var img_html = HTTPHelper.get_html_Request_with_Cookie(img_url, cookies);
                    HtmlDocument img_doc = new HtmlDocument();
                    img_doc.LoadHtml(img_html);
                    HtmlNode img_medium_link_el = img_doc.DocumentNode.SelectSingleNode("//div[@id='inner']/img");
                    // A missing img node or src attribute throws here. The catch below then leaves
                    // success false, so the main-page fallback runs.
                    Image = img_medium_link_el.Attributes["src"].Value;

                    success = true;
                }
            }
            catch (Exception)
            {
            }

            if (success == false)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get img_medium_link_el."));
                // The fallback reads the data-high-image-src attribute of the image inside the
                // large-prod span.
                span = doc.DocumentNode.SelectSingleNode("//span[contains(@class, 'large-prod')]/img");
                if (span != null)
                    Image = span.Attributes["data-high-image-src"].Value;
                else
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get Image."));
            }

            // Only the first opening-bid element is read. The price may be wrapped in a
            // document.writeln('...') call whose HTML-encoded argument holds the currency and then
            // the price.
            span = doc.DocumentNode.SelectSingleNode("//strong[@class='opening-bid'][1]");
            if (span != null)
            {
                string realized_ = null, currency_ = null;
                Match m = Regex.Match(span.InnerText, @"document.writeln\(\s*\'(?<enc_price>.+)\'\s*\);");
                if (m.Success)
                {
                    string enc_price = m.Groups["enc_price"].Value.HtmlDecode();
                    m = Regex.Match(enc_price, @"^(?<cur>[^\d]+)(?<price>.+)$"); // get Currency and Realized if able
                    if (m.Success)
                    {
                        realized_ = m.Groups["price"].Value;
                        currency_ = m.Groups["cur"].Value;
                    }
                }
                // m is the last match tried, so a failure of either the writeln match or the
                // currency split falls back to splitting the element text directly.
                if (!m.Success)
                {
                    // get the opening bid from regex
                    var cur_price = RegexHelper.GetGroupCollection(@"^(?<cur>[^\d]+)(?<price>[\d,\.]+)", span.InnerText, "cur", "price");
                    if (cur_price.Count == 2)
                    {
                        realized_ = cur_price["price"];
                        currency_ = cur_price["cur"];
                    }
                    else
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to Extract Realized."));
                }

                // Commas are ignored when comparing with the event's price, so "1,250" and "1250"
                // agree. Whenever a page value was found, it replaces the event's.
                if (Realized != null && realized_ != null && (Realized.Replace(",", "") != realized_.Replace(",", "") || Currency != currency_))
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot Realized Price does not match the value extracted from Event."));

                if (realized_ != null)
                {
                    Realized = realized_;
                    Currency = currency_;
                }
            }

            var description_div = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'description-block')]");
            // The empty array lets the loop below run zero times when the description block is
            // missing.
            string[] description_lines_ar = new string[0];
            if (description_div == null)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get description_div."));
            else
                description_lines_ar = get_description_lines_ar(description_div);

#region Description Lines Extraction
            // Each line fills at most one field, tried in this order: artist, name, medium,
            // measure, signed flag, labels and estimate. Artist and name are assigned purely by
            // position.
            for(int i = 0; i < description_lines_ar.Length; i++)
            {
                string curr_line = Regex.Replace(description_lines_ar[i], @"\s+", " "); // replace all kinds whitespace characters with a single Space
                
                if (i == 0) // some lots contain word "Description" in the start of description div
                {
                    // The \s+ in the pattern means a line that is only "Description" survives this
                    // replace and is skipped below.
                    curr_line = Regex.Replace(curr_line, @"^Description\s+", ""); // above replaced all \h\v\s\t new lines etc with ' ', so this regex is OK
                }
                
                if (i == 0 && curr_line == "Description")
                    continue;
                
                // If the Artists built from a line has no FullSourceName, the next line is tried
                // as the artist again.
                if (Artist == null || Artist.FullSourceName == null)
                {
                    Artist = new Artists(curr_line);
                    continue;
                }
                if (Name == null)
                {
                    Name = curr_line;

                    //and also extract date val out of it if there
                    string name_ = Name;
                    string created_;
                    // When the helper reports a date, Created takes it and Name takes the name the
                    // helper returned through ref.
                    if (ParserHelper.extract_Created_from_Field(ref name_, out created_, null))
                    {
                        Created = created_;
                        Name = name_;
                    }
                    continue;
                }
                if (Medium == null && MediumHelper.is_medium_line(curr_line, true, false, true))
                {
                    Medium = curr_line;
                    continue;
                }
                if (Measure == null && MediumHelper.is_measure_line(curr_line, true))
                {
                    Measure = curr_line;
                    continue;
                }


                // Any line containing the word "signed" sets Signed to true; otherwise Signed
                // stays null rather than false.
                if (RegexHelper.IsMatch(curr_line, @"\bsigned\b"))
                {
                    Signed = true;
                    continue;
                }

#region Look for specific labels
                // Labels must match the whole whitespace-collapsed line exactly, colon included.
                switch (curr_line)
                {
                    case "PROVENANCE:":
                        // A label's value is the next non-empty line; ++i consumes it so it is not
                        // parsed again. A label on the last line has no value.
                        if (i + 1 < description_lines_ar.Length)
                            Provenance = description_lines_ar[++i].Trim();
                        continue;
                    case "Condition Report:":
                    case "Condition Report*:":
                        if (i + 1 < description_lines_ar.Length)
                            Condition = description_lines_ar[++i].Trim();
                        continue;

                    // Only the label line itself is skipped. A value on the following line is
                    // still parsed as an ordinary line.
                    case "LITERATURE:":
                    case "NOTE:":
                    case "Treatment Report:":
                    case "Service and Handling Description:":
                        //Other Known Lebals&patterns, Not Interested, just continue in order to seek extractable data
                        continue;
                }
#endregion
                
                NameValueCollection est_sig = null;
                // The estimate currency is one non-word character after "Estimate:". For example,
                // "Estimate: $1,000-2,000" gives cur "$" and, after the currency, commas and edge
                // dots are removed, Estimate "1000-2000". It also overwrites Currency.
                est_sig = RegexHelper.GetGroupCollection(@"Estimate:\s+(?<est>(?<cur>\W).*)", curr_line, "est", "cur");
                if (est_sig["est"] != null)
                {
                    // Only the first estimate line is kept.
                    if (Estimate != null)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estiamte already set. Ignoring."));
                    else
                    {
                        Estimate = est_sig["est"].Replace(est_sig["cur"], "").Replace(",", "").Trim('.');
                        Currency = est_sig["cur"];
                    }
                }
            }
#endregion

            SetStatus(ParseStatus.Success);
        }

        private static string[] get_description_lines_ar(HtmlNode description_div)
        {
            // Lines are split on literal "<br>" tags, then decoded, stripped to text and trimmed,
            // and empty lines are dropped, so line indexes count only non-empty lines.
            return Regex.Split(description_div.InnerHtml, "<br>").Select(s => s.HtmlDecode().HtmlToText().Trim()).Where(s => s != "").ToArray(); // not a great solution because if <br> were inside of descriptionText it cutoffs..
        }

        #region ILotDetails & ILot Members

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
        /// <summary>
        /// Always empty; the page parse never reads an edition.
        /// </summary>
        public string Edition { get { return ""; } }
        public string Medium { get; private set; }
        public string Condition { get; private set; }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        public Dimensions Dimension
        {
            get
            {
                // Hyphens become spaces before dimension parsing, e.g. "10 x 8-1/2 in." is parsed
                // as "10 x 8 1/2 in.".
                if (String.IsNullOrEmpty(Measure)) return null;
                return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure.Replace("-", " "));
            }
        }
        #endregion

        #region IParser Members
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Details && HeritageHelper.IsHeritageLotPage(crawlParam));
        }

        public override string ToolName
        {
            get { return "Heritage Single Lot Crawling Tool"; }
        } 
        #endregion
    }
}
