/*
 * Fetches an Artcurial lot page and fills in lot details. The lot number comes from the features
 * paragraph, and its absence aborts with an error. The image is taken from the gallery or, on
 * older pages, from a zoom path in the raw HTML. The description block is then split into lines:
 * the first two are the artist and title, and the rest are scanned one by one for edition, medium,
 * signature, measure, estimate, sale price, provenance and exhibition history. Most misses only
 * record warnings, and the parse still ends with Success.
 */
using System;
using System.Collections.Generic;
using System.Net;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using CalleNix;
using CalleNix.Helpers;
using System.Linq;
using CalleNix.Interfaces;
using System.IO;
using System.Collections.Specialized;
using System.Web;

namespace CalleNix.Sites.Artcurial
{
    #region ArtcurialLot
    public class ArtcurialLot : ParserBase, ILotDetails, ILot
    {
        private CookieContainer event_cookie = null;
        /// <summary>
        /// Set by the full constructor, but InternalInit never reads it; a lot made that way is
        /// parsed in full, and its constructor values can be overwritten.
        /// </summary>
        private Boolean initialized_by_event = false;

        public ArtcurialLot() { }

        internal ArtcurialLot(Uri url)
        {
            this.URL = url;
        }

        /// <summary>
        /// The Realized passed in here is compared later with the page's Sold line, which raises a
        /// warning when they differ.
        /// </summary>
        internal ArtcurialLot(Uri url, CrawlType Type, String lot_num, String realized, String currency, CookieContainer cookie)
        {
            this.initialized_by_event = true;
            this.URL = url;
            this.LotNum = lot_num;
            this.Realized = realized;
            this.Currency = currency;
            this.event_cookie = cookie;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.URL = crawlParam.Url;

            // The page is fetched with no cookie and no extra request data.
            String html_text = HTTPHelper.get_html_Request_with_Cookie(crawlParam.Url, null, null);

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html_text);

            HtmlNode div = doc.DocumentNode.SelectSingleNode("//p[@class='product-features__number']");
            if (div != null)
                this.LotNum = RegexHelper.GetValue(@"Lot\s*(?<lot_num>\w+)", div.InnerText, "lot_num");
            else
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to retrieve LotNum."));
                // Returning here skips every later field and leaves no Success status.
                return;
            }

            HtmlNode img_el = doc.DocumentNode.SelectSingleNode("//div[@class='product-visuals__list']/ul/li/img");
            if (img_el != null)
                Image = get_hi_res_img_path(this, img_el);
            else // On some old pages there is no <img>, but we can get it directly.
            {
                // A quoted '/zoom/123/456' in the page gives "123/456", which becomes the path
                // segment of the Full image URL.
                String seed = RegexHelper.GetValue(@"'/zoom/(?<p>\d+/\d+)'", html_text, "p");
                if (seed != null)
                    Image = String.Format("http://www.artcurial.com/Full/{0}.jpg", seed);
                else
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get img_el."));
            }
            div = doc.DocumentNode.SelectSingleNode("//div[contains(@class,'product-visuals__description')]");
            // The first <p> inside the description block is used when present; otherwise the whole
            // block is split.
            HtmlNode node_lot_des_p = div != null ? div.SelectSingleNode("./p") : null;
            if (node_lot_des_p != null)
                div = node_lot_des_p;

            // A block of fewer than two lines (artist and title) counts as missing.
            List<String> list = div != null ? ParserHelper.get_description_list(div) : null;
            if (list != null && list.Count >= 2)
            {
                int i = 0;
                // Artist Name
                this.Artist = new Artists(Regex.Replace(list[i], @"[\W]*(.*[^\s])\s*$", "$1"));
                i++;

                // Title
                this.Name = list[i];
                i++;

                string name = this.Name;
                string created;
                // Name and Created change only when a creation date was split out of the title.
                if(ParserHelper.extract_Created_from_Field(ref name, out created))
                {
                    this.Name = name;
                    this.Created = created;
                }

                // Track the medium chosen so far: whether it was a strong match and whether it
                // matched in translation. Together they decide whether later lines may replace it.
                Boolean has_got_medium_hq_with_medium_word = false;
                Boolean has_got_medium_hq_with_translated_medium_word = false;

                // Names the multi-line field (Provenance or ExhibitionHistory) that unrecognized
                // lines are added to; a blank line or any recognized field resets it.
                String current_field = null;

                for (; i < list.Count; i++)
                {
                    // Lines are HTML-decoded before any pattern is tested.
                    String text = list[i].HtmlDecode();

                    if (text == "")
                    {
                        current_field = null;
                        continue;
                    }
               
                    // Edition/Edition
			        Match ed_match = Regex.Match(text, String.Format("\"[^\"]*(?<ed>{0}/{0})\"", "[0-9IVXLCDMJ]+"), RegexOptions.IgnoreCase);
                    // Matches a quoted text holding N/N in digits or those letters, such as "3/8"
                    // or "IV/XX". Edition has no continue, so the same line still goes through the
                    // checks below.
                    if (ed_match.Success)
                    {
                        String ed = ed_match.Groups["ed"].Value;
                        // The first edition found is kept, and a different later one only warns.
                        if (this.Edition != null && this.Edition != ed)
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Edition already set with different value."));
                        else
                            this.Edition = ed;
                    }

                    String[] resplitted_description_lines = new String[] { text };
			        // One description line may hold several statements, so each resplit piece is
			        // tested for a medium on its own.
			        resplitted_description_lines = SplitterHelper.resplit_desc_lines(resplitted_description_lines);

                    Boolean are_there_medium_line = false;
                    foreach (String resplitted_description_line in resplitted_description_lines)
                    {
                        Boolean is_good_match;
                        Boolean is_translated;

                        // If HQ medium is already found, only seek translated medium.
                        if (!has_got_medium_hq_with_medium_word || has_got_medium_hq_with_translated_medium_word)
                            if (is_medium(resplitted_description_line, out is_good_match, out is_translated))
                            {
                                // If more than one medium is found
                                if (this.Medium != null
                                    && (!has_got_medium_hq_with_translated_medium_word || is_translated))
                                {
                                    // Trace: a weak medium followed by a strong one in the same
                                    // language is replaced; a strong one is never replaced by
                                    // another strong one. When the current medium is a translated
                                    // match and the new one is not, this block is skipped, so the
                                    // original-language line replaces it even if weaker.
                                    if (!has_got_medium_hq_with_medium_word && is_good_match) // It's a better match than the previous one and we didn't get a has_got_medium_hq_with_medium_word.
                                    { }
                                    else
                                    {
                                        // Keeps the current medium and moves on to the next piece
                                        // of the same line.
                                        continue;
                                    }
                                }

                                this.Medium = resplitted_description_line;
                                are_there_medium_line = true;

                                has_got_medium_hq_with_medium_word = is_good_match;
                                has_got_medium_hq_with_translated_medium_word = is_translated;

                                // At most one medium is taken per description line.
                                break;
                            }
                    }

                    // This test comes before the medium skip, so a medium line that mentions a
                    // signature still sets Signed. Signed is never set to false, so it stays null
                    // when nothing matches.
                    if (RegexHelper.IsMatch(text, "signed|signée"))
                    {
                        this.Signed = true;
                        current_field = null;
                        continue;
                    }
                    // A line that gave the medium is not tested for measure, estimate or price.
                    if (are_there_medium_line)
                    {
                        current_field = null;
                        continue;
                    }

                    // Measure
                    if (this.Measure == null && MediumHelper.is_measure_line(text, true))
                    {
                        // Only the first measure line is kept.
                        this.Measure = text;
                        current_field = null;
                        continue;
                    }

                    // Estimate
                    NameValueCollection estimate_res = RegexHelper.GetGroupCollection(@"Estimation\s+(?<est>[\d\s\-]*?)\s*(?<cur>\W?)\s*($|\.)", text, new String[] { "est", "cur" });
                    // "Estimation 10 000 - 15 000 €" gives est "10 000 - 15 000", stored as "10000
                    // - 15000", with cur "€"; the check expects both groups in the result.
                    if (estimate_res.Count == 2)
                    {
                        // A second estimate line is ignored with a warning.
                        if (this.Estimate != null)
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estimate already set."));
                        else
                        {
                            this.Currency = estimate_res["cur"];
                            this.Estimate = estimate_res["est"].Replace(" ", "").Replace("-", " - ").Trim();
                        }
                        current_field = null;
                        continue;
                    }

                    // Realized
                    NameValueCollection realized_res = RegexHelper.GetGroupCollection(@"Sold\s+(?<price>[\d,]+)\s+(?<cur>.*?)($|\.)", text, new String[] { "cur", "price" });
                    // "Sold 12,500 EUR" gives Realized "12500" and Currency "EUR". Currency here
                    // replaces whatever the estimate set.
                    if (realized_res.Count == 2)
                    {
                        this.Currency = realized_res["cur"];
                        String realized = realized_res["price"].Replace(",", "").Trim();
                        // The page value always wins; a differing earlier value only raises a
                        // warning.
                        if (this.Realized != null && this.Realized != realized)
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot Realized value is different than Event value."));
                        this.Realized = realized;
                        current_field = null;
                        continue;
                    }
                    // An unsold line records nothing itself; it only warns when a price is already
                    // set.
                    if (RegexHelper.IsMatch(text, "unsold"))
                    {
                        if (this.Realized != null)
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot is unsold but has Realized value."));
                        current_field = null;
                        continue;
                    }

                    String provenance = RegexHelper.GetValue(@"Provenance\s*:\s*(?<prov>.*)", text, "prov"); ;
                    // Only the first Provenance line starts the field; following unmatched lines
                    // are added to it.
                    if (this.Provenance == null && provenance != null)
                    {
                        this.Provenance = provenance;
                        current_field = "Provenance";
                        continue;
                    }

                    // Accepts labels such as "Exhibited :" or "Exposition :" at the start of a
                    // line.
                    String expo_history = RegexHelper.GetValue(@"^(exhibit\w*|Exposition\w*)\s*:\s*(?<exh>.*)", text, "exh"); ;
                    if (this.ExhibitionHistory == null && expo_history != null)
                    {
                        this.ExhibitionHistory = expo_history;
                        current_field = "ExhibitionHistory";
                        continue;
                    }
                    // Continuation lines are added with no separator, so "A" then "B" gives "AB".
                    if (current_field == "Provenance")
                        this.Provenance += text;
                    if (current_field == "ExhibitionHistory")
                        this.ExhibitionHistory += text;
			    }
            }
            else
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to retrieve Lot details."));

            // Reached after the description warning too, so a lot with only a number and image
            // still succeeds.
            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Tests a line in four tiers, strong before weak and original before translated. The first
        /// tier that matches sets the two out flags: the second is_medium_line argument becomes
        /// is_good_match and the fourth becomes is_translated.
        /// </summary>
        private static Boolean is_medium(String resplitted_description_line, out Boolean is_good_match, out Boolean is_translated)
        {
            if (MediumHelper.is_medium_line(resplitted_description_line, true, true, false))
            {
                is_good_match = true;
                is_translated = false;
                return true;
            }
            if (MediumHelper.is_medium_line(resplitted_description_line, true, true, true)) // Médium
            {

                is_good_match = true;
                is_translated = true;
                return true;
            }
            if (MediumHelper.is_medium_line(resplitted_description_line, true, false, false))
            {
                is_good_match = false;
                is_translated = false;
                return true;
            }
            if (MediumHelper.is_medium_line(resplitted_description_line, true, false, true)) // Médium
            {
                is_good_match = false;
                is_translated = true;
                return true;
			}
			is_good_match = false;
			is_translated = false;
			return false;
		}

        /// <summary>
        /// pb must be an ArtcurialLot whenever src is root-relative, because its URL supplies the
        /// scheme and host.
        /// </summary>
        public static String get_hi_res_img_path(ParserBase pb, HtmlNode img_el)
        {
            String img_url = img_el.GetAttributeValue("src", null);

            if (img_url != null && img_url.StartsWith("/"))
            {
                img_url = ((ArtcurialLot)pb).URL.Scheme + "://" + ((ArtcurialLot)pb).URL.Host + img_url;
            }

            if (img_url != null)
            {
                // Sources already under /full/ are returned unchanged.
                if (img_url.ToLower().Contains("/full/"))
                {
                    return img_url;
                }
                else if (img_url.ToLower().Contains("/thumb/") && RegexHelper.IsMatch(img_url, @"[^\d]{2}\.jpg"))
                {
                    // "/thumb/1234_s.jpg" becomes "/full/1234.jpg": the folder is swapped and the
                    // two non-digit characters before .jpg are dropped.
                    img_url = RegexHelper.Replace("/thumb/", img_url, "/full/");
                    img_url = RegexHelper.Replace(@"[^\d]{2}\.jpg", img_url, ".jpg");
                    return img_url;
                }
                else
                {
                    // Any other source is returned as found, with a warning.
                    pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get img_url in hi res."));
                    return img_url;
                }
            }
            else
                return null;
        }

        #region ILotDetails Membres

        public virtual String LotNum { get; set; }
        public virtual Uri URL { get; set; }
        public String Estimate { get; private set; }
        public String Description { get; private set; }
        public String FullDescription { get; private set; }
        public String Provenance { get; private set; }
        public Artists Artist { get; private set; }
        public String Name { get; private set; }
        public virtual String Currency { get; private set; }
        public String Measure { get; private set; }
        public virtual String Realized { get; private set; }
        public virtual Boolean IsWithdrawn { get; private set; }
        public String CatalogueNotes { get; private set; }
        public String Image { get; private set; }
        public Stream ImageStream { get; private set; }
        public String Created { get; private set; }
        public String Edition { get; private set; }
        public String Medium { get; private set; }
        /// <summary>
        /// Always null; this page parser does not read a condition report.
        /// </summary>
        public String Condition { get { return null; } }
        public String ExhibitionHistory { get; private set; }
        public Boolean? Signed { get; private set; }
        /// <summary>
        /// Recomputed from Measure on each read, with the default patterns.
        /// </summary>
        public Dimensions Dimension { get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, this.Measure); } }
        #endregion

        public override Boolean CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Lot pages are handled only for Details crawls; ArtcurialHelper decides what counts
            // as a lot page.
            return crawlParam.Type == CrawlType.Details && ArtcurialHelper.IsArtcurialLotPage(crawlParam);
        }

        public override String ToolName
        {
            get { return "Artcurial Single Lot Crawling Tool"; }
        }
    }
    #endregion
}
