/*
 * Scrapes one auction lot detail page into the ILot/ILotDetails properties. InternalInit forces
 * two query values, downloads the page, parses it with HtmlAgilityPack and reads lot number,
 * image, artist and title, prices, description fields, notes, provenance, condition and withdrawal
 * state, reporting problems through SetStatus instead of throwing. A lot can also be built from an
 * event page; those values are then only compared with the page, except for a withdrawn lot whose
 * page has no lot number. Description parsing runs two passes in a fixed order:
 * parse_description_new walks the description's child nodes, then parse_description_old re-derives
 * fields with helper regexes, reconciles them with the first pass and fills missing prices from
 * the print-page values.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Match = System.Text.RegularExpressions.Match;
using Regex = System.Text.RegularExpressions.Regex;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;

namespace CalleNix.Sites.Christies
{
    /// <summary>
    /// Parser for a single lot page. It has two entry paths: the parameterless constructor for a
    /// URL crawl, where print values are fetched through the sale landing link, and the event
    /// constructor, which supplies expected values and print values up front.
    /// </summary>
    public class ChristiesLot : ParserBase, ILotDetails, ILot
    {
        /// <summary>
        /// print.vals values that were detected on the print page
        /// </summary>
        private ChristiesEvent.print_vals lot_print_values;
        /// <summary>
        /// Raw backing value for Created. It is stored as set, and the Created getter normalises it
        /// on each read.
        /// </summary>
        private string created;

        /// <summary>
        /// Description Can be parsed Either from Lot Page, or from Event Page
        /// </summary>
        private bool initialized_by_event = false;
        /// <summary>
        /// Values handed over by the event constructor. InternalInit uses them as the lot's data
        /// only when the page has no lot number and the event marked the lot withdrawn; otherwise
        /// they serve only for mismatch warnings.
        /// </summary>
        private string from_event_lot_name = null;
        public string from_event_lot_artist = null;
        public bool from_event_lot_isWithdrawn = false;
        public string from_event_lot_realized = null;
        private ChristiesEvent.print_vals from_event_lot_print_values = null;
        /// <summary>
        /// Text of the "Post Lot Text" section, assigned in the otherInfo loop of InternalInit and
        /// read by parse_description_old.
        /// </summary>
        private string post_lot_text_dsc = null;
        /// <summary>
        /// Text of the "Saleroom Notice" section, assigned in the otherInfo loop and read by
        /// parse_description_old as a last source for Created.
        /// </summary>
        private string saleroom_notice_dsc = null;

        /// <summary>
        /// Leaves initialized_by_event false, so InternalInit looks for the sale landing link to
        /// get print-page values itself.
        /// </summary>
        public ChristiesLot() { }
        /// <summary>
        /// Used when an event page already listed the lot. LotNum is preset here so InternalInit
        /// can compare it with the number shown on the lot page.
        /// </summary>
        public ChristiesLot(string url, string lot_num, string name, string artist, bool isWithdrawn, string realized, ChristiesEvent.print_vals lot_print_values)
        {
            this.initialized_by_event = true;
            // new Uri throws UriFormatException for a relative or malformed url, so the event
            // caller must pass an absolute address.
            this.URL = new Uri(url);
            this.LotNum = lot_num;

            this.from_event_lot_name = name;
            this.from_event_lot_artist = artist;
            this.from_event_lot_isWithdrawn = isWithdrawn;
            this.from_event_lot_realized = realized;
            this.from_event_lot_print_values = lot_print_values;
        }

        /// <summary>
        /// Entry point for parsing. It takes the URL from crawlParam and rewrites it, so URL
        /// afterwards holds the rewritten address, not the one passed in.
        /// </summary>
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;
            var QS = HttpUtility.ParseQueryString(URL.Query);
            // Setting through the NameValueCollection indexer replaces any existing value for the
            // key, so the request always carries exactly these values.
            QS["lid"] = "1";
            QS["sc_lang"] = "en";

            URL = HTTPHelper.set_URL_Query(URL, QS);

            // Synchronous download. The raw HTML string is kept in htm because the sale landing
            // link below is searched with a regex over the raw text, not over the DOM.
            var htm = URL.CreateRequest().GetHttpResponse().Response;

            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(htm);

            // Whether this heading exists decides between the short withdrawn-lot path and full
            // parsing.
            HtmlNode lot_number_el = htmlDoc.DocumentNode.SelectSingleNode("//h6[@id='lotNumber']");
            if (lot_number_el == null)
            {
                // With no lot number on the page, the lot is accepted only if the event already
                // reported it withdrawn. Name, artist and withdrawn flag are then copied from the
                // event. Realized and print values are dropped with a warning.
                if (from_event_lot_isWithdrawn)
                {
                    this.Name = from_event_lot_name;
                    this.Artist = new Artists(from_event_lot_artist);
                    this.IsWithdrawn = from_event_lot_isWithdrawn;
                    if (from_event_lot_realized != null || from_event_lot_print_values != null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized price and/or print_values from Event page are ignored."));
                    }
                    SetStatus(ParseStatus.Success);
                }
                else SetStatus(new ParseExeption(ExeptionLevel.Error, "lot_number_el Not Found. Aborting."));
            }
            else
            {
                // The lot number is everything after "Lot" and whitespace. For the heading text
                // "Lot 12A", the group is "12A", and Trim removes any trailing whitespace.
                var m = Regex.Match(lot_number_el.InnerText, @"Lot\s+(?<lot_num>.+)");
                if (!m.Success)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to parse lot_number_el. Aborting."));
                }
                else
                {
                    string lot_num = m.Groups["lot_num"].Value.Trim();
                    // A mismatch with the event's number is logged as an Error, but parsing goes
                    // on and the page's number overwrites LotNum.
                    if (initialized_by_event && lot_num != this.LotNum)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "LotNum != from_event_lot_num. Ignoring."));
                    }
                    this.LotNum = lot_num;

                    if (initialized_by_event)
                    {
                        // Reuses the event's print values, so no print page is fetched for
                        // event-built lots.
                        this.lot_print_values = this.from_event_lot_print_values;
                    }
                    else
                    {
                        // The sale id is taken up to the first '&' or ';' after intSaleID=. The
                        // print-page table is then indexed by the lot number just read from the
                        // page. When no such link exists, lot_print_values stays null, and
                        // get_prices_from_print_page later returns all nulls.
                        m = Regex.Match(htm, @"<a href=""http://www.christies.com/SaleLanding/index.aspx\?intSaleID=(?<intsaleid>[^&;]+)[&;]", RegexOptions.IgnoreCase);
                        if (m.Success)
                        {
                            var print_ht = ChristiesEvent.parse_event_print_page(this, m.Groups["intsaleid"].Value);
                            this.lot_print_values = (ChristiesEvent.print_vals)print_ht[this.LotNum];
                        }
                    }
                    // When the main image element is missing, the href of the first box-link
                    // anchor is used as Image instead.
                    var lot_image = htmlDoc.DocumentNode.SelectSingleNode("//img[@id='imgLotImage']");
                    if (lot_image == null)
                    {
                        HtmlNode no_image_a = htmlDoc.DocumentNode.SelectSingleNode("//li[contains(@class,'box-link')]/a");
                        if (no_image_a != null)
                        {
                            this.Image = no_image_a.Attributes["href"].Value;
                        }
                        else
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "lot_img_el Not Found. Ignoring."));
                        }
                    }
                    else
                    {
                        string tmb = lot_image.Attributes["src"].Value;
                        if (string.IsNullOrEmpty(tmb))
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "lot_img_el src is Empty. Ignoring."));
                        }
                        else
                        {
                            // Sources already ending in x.jpg or g.jpg are kept as they are.
                            // Otherwise r.jpg is rewritten to x.jpg and h.jpg to g.jpg. For
                            // example, ".../abc_r.jpg" becomes ".../abc_x.jpg".
                            if (Regex.IsMatch(tmb, "[xg]\\.jpg$"))
                            {
                                Image = tmb;
                            }
                            else
                            {
                                string imgUrl = RegexHelper.Replace(@"r\.jpg", tmb, "x.jpg");
                                imgUrl = RegexHelper.Replace(@"h\.jpg", imgUrl, "g.jpg");

                                // If neither substitution changed the URL and it is not the
                                // placeholder image, a warning is logged, but the unchanged URL is
                                // still used.
                                if (!is_no_image(tmb) && imgUrl == tmb)
                                {
                                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get HiRes Image."));
                                }

                                Image = imgUrl;
                            }

                            // The site's placeholder image is turned into null, so no image is
                            // reported rather than a stock picture.
                            if (is_no_image(Image))
                            {
                                Image = null;
                            }
                        }
                    }

                    // The primary title is read as the artist and the secondary title as the lot
                    // name. When the primary title is missing or empty, the secondary title
                    // becomes the Artist instead and Name is left unset.
                    var first_title_el = htmlDoc.DocumentNode.SelectSingleNode(@"//*[@id='main_center_0_lblLotPrimaryTitle']");
                    bool no_artist = first_title_el == null || first_title_el.InnerText == "";
                    if (no_artist)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "expected first_title_el (as Artist) Not Found. Ignoring."));
                    }
                    else
                    {
                        this.Artist = new Artists(first_title_el.InnerText.Trim());
                    }

                    var sec_title_el = htmlDoc.DocumentNode.SelectSingleNode("//h2[@id='main_center_0_lblLotSecondaryTitle']");
                    if (sec_title_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "sec_title_el Not Found. Ignoring."));
                    }
                    else
                    {
                        if (no_artist)
                        {
                            this.Artist = new Artists(sec_title_el.InnerText.Trim());
                        }
                        else
                        {
                            this.Name = sec_title_el.InnerText.Trim();
                        }
                    }

                    // Both realised and estimated price labels are collected. If neither exists,
                    // the only other outcome checked is an explicit withdrawn paragraph.
                    var price_span_ar = htmlDoc.DocumentNode.SelectNodes("//*[@id='main_center_0_lblPriceRealizedPrimary' or @id='main_center_0_lblPriceEstimatedPrimary']");
                    if (price_span_ar == null)
                    {
                        if (htmlDoc.DocumentNode.SelectSingleNode(@"//p[text()='This lot has been withdrawn']") != null)
                        {
                            IsWithdrawn = true;
                        }
                        else
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Prices might be missed."));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < price_span_ar.Count; i++)
                        {
                            var p = price_span_ar[i];
                            if (p == null || p.InnerText.Trim() == "")
                            {
                                continue;
                            }

                            // A matched span is replaced by its parent, so the container's
                            // children can be searched for the label/value pair.
                            if (p.Name.ToLower() != "div")
                            {
                                p = p.ParentNode;
                            }

                            // Only non-empty span, p or div/p children are kept. The code expects
                            // exactly two: a label (index 0) and a value (index 1).
                            HtmlNodeCollection price_nodes = p.SelectNodes(@"./span | ./p | ./div/p");
                            var price_span_ar_2 = price_nodes == null ? null : price_nodes
                                .Where(s => s.InnerText != "")
                                .ToArray();

                            // An "Estimate On Request" label carries no figures, so this price
                            // block is skipped without a status.
                            if (price_span_ar_2 != null && price_span_ar_2.Length > 0 && price_span_ar_2[0].InnerText.Trim() == "Estimate On Request")
                            {
                                continue;
                            }

                            if (price_span_ar_2 == null || price_span_ar_2.Length != 2)
                            {
                                SetStatus(new ParseExeption(ExeptionLevel.Error, "price_span_ar.Count != 2. Please Contact the Programmer."));
                                continue;
                            }

                            string pn = price_span_ar_2[0].InnerText.Trim();
                            string pv = price_span_ar_2[1].InnerText;
                            // A stand-alone "USD" token is replaced by "$" before matching, so
                            // "USD 1,000" becomes "$ 1,000".
                            pv = Regex.Replace(pv, @"(?<=\b)USD(?=\b)", "$", RegexOptions.IgnoreCase);

                            // If the value does not match, the secondary realised-price div is
                            // tried instead. When that also fails, the block is skipped with a
                            // warning.
                            m = ChristiesEvent.match_price_val(pv);
                            if (!m.Success)
                            {
                                HtmlNode priceRealizedSecondary = htmlDoc.DocumentNode.SelectSingleNode(@"//div[@id='main_center_0_lblPriceRealizedSecondary']");
                                if (priceRealizedSecondary != null)
                                {
                                    m = ChristiesEvent.match_price_val(priceRealizedSecondary.InnerText);
                                }
                                if (!m.Success)
                                {
                                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to parse price_val. Ignoring."));
                                    continue;
                                }
                            }

                            // Currency is overwritten by each price block parsed, so the last one
                            // processed decides it.
                            this.Currency = m.Groups["cur"].Value;
                            string pr = m.Groups["price"].Value.Trim();

                            // Compared in lower case. For an estimate, the currency text is
                            // removed and whitespace runs collapse to one space. For example, if
                            // pr were "$10,000 -  $15,000" with Currency "$", Estimate becomes
                            // "10,000 - 15,000".
                            switch (pn.ToLower())
                            {
                                case "price realised":
                                    Realized = pr;
                                    break;

                                case "estimate":
                                    Estimate = Regex.Replace(pr.Replace(Currency, ""), @"\s+", " ").Trim();
                                    break;

                                default:
                                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Unrecognized Price Type. Ignoring."));
                                    break;
                            }
                        }
                    }

                    var description_el = htmlDoc.DocumentNode.SelectSingleNode("//span[@id='main_center_0_lblLotDescription']");
                    if (description_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "lot_description_el Not Found. Ignoring."));
                    }
                    else
                    {
                        // Order matters. parse_description_old compares its Medium and Measure
                        // with what parse_description_new set, and it reads the
                        // found_eng_paragraph flag left by the first pass.
                        parse_description_new(description_el);
                        this.parse_description_old(description_el);
                    }

                    var catalogue_note_el = htmlDoc.DocumentNode.SelectSingleNode("//div[@id='lotNotes']");
                    if (catalogue_note_el != null)
                    {
                        this.CatalogueNotes = catalogue_note_el.InnerText.Trim();
                    }

                    // Each strong title's content is the element that follows the title's parent
                    // paragraph. Special Notice, Pre-Lot Text and Literature sections are
                    // recognised but deliberately not stored.
                    HtmlNodeCollection provenance_exhibition_titles_ar = htmlDoc.DocumentNode.SelectNodes("//div[@id='otherInfo' or contains(@class,'lotDetails')]/div/p/strong");
                    if (provenance_exhibition_titles_ar != null)
                    {
                        foreach (HtmlNode title in provenance_exhibition_titles_ar)
                        {
                            HtmlNode content_node = title.SelectSingleNode("../following-sibling::*");
                            if (content_node == null)
                            {
                                SetStatus(new ParseExeption(ExeptionLevel.Error, "otherInfo_content_el Not Found. Ignoring."));
                                continue;
                            }
                            string otherInfo_content = content_node.InnerText.Trim();

                            switch (title.InnerText.Trim())
                            {
                                case "Special Notice":
                                case "Pre-Lot Text":
                                case "Literature":
                                    break;

                                case "Post Lot Text":
                                    post_lot_text_dsc = otherInfo_content;
                                    break;

                                case "Saleroom Notice":
                                    saleroom_notice_dsc = otherInfo_content;
                                    break;

                                case "Provenance":
                                    this.Provenance = otherInfo_content;
                                    break;

                                case "Exhibited":
                                    this.ExhibitionHistory = otherInfo_content;
                                    break;

                                default:
                                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Unrecognized otherInfo_title. Ignoring."));
                                    break;
                            }
                        }
                    }

                    // Condition comes from the value attribute of an input element. It is
                    // HTML-decoded first and then stripped of tags.
                    var lot_condition_attr = htmlDoc.DocumentNode.SelectSingleNode(@"//input[@id='main_center_0_lblLotCondition']");
                    if (lot_condition_attr != null)
                    {
                        var lot_condition = lot_condition_attr.Attributes["value"];
                        if (lot_condition != null)
                        {
                            Condition = Extentions.HtmlToText(Extentions.HtmlDecode(lot_condition.Value)).Trim();
                        }
                    }

                    // A case-insensitive phrase check in the additional-label block can also set
                    // IsWithdrawn. The flag is only ever set to true here.
                    var lot_addition_detail = htmlDoc.DocumentNode.SelectSingleNode("//div[@id='main_center_0_lblAdditionalLabelValue']");
                    if (lot_addition_detail != null)
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(lot_addition_detail.InnerText, @"This lot has been withdrawn", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        {
                            IsWithdrawn = true;
                        }
                    }

                    // Cross-checks page data against the event data. Every mismatch is only a
                    // warning, and the page values are kept.
                    if (initialized_by_event)
                    {
                        // The name check is skipped when both names are null or empty. Otherwise
                        // they must be close at a 0.9 threshold.
                        if ((!string.IsNullOrEmpty(Name) || !string.IsNullOrEmpty(from_event_lot_name)) && !CompareHelper.strings_are_close(Name, from_event_lot_name, 0.9))
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Name != from_event_lot_name. Ignoring."));
                        }
                        if (!CompareHelper.strings_are_close(get_artist(), from_event_lot_artist, 0.9))
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Artist != from_event_lot_artist. Ignoring."));
                        }
                        // The event realised text is expected in the form currency, space, amount.
                        // For example, Currency "$" and Realized "12,500" give "$ 12,500". The
                        // check is skipped when both sides are null.
                        if ((Realized != null || from_event_lot_realized != null) && Currency + " " + Realized != from_event_lot_realized)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized != from_event_lot_realized. Ignoring."));
                        }
                        if (IsWithdrawn != from_event_lot_isWithdrawn)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "IsWithdrawn != from_event_lot_weithdrawn. Ignoring."));
                        }
                    }

                    // Accordion headers are processed in turn. Only "literature and exhibited"
                    // yields data: the lblExhibited paragraph three levels up. Lot essay and other
                    // information headers are ignored without a status.
                    HtmlNodeCollection additional_details_ar = htmlDoc.DocumentNode.SelectNodes("//li//div[@class='accordion']//h4[@class='title']");
                    if (additional_details_ar != null)
                    {
                        foreach (var details_header in additional_details_ar)
                        {
                            string header_str = details_header.InnerText.Trim();
                            switch (header_str.ToLower())
                            {
                                case "literature and exhibited":
                                    var litEx_node = details_header.SelectSingleNode(@"../../..//p[@id='main_center_0_lblExhibited']");
                                    if (litEx_node == null)
                                    {
                                        var lit_node = details_header.SelectSingleNode(@"../../..//p[@id='main_center_0_lblLiterature']");
                                        if (lit_node == null)
                                        {
                                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "might missed ExhibitionHistory."));
                                        }
                                    }
                                    else
                                    {
                                        // An ExhibitionHistory already taken from the otherInfo
                                        // "Exhibited" section is overwritten here after a warning.
                                        if (ExhibitionHistory != null)
                                        {
                                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "ExhibitionHistory found already."));
                                        }
                                        ExhibitionHistory = Extentions.HtmlDecode(litEx_node.InnerText).Trim();
                                    }
                                    break;

                                case "lot essay":
                                case "other information":
                                    break;

                                default:
                                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpedted additional_details_header_str: " + header_str));
                                    break;
                            }
                        }
                    }

                    // Final status for the full-parse path, set after all earlier warnings and
                    // errors have been recorded.
                    SetStatus(ParseStatus.Success);
                }
            }
        }

        /// <summary>
        /// Detects the site's placeholder image by file-name suffix only.
        /// </summary>
        private static bool is_no_image(string imgUrl)
        {
            return imgUrl.EndsWith("no-image-340.jpg");
        }

        /// <summary>
        /// Instance flag set once a later description line starting with "signed" is found. It
        /// persists for the rest of the parse, and parse_description_old reads it to decide whether
        /// its Medium may overwrite the first pass.
        /// </summary>
        private bool found_eng_paragraph = false;
        /// <summary>
        /// First description pass. It walks the filtered child nodes, merging inline continuations
        /// into one logical line. The first line is checked against the artist, and a parenthesised
        /// second line may lengthen the artist name. Each later line is then tried for signed/dated
        /// keywords, Created, Edition, Medium and Measure.
        /// </summary>
        private void parse_description_new(HtmlNode desc_el)
        {
            FullDescription = desc_el.InnerText;
            string[] desc_ar = get_desc_InnerText_ar(desc_el);
            HtmlNode[] desc_node_ar = get_desc_HtmlNode_ar(desc_el);
            Match m;

            string italic_txt = null;
            // line_count indexes non-empty logical lines from 0. measure_line_num holds the
            // line_count of the last measure line, so consecutive measure lines can be joined.
            int line_count = -1;
            int measure_line_num = -1;
            for (int i = 0; i < desc_node_ar.Length; i++)
            {
                var node = desc_node_ar[i];
                string node_name = node.Name;
                string node_html = node.InnerHtml.Trim();

                if (node_html == "")
                {
                    continue;
                }

                line_count++;
                {
                    int next = i + 1;
                    // Unless the line ends with a comma, following inline nodes (span, i, sup,
                    // conjunction, #text) are appended with a space. When the node right after the
                    // start is #text, merging stops after the first non-empty append. For example,
                    // an i node "Untitled" followed by #text "1960" gives "Untitled 1960".
                    if (last_chars(node_html) != "," && next < desc_node_ar.Length && Regex.IsMatch(desc_node_ar[next].Name, @"^(span|i|sup|conjunction|#text)$"))
                    {
                        i = next;
                        while (i < desc_node_ar.Length && Regex.IsMatch(desc_node_ar[i].Name, @"^(span|i|#text|sup|conjunction)$"))
                        {
                            string str = desc_node_ar[i].InnerHtml.Trim();
                            if (str == "")
                            {
                            }
                            else
                            {
                                node_html += " " + str;
                                if (desc_node_ar[next].Name == "#text")
                                {
                                    break;
                                }
                            }

                            i++;
                        }
                    }
                }

                // The first logical line should be a text node matching the artist. If it is, it
                // is consumed by continue whether or not it matches. If it is not a text node, a
                // warning is logged and the line falls through to normal handling.
                if (line_count == 0)
                {
                    if (node_name != "#text")
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Expecting desc_el first line to be the Artist. Ignoring."));
                    }
                    else
                    {
                        string artist_name = get_artist();
                        if (!CompareHelper.strings_are_close(artist_name, node_html))
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Artist.FullSourceName != desc_first_el_html. Ignoring."));
                            continue;
                        }
                        continue;
                    }
                }

                // Only #text and i nodes get past this switch; every other case ends in continue.
                // So italic_txt_dec is always set when Edition is computed below.
                string italic_txt_dec = null;
                switch (node_name.ToLower())
                {
                    case "br":
                        continue;

                    case "#text":
                    case "i":
                        italic_txt_dec = Extentions.HtmlDecode(node_html).Trim();
                        if (italic_txt == null)
                        {
                            m = Regex.Match(italic_txt_dec, @"^\((?<in_par>.+)\)$");
                            // On the second logical line, text fully wrapped in parentheses is
                            // treated as an alternative artist form. It replaces Artist only when
                            // it is close at 0.9 and longer. Either way the line gets no further
                            // processing.
                            if (((line_count == 1)) && m.Success)
                            {
                                string artist_in_par = m.Groups["in_par"].Value;
                                string cur_art = get_artist();
                                if (CompareHelper.strings_are_close(cur_art, artist_in_par, 0.9) && cur_art.Length < artist_in_par.Length)
                                {
                                    Artist = new Artists(artist_in_par);
                                }
                                continue;
                            }
                            else
                            {
                                // italic_txt keeps only the first qualifying text, because it is
                                // assigned only while still null.
                                italic_txt = italic_txt_dec;
                            }
                        }
                        break;

                    case "span":
                        // A span that resembles the artist name (threshold 0.8) is skipped
                        // silently. Any other span is skipped with a warning.
                        if (Artist != null && CompareHelper.strings_are_close(Artist.FullSourceName, node_html, 0.8))
                        {
                            continue;
                        }
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("Unrecognized desc_el_name ({0}) desc_el_html = {1}. Ignoring.", node_name, node_html)));
                        continue;

                    case "b":
                        // A bold node whose whole content is a left single quotation mark is
                        // skipped silently.
                        if (node_html == Extentions.HtmlDecode("&lsquo;"))
                        {
                            continue;
                        }
                        else
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("Unrecognized desc_el_name ({0}) desc_el_html = {1}. Ignoring.", node_name, node_html)));
                            continue;
                        }

                    default:
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("Unrecognized desc_el_name ({0}) desc_el_html = {1}. Ignoring.", node_name, node_html)));
                        continue;
                }

                // Matches English, German, French and Italian signed/dated words. If no English
                // paragraph has been found yet, the code scans ahead for a node whose text begins
                // with "signed". If one is found, i is set to j-1 so the loop's increment lands on
                // it, and the current line is skipped entirely; otherwise Signed is set.
                if (RegexHelper.IsMatch(node_html, @"((\b(signed|signiert|signé|firmato)\b)|(\b(dated|datiert|daté|datato)\b))"))
                {
                    if (!found_eng_paragraph)
                    {
                        for (int j = i + 1; j < desc_node_ar.Length && !found_eng_paragraph; j++)
                        {
                            if (Regex.IsMatch(desc_node_ar[j].InnerText.Trim(), @"^signed\b"
                            , RegexOptions.IgnoreCase))
                            {
                                i = j - 1;
                                found_eng_paragraph = true;
                                break;
                            }
                        }
                        if (found_eng_paragraph)
                        {
                            continue;
                        }
                    }

                    Signed = true;
                }

                // Created, Edition and Medium each take their value from the first line that
                // yields one. They are not recomputed once filled.
                if (string.IsNullOrEmpty(Created))
                {
                    string _Created;
                    if ((_Created = CreatedHelper.get_Created_form_Description_string(node_html, this, false)) != null)
                    {
                        Created = _Created;
                    }
                }
                if (string.IsNullOrEmpty(Edition))
                {
                    Edition = EditionHelper._get_Edition(this, italic_txt_dec);
                }
                if (Medium == null)
                {
                    // The line is split on commas into trimmed non-empty parts. A line that yields
                    // a medium is consumed and never tested as a measure line.
                    string[] desc_ar_new = node_html.Split(',')
                        .Select(s => s.Trim())
                        .Where(s => s != "")
                        .ToArray();
                    string medium_str = MediumHelper.get_medium_from_description(desc_ar_new, false, Name + (Artist == null ? "" : "\\n" + Artist.FullSourceName));
                    if (!string.IsNullOrEmpty(medium_str))
                    {
                        Medium = medium_str;
                        continue;
                    }
                }

                bool is_new_measure = measure_line_num == line_count - 1;
                if (Measure == null || is_new_measure)
                {
                    if (!MediumHelper.is_measure_line(node_html, true))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Expecting desc_measure_line. Ignoring."));
                    }
                    else
                    {
                        Measure = (is_new_measure ? Measure + "\n" : "") + node_html;
                        measure_line_num = line_count;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Second description pass using helper regexes. An empty description throws a plain
        /// Exception, which propagates out of InternalInit.
        /// </summary>
        private void parse_description_old(HtmlNode desc_el)
        {
            string desc_str = desc_el.InnerText.Trim();

            if (desc_str == "")
            {
                throw new Exception();
            }

            FullDescription = desc_str;

            string[] desc_ar = get_description_array(this, desc_str);

            ILotFields ilfsl = new ChristiesHelperRegFields();

            // If a date can be pulled out of Name, it is prepended to any existing Created and
            // Name is stored without it. For example, an extracted "1960" and an existing "circa
            // 1955" give "1960, circa 1955".
            string name_tmp = Name;
            string created_tmp;
            if (ParserHelper.extract_Created_from_Field(ref name_tmp, out created_tmp, this))
            {
                Created = created_tmp + (string.IsNullOrEmpty(Created) ? "" : ", " + Created);
                Name = name_tmp;
            }
            else if (!string.IsNullOrEmpty(Created))
            {
                Created = CreatedHelper.remove_preceding_keyword_if_needed(new List<string> { Created });
            }

            // Fallback sources for Created, in order: the description split into fields, then the
            // saleroom notice. get_description_array returns null for a null or empty notice.
            if (Created == null)
            {
                Created = ilfsl.get_Created(this, desc_ar);
            }
            string txt;
            if (Created == null)
            {
                var notice_desc_ar = get_description_array(this, saleroom_notice_dsc);
                Created = ilfsl.get_Created(this, notice_desc_ar);
            }

            // Medium is re-derived from the decoded description plus a newline and
            // post_lot_text_dsc. The old result is used when the first pass found none. It
            // replaces a differing first-pass value only when it is non-null and no English
            // paragraph was found.
            desc_str = Extentions.HtmlDecode(desc_str) + "\n" + post_lot_text_dsc;
            desc_str = fix_invalid_Html(desc_str);
            desc_ar = get_description_array(this, desc_str);
            txt = ilfsl.get_Medium(desc_ar, Name + (Artist == null ? "" : "\\n" + Artist.FullSourceName), desc_str);
            if (Medium != txt)
            {
                if (Medium == null)
                {
                    Medium = txt;
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Medium not found. Using old alg."));
                }
                else if (txt != null && !found_eng_paragraph)
                {
                    Medium = txt;
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Medium != medium_old. Ignoring. Using old alg"));
                }
            }

            if (Medium != null)
            {
                // An all-uppercase medium is lowercased, so "OIL ON CANVAS" becomes "oil on
                // canvas". Mixed-case text is left as is.
                if (Medium.ToUpper() == Medium)
                {
                    Medium = Medium.ToLower();
                }
            }

            // The text is split on "<br>", line breaks and ", " outside brackets. Edition is then
            // assigned from this result unconditionally, replacing the first pass's value even
            // with null.
            string[] desc_ar2 = SplitterHelper.split_not_inside_brackets_ToArray(this, desc_str, new string[] { "<br>", "(\r)?\n", ", " }, null);

            Edition = ilfsl.get_Edition(this, desc_ar2);

            // The current Measure is kept only when the old result is close to it and longer. In
            // every other differing case the old result replaces it, including a null old result.
            txt = _get_Measure(desc_str, desc_ar, ilfsl);
            if (Measure != txt)
            {
                if (Measure == null)
                {
                    Measure = txt;
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Measure not found. Using old alg."));
                }
                else if (txt != null && CompareHelper.strings_are_close(Measure, txt) && Measure.Length < txt.Length)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Measure != measure_old. Ignoring old."));
                }
                else
                {
                    Measure = txt;
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Measure != measure_old. Using old."));
                }
            }

            string cur_from_print_page;
            string estimate_from_print_page;
            string realized_from_print_page;
            bool? withdrawn_from_print_page;
            // Print-page prices only fill Estimate, Realized and Currency when those are empty; a
            // differing non-empty Estimate or Realized just logs a warning. Withdrawal from the
            // print page can only set IsWithdrawn to true.
            get_prices_from_print_page(out cur_from_print_page, out estimate_from_print_page, out realized_from_print_page, out withdrawn_from_print_page);

            if (Estimate != estimate_from_print_page)
            {
                if (string.IsNullOrEmpty(Estimate))
                {
                    Estimate = estimate_from_print_page;
                }
                else
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estimate != estimate_from_print_page. Ignoring."));
                }
            }
            if (Realized != realized_from_print_page)
            {
                if (string.IsNullOrEmpty(Realized))
                {
                    Realized = realized_from_print_page;
                }
                else
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized != realized_from_print_page. Ignoring."));
                }
            }
            if (Currency != cur_from_print_page)
            {
                if (string.IsNullOrEmpty(Currency))
                {
                    Currency = cur_from_print_page;
                }
            }

            if (!IsWithdrawn && withdrawn_from_print_page == true)
            {
                IsWithdrawn = true;
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "IsWithdrawn is detected Only from print_page."));
            }
        }

        /// <summary>
        /// Reads the print-page price lines into out values, all null when there are no print
        /// values. Later matching lines overwrite earlier ones, and a trailing phrase containing
        /// "withdrawn" flags the lot.
        /// </summary>
        private void get_prices_from_print_page(out string cur_from_print_page, out string estimate_from_print_page, out string realized_from_print_page, out bool? withdrawn_from_print_page)
        {
            realized_from_print_page = estimate_from_print_page = cur_from_print_page = null;
            withdrawn_from_print_page = null;
            Match m;

            if (lot_print_values == null)
            {
                return;
            }

            string[] prices_ar = get_print_page_prices_ar();

            foreach (var pr in prices_ar)
            {
                // Case-sensitive and not anchored at the start. For example, "estimate $10,000 -
                // $15,000" gives currency "$" and estimate "10,000 - 15,000". An optional
                // parenthesised second range is allowed, and any text after whitespace goes to
                // more_txt.
                m = Regex.Match(pr, @"estimate\s+(?<cur1>[^\d]+)(?<from>[\d,]+)\s*-\s*(?<cur2>[^\d]+)(?<to>[\d,]+)(\s*\(\s*(?<cur2>[^\d]+)(?<from2>[\d,]+)\s*-\s*(?<cur22>[^\d]+)(?<to2>[\d,]+)\s*\))?(\s+(?<more_txt>.+))?$");
                if (m.Success)
                {
                    cur_from_print_page = m.Groups["cur1"].Value;
                    estimate_from_print_page = m.Groups["from"].Value + " - " + m.Groups["to"].Value;
                }
                else
                {
                    // For example, "realized $12,500" gives currency "$" and price "12,500". Any
                    // whitespace between symbol and digits is absorbed into the greedy currency
                    // group.
                    m = Regex.Match(pr, @"realized\s+(?<cur>[^\d]+)\s*(?<pri>[\d,]+)(\s*\((?<cur2>[^\d]+)\s*(?<pri2>[\d,]+)\))?(\s+(?<more_txt>.+))?$");
                    if (m.Success)
                    {
                        cur_from_print_page = m.Groups["cur"].Value;
                        realized_from_print_page = m.Groups["pri"].Value;
                    }
                    else
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized print_page_prices line. Ignoring."));
                    }
                }

                if (m.Success)
                {
                    string more_txt = m.Groups["more_txt"].Value;
                    if (Regex.IsMatch(more_txt, @"\bwithdrawn\b"))
                    {
                        withdrawn_from_print_page = true;
                    }
                }
            }
        }

        private static HtmlNode[] get_artists_ar(HtmlNodeCollection info_col)
        {
            return info_col
                .Where(n => true)
                .ToArray();
        }

        /// <summary>
        /// Splits the stored prices text on CR and LF, trims each line and drops empty lines.
        /// </summary>
        private string[] get_print_page_prices_ar()
        {
            return this.lot_print_values.prices
                .Split(new[] { '\r', '\n' })
                .Select(t => t.Trim())
                .Where(t => t != "")
                .ToArray();
        }

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public string Estimate { get; private set; }
        /// <summary>
        /// Always returns an empty string. The parsed text lives in FullDescription, which each
        /// description pass overwrites.
        /// </summary>
        public string Description
        {
            get
            {
                return String.Empty;
            }
        }

        public string FullDescription { get; private set; }
        public string Provenance { get; private set; }
        public Artists Artist { get; set; }
        public string Name { get; set; }
        public virtual string Currency { get; private set; }
        public string Measure { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }
        public string CatalogueNotes { get; private set; }
        public string Image { get; private set; }
        public Stream ImageStream { get; private set; }

        /// <summary>
        /// Replace all the below occurences with circa: ca.,lower case, c. ,,,     also lower case
        /// </summary>
        public string Created
        {
            // Each read replaces "ca." and "c." with "circa" and then lowercases the whole value.
            // Because the replacement runs first and is case-sensitive, "c. 1960" becomes "circa
            // 1960", while "C. 1960" only becomes "c. 1960".
            get
            {
                if (created == null)
                    return null;
                return Regex.Replace(created, "ca\\.|c\\.", "circa").ToLower();
            }
            set
            {
                created = value;
            }
        }


        public string Edition { get; private set; }
        public string Medium { get; private set; }
        public string Condition { get; private set; }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        public Dimensions Dimension
        {
            get
            {
                // Computed on every read from the current Measure, so it reflects whichever
                // measure text is set when it is accessed.
                return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, this.Measure);
            }
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Only catalogue (Details) crawls are accepted, even when the URL is a lot page.
            if (crawlParam.Type != CrawlType.Details)
            {
                return false;
            }
            return IsChristiesLot(crawlParam);
        }

        /// <summary>
        /// The host must equal the given name, compared in lower case. The path must match one of
        /// the lotfinder detail patterns, such as "/lotfinder/lot_details.aspx" or
        /// "/lotfinder/LotDetailsPrintable.aspx".
        /// </summary>
        public static bool IsChristiesLot(SiteCrawlParams crawlParam)
        {
            bool retVal = false;
            if (crawlParam.Url.Host.ToLower() == "www.christies.com")
            {
                retVal = RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^\/lotfinder\/.*details\.aspx") || RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^\/lotfinder\/LotDetailsPrintable.aspx") ||
                    RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^\/lotfinder\/lot_details2?.aspx");
            }
            return retVal;
        }

        public override string ToolName
        {
            get
            {
                return "Christies Single Lot Crawling Tool";
            }
        }


        /// <summary>
        /// The description is split outside brackets on "; ", " / ", "," and on ". " after three or
        /// more word characters. Escaped angle brackets and the mm., cm. and in. abbreviations are
        /// given as exceptions. The parts are then re-split on "&lt;br&gt;" and newlines, converted
        /// to plain text and trimmed, and empty parts are dropped. Returns null for null or empty
        /// input.
        /// </summary>
        public static string[] get_description_array(ParserBase pb, string description)
        {
            if (string.IsNullOrEmpty(description))
                return null;
            string[] desc_ar;

            string[] split_ar = SplitterHelper.split_not_inside_brackets_ToArray(pb, description, new string[] { "; ", " / ", ",", @"(?<=[\w]{3,})\. " }, new string[] { "&lt;", "&gt;", @"mm\.", @"cm\.", @"in\." });
            split_ar = SplitterHelper.resplit_desc_lines(split_ar, new string[] { "<br>", "\n" });
            if (split_ar == null)
            {
                return null;
            }
            desc_ar = split_ar.Select(s => Extentions.HtmlToText(s).Trim()).Where(s => s.Trim() != "").ToArray();
            return desc_ar;
        }

        /// <summary>
        /// Collects every line the helper recognises as a measure, joined by newlines, and returns
        /// null when there is none. Once three newlines have been added (the fourth measure line)
        /// and the text exceeds 40 characters, it returns "dimensions variable" instead. A
        /// following line exactly "and smaller" is appended to the measure it follows.
        /// </summary>
        public static string _get_Measure(string description_html, string[] desc_ar, ILotFields ilfsl)
        {
            description_html = fix_invalid_Html(description_html);
            if (description_html == null)
            {
                return null;
            }
            HtmlDocument hd = new HtmlDocument();
            hd.LoadHtml(description_html);
            List<string> desc_list = ParserHelper.get_description_list(hd.DocumentNode);
            string[] desc_lines = SplitterHelper._resplit_desc_lines(desc_list.ToArray(), "; ", ", ", " / ", "\n", ". ");

            string description_notags = Extentions.HtmlToText(Regex.Replace(description_html, "<br>", "\n", RegexOptions.IgnoreCase));
            string[] separators = SplitterHelper.get_separators_array(description_notags, desc_lines);
            StringBuilder res = new StringBuilder();
            int final_meas = 0;
            int meas_lines_count = 0;
            for (int i = 0; i < desc_ar.Length; i++)
            {
                string desc_line = desc_ar[i].Trim();
                if (ilfsl.is_Measure_line(desc_line))
                {
                    if (res.Length > 0)
                    {
                        res.Append("\n");
                        meas_lines_count++;
                    }
                    if (meas_lines_count > 2 && res.Length > 40)
                    {
                        return "dimensions variable";
                    }
                    res.Append(FixIfTooLong(desc_line));
                    final_meas++;
                    if (i + 1 < desc_ar.Length && desc_ar[i + 1] == "and smaller")
                    {
                        i++;
                        res.Append(separators[i]);
                        res.Append(desc_ar[i]);
                    }
                }
            }
            if (res.Length > 0)
            {
                return res.ToString().Trim();
            }
            return null;
        }

        /// <summary>
        /// Shortens measure lines longer than 110 characters around a "number x number" pattern. If
        /// two lowercase words precede the pattern and end more than 5 characters in, everything up
        /// to and including them is cut. Otherwise text before the last '.' or newline preceding
        /// the pattern is cut. A line still over 110 characters may then be cut after a later
        /// punctuation-plus-two-words run.
        /// </summary>
        private static string FixIfTooLong(string description_line)
        {
            if (!String.IsNullOrEmpty(description_line) && description_line.Length > 110)
            {
                Match m = RegexHelper.GetGroup(@"(?<txt>([a-z]+) ([a-z]+))?[\r\n ]+?(?<des>\d+[^a-zA-z]{0,4}x[^a-zA-z]{0,4}\d)", description_line, "des");
                if (m.Success)
                {
                    if (m.Groups["txt"].Success)
                    {
                        int prev = m.Groups["txt"].Index + m.Groups["txt"].Length + 1;
                        if (prev > 5)
                        {
                            description_line = description_line.Substring(prev);
                        }
                    }
                    else
                    {
                        int prev = m.Groups["des"].Index;
                        if (prev > 5)
                        {
                            int prev_spli = description_line.Substring(0, prev).LastIndexOfAny(new char[] { '.', '\n' });
                            description_line = description_line.Substring(prev_spli + 1);
                        }
                    }
                    if (!string.IsNullOrEmpty(description_line) && description_line.Length > 110)
                    {
                        Match m2 = RegexHelper.GetGroup(@"(?<des>[^a-z0-9 ]+ ?([a-z]+) ([a-z]+))", description_line, "des");
                        if (m2.Success)
                        {
                            int next = m2.Index + 1;
                            if (m2.Index > m.Index + m.Length)
                            {
                                description_line = description_line.Substring(0, next);
                            }
                        }
                    }
                }
            }
            return description_line;
        }

        public static string fix_invalid_Html(string description)
        {
            if (string.IsNullOrEmpty(description))
                return description;
            // A '<' not followed by a word character becomes &lt;. A '>' not preceded by a word
            // character, quote or semicolon becomes &gt;. Runs of CR/LF collapse to one "\n". Then
            // escaped simple tags are restored, so "&lt;i&gt;" becomes "<i>" while "a < b" stays
            // "a &lt; b". Null or empty input is returned unchanged.
            description = Regex.Replace(description, @"<([^\w])", "&lt;$1");
            description = Regex.Replace(description, @"([^\w';])>", "$1&gt;");
            description = Regex.Replace(description, @"[\r\n]+", "\n");
            string s = Regex.Replace(description, @"(<|&lt;)(/?[\w:'=]+)(&gt;|>)", "<$2>");
            if (s != description)
            {
                description = s;
            }
            return description;
        }

        /// <summary>
        /// Null-safe access to the artist's full source name.
        /// </summary>
        private string get_artist()
        {
            return Artist == null ? null : Artist.FullSourceName;
        }

        /// <summary>
        /// Returns the last non-whitespace character as a string. The caller must pass text with at
        /// least one non-whitespace character, or Substring gets a negative start and throws.
        /// </summary>
        private static string last_chars(string txt)
        {
            txt = txt.TrimEnd();
            return txt.Substring(txt.Length - 1);
        }

        /// <summary>
        /// Keeps child nodes with visible text plus br elements, so empty and whitespace-only nodes
        /// never become description lines.
        /// </summary>
        private static HtmlNode[] get_desc_HtmlNode_ar(HtmlNode dom_el)
        {
            return dom_el.ChildNodes
                .Select(t => t)
                .Where(t => t.InnerText.Trim() != "" || t.Name == "br")
                .ToArray();
        }

        /// <summary>
        /// Unlike get_desc_HtmlNode_ar this list is unfiltered, so its indexes do not line up with
        /// the node array.
        /// </summary>
        private static string[] get_desc_InnerText_ar(HtmlNode dom_el)
        {
            return dom_el.ChildNodes
                .Select(t => t.InnerText)
                .ToArray();
        }
    }
}
