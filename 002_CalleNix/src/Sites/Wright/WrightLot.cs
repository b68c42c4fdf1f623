/*
 * Parses one auction lot page into the ILot and ILotDetails properties: lot number, artist, title,
 * estimate, realized price, medium, measure, provenance and image. Gaps and oddities are reported
 * through SetStatus warnings or errors. InternalInit downloads the page and picks a route: when
 * the source assigns window.initial_lot_number, it reads the item's JSON from the embedded
 * window.lot_data_cache object; otherwise it walks the HTML with HtmlAgilityPack. The HTML route
 * first reads an info_wrapper or text block and ends there once an image is found; failing that,
 * it calls get_Image and handle_rest_of_page, whose two page styles both feed
 * get_Created_Medium_and_Measure and get_other_Lot_properties. When WrightEvent built the lot with
 * listing values, those event_* fields are checked against the page and mismatches become
 * warnings; on the last route they also fill a missing estimate or realized price.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using HtmlAgilityPack;
using System.IO;
using CalleNix.Interfaces;
using CalleNix.Helpers;
using Newtonsoft.Json.Serialization;
using CalleNix.Sites.Wright;

namespace CalleNix.Sites.Wright
{
    /// <summary>
    /// Lot parser built on ParserBase, whose SetStatus is how each step here reports problems, so a
    /// missing element usually yields a warning and parsing moves on to the next field.
    /// </summary>
    public class WrightLot : ParserBase, ILotDetails, ILot
    {
        /// <summary>
        /// The event_* fields hold this lot's values as shown on the event listing and passed to
        /// the seven-argument constructor; they are only compared with the page, or used as
        /// fallbacks, when initialized_by_event is true.
        /// </summary>
        public string event_lot_num;
        private string event_artist_name;
        private string event_artist_date;
        private string event_name;
        private string event_estimate;
        public string event_realized;
        /// <summary>
        /// Set only by the seven-argument constructor; every comparison against the event_* fields
        /// checks it first.
        /// </summary>
        bool initialized_by_event = false;

        /// <summary>
        /// Leaves URL unset; InternalInit takes the URL from its crawl parameters anyway.
        /// </summary>
        public WrightLot() { }
        /// <summary>
        /// Stores only the URL, so initialized_by_event stays false and no listing cross-checks
        /// run.
        /// </summary>
        internal WrightLot(Uri lot_url)
        {
            URL = lot_url;
        }
        /// <summary>
        /// This constractor is called by WrightEvent, and hence, only URL field will be parsed.
        /// </summary>
        /// <param name="lot_url"></param>
        internal WrightLot(Uri lot_url, string lot_num, string artist_name, string artist_date, string name, string estimate, string realized)
        {
            // Turning this flag on enables the listing comparisons in InternalInit; the listing
            // values below are normalised so they line up with page values.
            initialized_by_event = true;
            URL = lot_url;
            event_lot_num = lot_num;
            event_artist_name = artist_name;
            // Spaces and parentheses are stripped from both ends, so "(1234–5678)" becomes
            // "1234–5678", the shape later appended after the artist name with one space.
            event_artist_date = (artist_date == null ? null : artist_date.Trim(new char[] { ' ', '(', ')' }));
            event_name = name;
            // Commas are removed, so "$5,000–7,000" is kept as "$5000–7000"; the JSON route
            // compares this string with Currency + Estimate, and the last HTML route parses it
            // with get_estimate.
            event_estimate = (estimate == null ? null : estimate.Replace(",", ""));
            // Same comma removal for the price, so "$12,000" is kept as "$12000".
            event_realized = (realized == null ? null : realized.Replace(",", ""));
        }
        /// <summary>
        /// Fetches the page and fills the lot properties; the route depends on whether the source
        /// assigns window.initial_lot_number. Each route ends by setting ParseStatus.Success unless
        /// an error returns from the method first.
        /// </summary>
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;
            // Each call starts with a new, empty CookieContainer that is handed to the request
            // helper.
            CookieContainer cookies = new CookieContainer();
            string lot_html = Helpers.HTTPHelper.get_html_Request_with_Cookie(URL, cookies);

            Match m;
            // The dots are unescaped and match any character; the greedy [^\n]+ runs to the last
            // ';' on that line, so the capture is everything between "= " and that semicolon.
            if ((m = Regex.Match(lot_html, @"window.initial_lot_number = (?<lot_num>[^\n]+);", RegexOptions.Singleline)).Success)
            {
                // Kept exactly as captured, untrimmed, because it forms the lot_ key into the
                // cached lot data.
                LotNum = m.Groups["lot_num"].Value;

                m = Regex.Match(lot_html, @"window\.lot_data_cache = (?<json>{[\S\s]*?};)", RegexOptions.Multiline);
                string json = m.Groups["json"].Value;

                // Removes each "//" comment up to the end of its line; string literals are matched
                // first and kept as they are, so a "//" inside a string such as a URL stays.
                json = Regex.Replace(json, @"(""(?:[^""\\]|\\.)*"")|//[^\n]*", "$1").TrimEnd(new char[] { ';' });

                // The capture runs lazily to the first "};"; the trailing semicolon is then cut.
                JToken lot_data = JsonConvert.DeserializeObject<JToken>(json);
                // Entries are keyed by "lot_" plus the lot number; for example LotNum "12" selects
                // lot_data["lot_12"]["item"], and every field below is read from that item.
                JToken j = lot_data["lot_" + LotNum]["item"];


                //lot page contains name in an Html encoded
                Name = ((string)j["name"]).HtmlDecode();
                // Held in a local as well, because the listing check at the end of this route
                // compares it with event_artist_name.
                string artist_name = ((string)j["artist_name"]).HtmlDecode();
                string artist_date = ((string)j["artist_date_formatted"]).HtmlDecode().Trim();
                // The formatted date goes after one space, so "Name" and "1234–5678" give the
                // artist string "Name 1234–5678"; with a null date only the name is used.
                Artist = new Interfaces.Artists(artist_name + (artist_date == null ? "" : " " + artist_date));

                // year_produced wins; year_designed is read only when year_produced is missing or
                // null.
                Created = (string)j["year_produced"];
                if (Created == null)
                    Created = (string)j["year_designed"];
                string country = (string)j["country_designed"];
                if (string.IsNullOrEmpty(country)) country = (string)j["country_produced"];
                Medium = ((string)j["material"]).HtmlDecode();
                // This route always uses "$"; the listing check below prefixes Estimate and
                // Realized with it to compare against the listing strings.
                Currency = "$";
                if ((bool)j["has_estimate"])
                {
                    // Low and high are joined with an en dash and no commas, so 5000 and 7000 give
                    // "5000–7000"; when has_estimate is false, Estimate stays unset.
                    Estimate = j["estimate_low"].ToString() + "–" + j["estimate_high"].ToString();
                }
                // A missing result leaves this block skipped. An integer becomes Realized; a true
                // boolean or any other non-boolean type only warns that the lot should be checked,
                // and false is accepted silently.
                JValue result = ((JValue)j["result"]);
                if (result != null)
                {
                    if (result.Type == JTokenType.Integer)
                    {
                        Realized = result.ToString();
                    }
                    else if (result.Type == JTokenType.Boolean)
                    {
                        if ((bool)result.Value)
                        {
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Check this might be Realized."));
                        }
                    }
                    else
                    {
                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Check this might be Realized."));
                    }
                }
                //IsWithdrawn
                string is_withdrawn = j["is_withdrawn"].ToString();
                // The value must read "0" or "1" after ToString; anything else is an error, and
                // the method returns before Success with the remaining fields unset.
                if (is_withdrawn == "0")
                    IsWithdrawn = false;
                else if (is_withdrawn == "1")
                    IsWithdrawn = true;
                else
                {
                    this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Unexpected is_withdrawn value. Aborting."));
                    return;
                }

                //Measure
                JValue dimension_decimals = ((JValue)j["dimension_decimals"]);
                // Measure is set only when dimension_decimals is a JSON string; a number or null
                // leaves it unset.
                if (dimension_decimals.Type == JTokenType.String) Measure = ((string)dimension_decimals).HtmlDecode();

                //Condition
                string item_captions = ((string)j["item_captions"]["specification"]).HtmlToText();

                //Edition
                Edition = EditionHelper._get_Edition(this, item_captions);
                // The specification text serves both the edition lookup and this whole-word test;
                // a match on signed or inscribed sets Signed, while no match leaves it null rather
                // than false.
                if (RegexHelper.IsMatch(item_captions, @"\b(signed|inscribed)\b")) Signed = true;

                Condition = ((string)j["item_condition"]).HtmlToText();

                //Provenance
                Provenance = ((string)j["provenance"]).HtmlToText();

                //ExhibitionHistory
                ExhibitionHistory = ((string)j["exhibited"]).HtmlToText();

                //CatalogueNotes
                CatalogueNotes = ((string)j["caption_brief"]).HtmlToText();

                //Image 
                Image = ((string)j["combined_media_list"][0]["src"]);

                // Runs only for lots built by WrightEvent. The artist name must match exactly,
                // while the date, estimate and realized price are compared only when the listing
                // had them. Estimate is compared as "$" + "5000–7000" against "$5000–7000". A
                // mismatch only warns, and the page values are kept.
                if (initialized_by_event && (event_artist_name != artist_name
                                                || (!string.IsNullOrEmpty(event_artist_date) && event_artist_date != artist_date)
                                                || (!string.IsNullOrEmpty(event_estimate) && event_estimate != Currency + Estimate)
                                                || (!string.IsNullOrEmpty(event_realized) && event_realized != Currency + Realized)))
                {
                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "initialized_by_event mismatch. Ignoring."));
                }

                this.SetStatus(ParseStatus.Success);
                return;
            }
            //Handle this page style
            else
            {
                // HTML route for pages without the script data; the first block tried is a div
                // whose class is info_wrapper or whose id is text.
                HtmlDocument lot_doc = new HtmlDocument();
                lot_doc.LoadHtml(lot_html);
                HtmlNode info_wrapper_el = lot_doc.DocumentNode.SelectSingleNode("//div[@class='info_wrapper' or @id='text']");
                if (info_wrapper_el != null)
                {
                    // SelectSingleNode returns the first node of the union in document order, so
                    // an h3 placed before p#lotno would supply the lot number.
                    HtmlNode lotno_el = info_wrapper_el.SelectSingleNode(".//p[@id='lotno'] | .//h3");
                    if (lotno_el == null)
                        this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve lotno_el. Aborting."));
                    else
                    {
                        // Trimmed here, then compared with the listing lot number as exact
                        // strings.
                        LotNum = lotno_el.InnerText.Trim();
                        if (initialized_by_event && event_lot_num != LotNum)
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "event_lot_num != LotNum. Ignoring."));

                    }

                    // read_els_n counts the child elements read here. It is compared with
                    // get_number_of_non_text_childes to warn that the title block held elements
                    // this code did not read.
                    int read_els_n = 0;
                    // Either a div#title_text at any depth or an h5 directly in the block; which
                    // one matched decides the layout branch below.
                    HtmlNode title_text_el = info_wrapper_el.SelectSingleNode(".//div[@id='title_text'] | ./h5");
                    if (title_text_el == null)
                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve title_text_el. Ignoring."));
                    else
                    {
                        //Page style 3
                        if (title_text_el.Name == "h5")
                        {
                            // In the h5 layout the title is the h5 text and the artist a
                            // direct-child h4; nothing else is read from this block, and
                            // read_els_n stays 0.
                            Name = title_text_el.InnerText.HtmlDecode().Trim();
                            HtmlNode artist_el = info_wrapper_el.SelectSingleNode("./h4");
                            if (artist_el == null)
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve artist_el. Ignoring."));
                            else
                            {
                                Artist = new Interfaces.Artists(artist_el.InnerText.HtmlDecode().Trim());
                            }

                        }
                        else
                        {
                            // Listing artist in the same "name date" shape as the page heading, so
                            // "Name" and "1234–5678" give "Name 1234–5678"; with no date it is
                            // just the name.
                            string event_artist_name_and_date = event_artist_name + (string.IsNullOrEmpty(event_artist_date) ? "" : " " + event_artist_date);
                            HtmlNode artist_name_el = title_text_el.SelectSingleNode(".//h1[@id='artistname']");
                            // Three cases: the page heading wins when present, and a differing
                            // listing value only warns. The listing value is used when the heading
                            // is missing but a listing name exists. Otherwise Artist stays unset.
                            if (artist_name_el != null)
                            {
                                read_els_n++;
                                string lot_artist = artist_name_el.InnerText.HtmlDecode().Trim();
                                Artist = new Interfaces.Artists(lot_artist);
                                if (initialized_by_event && event_artist_name_and_date != lot_artist)
                                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "event_artist_name_and_date != lot_artist. Using Lot value."));
                            }
                            else if (initialized_by_event && !string.IsNullOrEmpty(event_artist_name))
                            {
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "artistname == null and event_lot_num != null. Using Event value."));
                                Artist = new Interfaces.Artists(event_artist_name_and_date);
                            }
                            else
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve artistname_el. Ignoring."));

                            HtmlNode item_name_el = title_text_el.SelectSingleNode(".//h2[@id='itemname']");
                            if (item_name_el == null)
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve itemname_el. Ignoring."));
                            else
                            {
                                read_els_n++;
                                Name = item_name_el.InnerText.HtmlDecode().Trim();
                                if (initialized_by_event && event_name != Name)
                                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Event_Name != lot_Name. Using Lot value."));
                            }
                            // For example, a title block holding h1#artistname, h2#itemname and
                            // one extra text-only p counts 3 against read_els_n 2, so the warning
                            // is raised.
                            if (get_number_of_non_text_childes(title_text_el) != read_els_n)
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot property might be ignored."));

                            // Only the title block's direct text nodes are classified here, not
                            // the text inside its h1 and h2.
                            string[] title_text_lines = get_element_just_text_and_trim(title_text_el);
                            for (int i = 0; i < title_text_lines.Count(); ++i)
                            {
                                string line = title_text_lines[i].HtmlDecode();
                                string tails;
                                string txt = line;
                                // The helper receives a copy in txt by reference, and Created
                                // takes the original line instead. Tests run in order Created,
                                // Medium, Measure, each only while that property is empty; a line
                                // no empty property accepts only warns.
                                if (Created == null && CreatedHelper.extract_Created_from_Field(ref txt, out tails, this))
                                    Created = line;
                                else if (Medium == null && MediumHelper.is_medium_line(line, true, false))
                                    Medium = line;
                                else if (Measure == null && MediumHelper.is_measure_line(line))
                                    Measure = line;
                                else
                                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format("line was not detected ({0}). Ignoring.", line)));
                            }
                        }
                    }

                    //Lot text sometimes is inside the description element, and sometimes inside a separate element
                    read_els_n = 0;
                    // description_text is searched at any depth in the block; its p#result,
                    // p#estimate and p#specification are each read independently when present.
                    HtmlNode desc_text_el = info_wrapper_el.SelectSingleNode(".//div[@id='description_text']");
                    if (desc_text_el == null)
                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve description_text_el. Ignoring."));
                    else
                    {
                        HtmlNode desc_result_el = desc_text_el.SelectSingleNode(".//p[@id='result']");
                        if (desc_result_el != null)
                        {
                            read_els_n++;
                            string s = WrightEvent.remove_header(desc_result_el.InnerText).Trim();
                            bool s_empty = string.IsNullOrEmpty(s);
                            bool event_realized_empty = string.IsNullOrEmpty(event_realized);
                            // Warns unless both are empty or the strings are identical; the
                            // comparison is exact, commas included, and the page value is kept
                            // either way.
                            if (initialized_by_event && !(event_realized_empty && s_empty) && s != event_realized)
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "event_realized != lot_realized. Using Lot value."));

                            string currency = null;
                            string realized = null;
                            // With an empty prefix, the whole text must be a non-digit currency
                            // part followed by digits and commas, so "$12,000" gives "$" and
                            // "12,000". A failed parse adds its own warning here only when the
                            // text was not empty.
                            if (!get_realized(this, s, "", ref currency, ref realized))
                            {
                                if (!s_empty) this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not parse Realized."));
                            }
                            else
                            {
                                // Both parts are trimmed because the non-digit currency group also
                                // takes any spaces before the number, as in "$ 12,000" giving "$
                                // ".
                                Currency = currency.Trim();
                                Realized = realized.Trim();
                            }
                        }

                        HtmlNode desc_estimate_el = desc_text_el.SelectSingleNode(".//p[@id='estimate']");
                        if (desc_estimate_el != null)
                        {
                            read_els_n++;
                            string s = WrightEvent.remove_header(desc_estimate_el.InnerText.HtmlDecode()).Trim();

                            // Exact string comparison with the comma-free listing value.
                            if (initialized_by_event && event_estimate != s)
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "event_estimate != lot_estimate. Using Lot value."));

                            string currency = null;
                            string estimate = null;
                            // The two amounts must be joined by an en dash and come back joined by
                            // a plain hyphen, so "$5,000–7,000" gives "$" and "5,000-7,000".
                            if (!get_estimate(s, "", ref currency, ref estimate))
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not parse Estimate."));
                            else
                            {
                                Currency = currency.Trim();
                                Estimate = estimate.Trim();
                            }
                        }

                        HtmlNode desc_specification_el = desc_text_el.SelectSingleNode(".//p[@id='specification']");
                        if (desc_specification_el != null)
                        {
                            string s = desc_specification_el.InnerText.HtmlDecode().Trim();
                            // Case-insensitive; signed must stand as its own word, bounded by
                            // non-word characters or the ends of the text.
                            if (Regex.IsMatch(s, @"(^|\W)signed(\W|$)", RegexOptions.IgnoreCase))
                                Signed = true;

                            read_els_n++;
                            // Heading spans are looked for inside the specification paragraph
                            // first, then anywhere in description_text.
                            HtmlNodeCollection headers_spans = desc_specification_el.SelectNodes(".//span[@class='heading']");
                            if (headers_spans == null) headers_spans = desc_text_el.SelectNodes(".//span[@class='heading']");
                            if (headers_spans != null)
                            {
                                for (int i = 0; i < headers_spans.Count; ++i)
                                {
                                    HtmlNode header_el = headers_spans[i];
                                    // The value is the text of the siblings that follow the
                                    // heading span, gathered by get_header_content.
                                    string txt = get_header_content(header_el);

                                    // Heading text must match exactly, in lower case with its
                                    // colon. Any other heading is skipped with a warning.
                                    switch (header_el.InnerText)
                                    {
                                        case "provenance:":
                                            Provenance = txt;
                                            break;
                                        case "exhibited:":
                                            ExhibitionHistory = txt;
                                            break;
                                        case "literature:":
                                            break;
                                        default:
                                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "unrecognized header: " + header_el.InnerText));
                                            break;
                                    }
                                    read_els_n++;
                                }
                            }
                        }
                        else
                        {
                            HtmlNode desc_div_with_all_text = desc_text_el.SelectSingleNode("./*[1][name()='div']");
                            // Without a specification paragraph, the whole description HTML is
                            // split on <br> and line breaks, each piece becomes trimmed plain
                            // text, and empty pieces are dropped.
                            string[] desc_lines = SplitterHelper.split_not_inside_brackets_ToArray(this, desc_text_el.InnerHtml, new string[] { "<br>", @"(\r)?\n" })
                                                          .Select(h => h.HtmlToText().Trim())
                                                          .Where(s => s != "")
                                                          .ToArray();
                            for (int i = 0; i < desc_lines.Length; ++i)
                            {
                                string desc_line = desc_lines[i];

                                // Tested in order, and each property takes the first line it
                                // accepts. Created starts after the last comma before a four-digit
                                // number, so "Chicago, 1234" gives "1234" while "c. 1234" stays
                                // whole.
                                if (Created == null && (m = Regex.Match(desc_line, @"(?<created>[^,\d]*\d{4}\b.*)$")).Success)
                                    Created = m.Groups["created"].Value.Trim();
                                else if (Medium == null && MediumHelper.is_medium_line(desc_line, true, false))
                                    Medium = desc_line;
                                else if (Measure == null && MediumHelper.is_measure_line(desc_line))
                                    Measure = desc_line;
                                else if (Regex.IsMatch(desc_line, @"\b(sign(ed|ature)|dated)\b", RegexOptions.IgnoreCase))
                                    Signed = true;
                                else if ((m = Regex.Match(desc_line, @"^(?<header>[^:]+?)\s*:\s*(?<txt>.*)$", RegexOptions.Multiline)).Success)
                                {
                                    // A remaining "header: text" line is dispatched on its
                                    // lower-cased header; estimate and result lines without "$"
                                    // stop the method with an error and no Success.
                                    string header = m.Groups["header"].Value;
                                    string txt = m.Groups["txt"].Value.HtmlDecode().Trim();
                                    switch (header.ToLower())
                                    {
                                        case "provenance":
                                            Provenance = txt;
                                            break;
                                        case "estimate":
                                            if (!txt.Contains("$"))
                                            {
                                                this.SetStatus(new ParseExeption(ExeptionLevel.Error, "expecting only $ currency."));
                                                return;
                                            }
                                            // Here the whole text is stored with its currency
                                            // sign, so "$5,000–7,000" becomes Estimate
                                            // "$5,000-7,000", unlike get_estimate, which keeps
                                            // only the amounts.
                                            Currency = "$";
                                            Estimate = txt.Replace("–", "-"); //The minus is not the regular '-' sign
                                            break;
                                        case "result":
                                            if (!txt.Contains("$"))
                                            {
                                                this.SetStatus(new ParseExeption(ExeptionLevel.Error, "expecting only $ currency."));
                                                return;
                                            }
                                            Currency = "$";
                                            Realized = txt.Replace("–", "-"); //The minus is not the regular '-' sign
                                            break;
                                        case "exhibited":
                                            ExhibitionHistory = txt;
                                            break;
                                        case "literature":
                                            break;
                                        default:
                                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "unrecognized header: " + header));
                                            // A line reading just "print" is never reported as
                                            // unhandled, here or in the final else.
                                            if (desc_line != "print")
                                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "unhandled line: " + desc_line));
                                            break;
                                    }
                                }
                                else if (desc_line != "print")
                                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "unhandled line: " + desc_line));
                            }
                        }
                    }

                    //Image
                    HtmlNode zoombox_el = lot_doc.DocumentNode.SelectSingleNode("//div[@class='zoombox isImage']");
                    // The img src inside a div whose class is exactly "zoombox isImage" is tried
                    // first; failing that, the img in auction_thumbs, preferring data-src over
                    // src.
                    if (zoombox_el == null)
                    {
                        zoombox_el = lot_doc.DocumentNode.SelectSingleNode("//div[@class='auction_thumbs']");
                        if (zoombox_el == null)
                        {
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve zoombox_el (Image container). Ignoring."));
                        }
                        else
                        {
                            HtmlNode img_el = zoombox_el.SelectSingleNode(".//img");
                            if (img_el == null)
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve img_el. Ignoring."));
                            else
                            {
                                HtmlAttribute img_attr = img_el.Attributes["data-src"];
                                if (img_attr == null) img_attr = img_el.Attributes["src"];
                                if (img_attr == null)
                                {

                                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "img_attr == null. Ignoring."));
                                }
                                else
                                    Image = img_attr.Value;
                            }
                        }
                    }
                    else
                    {
                        HtmlNode img_el = zoombox_el.SelectSingleNode(".//img");
                        if (img_el == null)
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve img_el. Ignoring."));
                        else
                        {
                            HtmlAttribute img_attr = img_el.Attributes["src"];
                            if (img_attr == null)
                            {

                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "img_attr == null. Ignoring."));
                            }
                            else
                                Image = img_attr.Value;
                        }
                    }
                    // An image ends this route with Success. Otherwise the page is parsed again
                    // through get_Image and handle_rest_of_page, which may overwrite values
                    // already set above.
                    if (Image != null)
                    {
                        this.SetStatus(ParseStatus.Success);
                        return;
                    }
                }

                // Also reached directly when no info_wrapper or text block exists.
                get_Image(lot_doc);

                // False means neither known layout was found and an error was already reported, so
                // this route returns without Success.
                if (handle_rest_of_page(lot_doc))
                {
                    //Check if lots were properly initialized
                    if (initialized_by_event)
                    {
                        // The lot number and title are compared exactly as stored, without
                        // trimming or case folding.
                        if (event_lot_num != LotNum)
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "event_lot_num != LotNum."));
                        // Warns only when the page artist does not start with the listing name and
                        // the two still differ after parentheses are removed and en dashes in the
                        // listing name become hyphens. A missing name on either side counts as "".
                        string event_artist = event_artist_name ?? "";
                        string page_artist = Artist == null ? "" : Artist.FullSourceName ?? "";
                        if (!page_artist.StartsWith(event_artist) //The lot artist source name starts with the event artist name, but contains a date as well
                                && ((!string.IsNullOrEmpty(event_artist) || string.IsNullOrEmpty(page_artist)) //One string is empty and the other one is not
                                && Regex.Replace(event_artist, @"\(|\)", "").Replace("–", "-") != Regex.Replace(page_artist, @"\(|\)", "")))
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "event_artist_name != Artist.FullSourceName."));
                        if (event_name != Name)
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "event_name != Name."));

                        // The listing estimate is parsed by the same rules, so "$5000–7000" gives
                        // "$" and "5000-7000". With no page estimate, the parsed listing values
                        // are copied as returned, null if the parse failed. Otherwise they are
                        // compared after removing commas from the page value, so "5,000-7,000"
                        // agrees with "5000-7000".
                        string currency_is = null;
                        string estimate_is = null;
                        get_estimate(event_estimate, "", ref currency_is, ref estimate_is);
                        if (Estimate == null)
                        {
                            if (event_estimate != null)
                            {
                                Currency = currency_is;
                                Estimate = estimate_is;
                            }
                        }
                        else
                        {
                            if (Currency != currency_is || Estimate.Replace(",", "") != estimate_is)
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estimate found in Lot page is different than in Event page. Ignoring."));
                        }

                        // currency_is is reused: get_realized overwrites it only on success, so
                        // after a failed parse it still holds the estimate's currency. A missing
                        // page price is filled from a non-empty listing price; otherwise they are
                        // compared with commas removed.
                        string realized_is = null;
                        get_realized(this, event_realized, "", ref currency_is, ref realized_is);
                        if (Realized == null)
                        {
                            if (!string.IsNullOrEmpty(event_realized))
                            {
                                Currency = currency_is;
                                Realized = realized_is;
                            }
                        }
                        else
                        {
                            if (Currency != currency_is || Realized.Replace(",", "") != realized_is)
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized found in Lot page is different than in Event page. Ignoring."));
                        }
                    }

                    this.SetStatus(ParseStatus.Success);
                    return;
                }
                else
                {
                    return;
                }
            }

        }

        /// <summary>
        /// Concatenates the decoded text of the following siblings until one's name fails the
        /// #text|i test. The pattern is unanchored, so any name containing the letter i, such as
        /// div or li, also continues the run. "&lt;span&gt;provenance:&lt;/span&gt; Private
        /// collection&lt;br&gt;" gives " Private collection", untrimmed.
        /// </summary>
        private string get_header_content(HtmlNode el)
        {
            string res = "";
            while ((el = el.NextSibling) != null && Regex.IsMatch(el.Name, @"#text|i"))
            {
                res += el.InnerText.HtmlDecode();
            }
            return res;
        }

        /// <summary>
        /// A div whose class is exactly info_wrapper selects style 1; otherwise the first div
        /// directly inside a div of class right selects style 2. False is returned, after an error
        /// status, only when neither exists; failures inside the style handlers still return true.
        /// </summary>
        private bool handle_rest_of_page(HtmlDocument lot_doc)
        {
            HtmlNode info_wrapper_el = lot_doc.DocumentNode.SelectSingleNode("//div[@class='info_wrapper']");
            if (info_wrapper_el != null)
            {
                handle_page_style_1(info_wrapper_el);
                return true;
            }
            HtmlNode right_div_page_style_2_el = lot_doc.DocumentNode.SelectSingleNode("//div[@class='right']/div");
            if (right_div_page_style_2_el != null)
            {
                handle_page_style_2(right_div_page_style_2_el);
                return true;
            }
            this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve info element. Aborting."));
            return false;
        }

        /// <summary>
        /// Takes img#main_image's src first; only when Image is still null does it fall back to the
        /// first link image in auction_thumbs, preferring data-src and accepting src with a
        /// low-resolution warning.
        /// </summary>
        private void get_Image(HtmlDocument lot_doc)
        {
            HtmlNode image_el = lot_doc.DocumentNode.SelectSingleNode("//img[@id='main_image']");
            if (image_el != null)
            {
                HtmlAttribute image_attr = image_el.Attributes["src"];
                if (image_attr == null)
                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "image_el has no src attribute."));
                else
                    Image = image_attr.Value;
            }
            if (Image == null)
            {
                image_el = lot_doc.DocumentNode.SelectSingleNode("//div[@class='auction_thumbs']/a/img");
                if (image_el != null)
                {
                    HtmlAttribute image_attr = image_el.Attributes["data-src"];
                    if (image_attr == null)
                    {
                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "image_el has no data-src attribute."));
                        image_attr = image_el.Attributes["src"];
                        if (image_attr == null)
                        {
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Also low res image was not found."));
                        }
                        else
                        {
                            Image = image_attr.Value;
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "found only low res image."));
                        }
                    }
                    else
                    {
                        // Everything between the first folder after /auctions/ and the final .jpg
                        // file name becomes index, so "/auctions/a1/thumbs/x/123.jpg" becomes
                        // "/auctions/a1/index/123.jpg".
                        Image = Regex.Replace(image_attr.Value, @"(/auctions/[^/]+/).*(/[^/]+.jpg)", @"$1index$2");
                    }
                }
                else
                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve image_el."));
            }
        }

        /// <summary>
        /// Reads p#lotno at any depth, then a direct-child div#title_text holding p#artistname and
        /// p#itemname. The title block's text supplies created, medium and measure, and the
        /// wrapper's description supplies the rest. Without title_text it reports an error and
        /// reads nothing further.
        /// </summary>
        private void handle_page_style_1(HtmlNode info_wrapper_el)
        {

            HtmlNode lot_no = info_wrapper_el.SelectSingleNode(".//p[@id='lotno']");
            if (lot_no == null)
                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve lot_no element. Ignoring."));
            else
                LotNum = lot_no.InnerText;

            HtmlNode title_text = info_wrapper_el.SelectSingleNode(@"./div[@id='title_text']");
            if (title_text == null)
                this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve title_text element. Aborting."));
            else
            {
                HtmlNode artistname_el = title_text.SelectSingleNode(@"./p[@id='artistname']");
                if (artistname_el == null)
                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve artistname element. Ignoring."));
                else
                {
                    string artist_src_name = artistname_el.InnerText.HtmlFixAndDecode().Trim();
                    Artist = new Interfaces.Artists(artist_src_name);
                }

                HtmlNode itemname_el = title_text.SelectSingleNode(@"./p[@id='itemname']");
                if (itemname_el == null)
                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve itemname element. Ignoring."));
                else
                {
                    this.Name = itemname_el.InnerText.HtmlDecode().Trim();
                }

                get_Created_Medium_and_Measure(title_text);
                get_other_Lot_properties(info_wrapper_el, page_style: 1);
            }
        }
        /// <summary>
        /// Lot number, artist and title come from the h3, h4 and h5 directly inside the container.
        /// Created, medium and measure come from the first p of its description_text.
        /// get_other_Lot_properties runs even when that p is missing.
        /// </summary>
        private void handle_page_style_2(HtmlNode right_div_page_style_2_el)
        {
            HtmlNode lot_no = right_div_page_style_2_el.SelectSingleNode("./h3");
            if (lot_no == null)
                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve lot_no element. Ignoring."));
            else
                LotNum = lot_no.InnerText;

            HtmlNode artistname_el = right_div_page_style_2_el.SelectSingleNode(@"./h4");
            if (artistname_el == null)
                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve artistname element. Ignoring."));
            else
            {
                Artist = new Interfaces.Artists(artistname_el.InnerText.HtmlFixAndDecode().Trim());
            }

            HtmlNode itemname_el = right_div_page_style_2_el.SelectSingleNode(@"./h5");
            if (itemname_el == null)
                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve itemname element. Ignoring."));
            else
            {
                this.Name = itemname_el.InnerText.HtmlDecode().Trim();
            }

            HtmlNode desc_p_el = right_div_page_style_2_el.SelectSingleNode(@"./div[@id='description_text']/p");
            if (desc_p_el == null)
                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve description_text_el. Ignoring."));
            else
                get_Created_Medium_and_Measure(desc_p_el);

            get_other_Lot_properties(right_div_page_style_2_el, page_style: 2);
        }
        /// <summary>
        /// Classifies each non-empty direct text node of the given element. The date-ending pattern
        /// is tried only until a non-empty node at index 2 or later has been checked, since the
        /// flag is cleared during that check; after that, a year counts only through CreatedHelper
        /// while Created is empty.
        /// </summary>
        private void get_Created_Medium_and_Measure(HtmlNode title_text_el)
        {
            HtmlNodeCollection title_text_childes_txt = title_text_el.SelectNodes("./text()");
            bool created_might_be_next = true;
            for (int i = 0; i < title_text_childes_txt.Count; ++i)
            {
                string txt_child = title_text_childes_txt[i].InnerText.HtmlDecode().Trim();
                if (txt_child == "")
                    continue;

                Match match;
                if (created_might_be_next)
                {
                    if (i > 1) created_might_be_next = false;
                    // Text ending in a four-digit year, optionally a range with two or four digits
                    // after - or /, optionally followed by " / printed later" or " / later
                    // printing"; "1234", "1234-56" and "1234 / printed later" all match. Only the
                    // end is anchored, so "Chair, 1234" matches too and becomes Created whole.
                    const string date_postfix = @"\d{4}(\s*[-/]\s*(\d{2}|\d{4}))?(\s+\/\s+(printed later|later printing))?$";
                    if (Regex.IsMatch(txt_child, date_postfix))
                    {
                        Created = txt_child;
                        continue;
                    }
                }
                // Medium has no null check, so the last medium line wins, while Measure and the
                // CreatedHelper fallback keep the first one found.
                if (MediumHelper.is_medium_line(txt_child, true, false))
                {
                    Medium = txt_child;
                }
                else if (Measure == null && MediumHelper.is_measure_line(txt_child))
                {
                    Measure = txt_child;
                }
                else if (Created == null && CreatedHelper.get_Created_form_Description_string(txt_child, this) != null)
                {
                    Created = txt_child;
                }
                else if ((match = Regex.Match(txt_child, @"^estimate:\s*(?<cur>[^\d]+)\s*(?<est>[\d,]+–[\d,]+)\s*$", RegexOptions.IgnoreCase)).Success)
                {
                    // Any case is accepted, and the non-digit currency run may keep a trailing
                    // space: "Estimate: $ 5,000–7,000" gives cur "$ ". The listing check compares
                    // cur plus the comma-free amounts, here "$ 5000–7000". Estimate is stored with
                    // commas and the en dash.
                    string cur = match.Groups["cur"].Value;
                    string est = match.Groups["est"].Value;
                    if (initialized_by_event && event_estimate != cur + est.Replace(",", ""))
                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "event_estimate != lot_estimate. Using Lot value."));
                    // A different earlier currency only warns; Currency is replaced regardless.
                    if (Currency != null && Currency != cur)
                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpected Currency value."));
                    Currency = cur;
                    Estimate = est;
                }
                else if ((match = Regex.Match(txt_child, @"^result:\s*(?<cur>[^\d]+)\s*(?<realized>[\d,]+)\s*$", RegexOptions.IgnoreCase)).Success)
                {
                    // Only the amount, with commas and no currency, is compared with
                    // event_realized, so "Result: $12,000" compares "12,000".
                    string cur = match.Groups["cur"].Value;
                    string realized = match.Groups["realized"].Value;
                    if (initialized_by_event && event_realized != realized)
                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "event_realized != lot_realized. Using Lot value."));
                    if (Currency != null && Currency != cur)
                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpected Currency value."));
                    Currency = cur;
                    Realized = realized;
                }
                else
                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized text line: " + txt_child));
            }
        }

        /// <summary>
        /// Walks the element children of a direct-child div#description_text and splits each
        /// child's HTML at line breaks. Paragraphs with no id, or id specification, are read as
        /// "header: text" sentences; those with id result or estimate are parsed as prices.
        /// Children that are not p set nothing.
        /// </summary>
        private void get_other_Lot_properties(HtmlNode info_wrapper_el, int page_style)
        {
            HtmlNode desc_el = info_wrapper_el.SelectSingleNode("./div[@id='description_text']");
            if (desc_el == null)
            {
                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not retrieve description_text_el. Ignoring."));
                return;
            }
            HtmlNodeCollection first_els = desc_el.SelectNodes("./*");

            bool first_p_skipped = false;
            for (int i = 0; i < first_els.Count; ++i)
            {
                HtmlNode child = first_els[i];

                // For style 2 the check runs once, on the first child; first_p_skipped only
                // records that it has run, and that child is still read below like the rest.
                if (page_style == 2)
                {
                    //Page style 2 has first element <p> that is only for internal structure
                    //This might not be the case in all Page style 2, so let's give warning about it.
                    if (first_p_skipped == false)
                    {
                        if (child.Name != "p")
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Expecting <p> element. Skeeping anyway."));
                        first_p_skipped = true;
                    }
                }

                string[] split = child.InnerHtml.split_br();
                for (int s = 0; s < split.Length; ++s)
                {
                    string inner = split[s];
                    HtmlDocument tmp_doc = new HtmlDocument();
                    // Each piece is wrapped in <p> and parsed on its own, so the text of its
                    // top-level nodes gives the lines.
                    tmp_doc.LoadHtml("<p>" + inner + "</p>");

                    HtmlNodeCollection childes = tmp_doc.DocumentNode.ChildNodes;
                    for (int c = 0; c < childes.Count; ++c)
                    {

                        string line = childes[c].InnerText.Trim();
                        if (line == "")
                            continue;
                        if (child.Name == "p")
                        {

                            HtmlAttribute id_attr = child.Attributes["id"];
                            if (id_attr == null || id_attr.Value == "specification")
                            {
                                // The splitter gets newline and ". " patterns. The header test is
                                // case-sensitive and needs a space after the colon, so only
                                // lower-case headers such as "provenance: ..." reach the switch.
                                string[] desc_lines = split_description_line(line);
                                for (int j = 0; j < desc_lines.Length; j++)
                                {
                                    string desc_line = desc_lines[j];

                                    Match m = Regex.Match(desc_line, @"^(?<header>[^:]+): (?<desc>.*)$");
                                    if (!m.Success)
                                    {
                                        if (Regex.IsMatch(desc_line, "\\b(signed)\\b", RegexOptions.IgnoreCase))
                                            Signed = true;
                                        else
                                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format("Unrecognized description line ({0}). Ignoring.", desc_line)));
                                    }
                                    else
                                    {
                                        string header = m.Groups["header"].Value;
                                        string desc = m.Groups["desc"].Value;
                                        switch (header)
                                        {
                                            case "provenance":
                                                Provenance = desc;
                                                break;
                                            case "estimate":
                                                string currency_estimate = null;
                                                string estimate = null;
                                                // These cases parse the whole line, not the split
                                                // sentence, with the lower-case prefix at its start:
                                                // "estimate: $5,000–7,000" gives "$" and
                                                // "5,000-7,000". A line holding other sentences
                                                // before it fails that match.
                                                if (get_estimate(line, "estimate: ", ref currency_estimate, ref estimate))
                                                {
                                                    Currency = currency_estimate;
                                                    Estimate = estimate;
                                                }
                                                break;
                                            case "result":
                                                string currency_result = null;
                                                string realized = null;
                                                if (get_realized(this, line, "result: ", ref currency_result, ref realized))
                                                {
                                                    Currency = currency_result;
                                                    Realized = realized;
                                                }
                                                break;
                                            case "exhibited":
                                                ExhibitionHistory = desc;
                                                break;
                                            case "literature":
                                                break;
                                            default:
                                                // Any other header containing signed or signature as
                                                // a word sets Signed, as in "signed and dated: lower
                                                // right".
                                                if (Regex.IsMatch(header, @"\bsign(ed|ature)\b", RegexOptions.IgnoreCase))
                                                    Signed = true;
                                                else
                                                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format("Unrecognized description line header ({0}). Ignoring.", header)));
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {

                                // A result with a different earlier Realized only warns and keeps
                                // the old value; an estimate never replaces an Estimate set
                                // earlier, whatever its value.
                                string id = id_attr.Value;
                                switch (id)
                                {
                                    case "result":
                                        string currency = null;
                                        string realized = null;
                                        if (get_realized(this, line, "result: ", ref currency, ref realized))
                                        {
                                            if (Realized != null && Realized != realized)
                                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized was already set with different value. Ignoring."));
                                            else
                                            {
                                                Currency = currency;
                                                Realized = realized;
                                            }
                                        }
                                        break;
                                    case "estimate":
                                        string currency2 = null;
                                        string estimate = null;
                                        if (get_estimate(line, "estimate: ", ref currency2, ref estimate))
                                        {
                                            if (Estimate != null)
                                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estimate was already set with different value. Ignoring."));
                                            else
                                            {
                                                Currency = currency2;
                                                Estimate = estimate;
                                            }
                                        }
                                        else
                                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized description_text <p> element attribute: id. Ignoring."));

                                        break;
                                    default:
                                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized description_text <p> element attribute: id. Ignoring."));
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// prec_str is put into the pattern as regex text; callers pass an empty string or
        /// "estimate: ". The amounts must be digits and commas joined by an en dash with nothing
        /// after. Null input returns false with no status, while a non-matching line adds a
        /// warning.
        /// </summary>
        private bool get_estimate(string description_line, string prec_str, ref string currency, ref string estimate)
        {
            if (description_line == null) return false;
            Match res_m = Regex.Match(description_line, string.Format(@"^{0}(?<cur>[^\d]+)(?<from>[\d,]+)–(?<to>[\d,]+)$", prec_str));
            if (!res_m.Success)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpected Result line format. Ignoring."));
                return false;
            }
            currency = res_m.Groups["cur"].Value;
            estimate = res_m.Groups["from"].Value + "-" + res_m.Groups["to"].Value;
            return true;
        }
        /// <summary>
        /// Static, taking the parser so the warning lands on the given ParserBase. Null or empty
        /// input returns false silently. Otherwise the line must be the prefix, non-digit currency,
        /// then digits and commas to the end: "result: $12,000" with prefix "result: " gives "$"
        /// and "12,000".
        /// </summary>
        public static bool get_realized(ParserBase pb, string description_line, string prec_str, ref string currency, ref string realized)
        {
            if (string.IsNullOrEmpty(description_line))
            {
                return false;
            }
            Match res_m = Regex.Match(description_line, string.Format(@"^{0}(?<cur>[^\d]+)(?<price>[\d,]+)$", prec_str));
            if (!res_m.Success)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpected Result line format. Ignoring."));
                return false;
            }
            currency = res_m.Groups["cur"].Value;
            realized = res_m.Groups["price"].Value;
            return true;
        }
        /// <summary>
        /// Hands the splitter newline and period-space patterns, plus a further pattern for "no."
        /// after whitespace or at the start.
        /// </summary>
        private string[] split_description_line(string description_line)
        {
            return SplitterHelper.split_not_inside_brackets_ToArray(this, description_line, new string[] { "\\n", "\\. " }, new string[] { @"(?<=(\s|^))no\." });
        }
        /// <summary>
        /// Counts descendant elements at any depth that are not text-like themselves and whose
        /// children all are. An element with no children counts. In
        /// "&lt;h1&gt;Name&lt;/h1&gt;&lt;h2&gt;Title &lt;i&gt;x&lt;/i&gt;&lt;/h2&gt;", h1 and h2
        /// count but i does not, giving 2.
        /// </summary>
        private static int get_number_of_non_text_childes(HtmlNode title_text_el)
        {
            int res = 0;
            HtmlNodeCollection childes = title_text_el.SelectNodes(".//*");
            foreach (HtmlNode child in childes)
            {
                if (!is_text_element(child))
                {
                    bool text_child_content = true;
                    foreach (var ch in child.ChildNodes)
                    {
                        if (!is_text_element(ch))
                        {
                            text_child_content = false;
                            break;
                        }
                    }
                    if (text_child_content)
                        res++;
                }
            }
            return res;
        }

        /// <summary>
        /// Case-insensitive whole-name match, so #text, hr, br, i and a are text-like, but span or
        /// b are not.
        /// </summary>
        private static bool is_text_element(HtmlNode el)
        {
            return Regex.IsMatch(el.Name, @"^(#text|hr|br|i|a)$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Direct text nodes only, trimmed, with empties dropped; entities are left for the caller
        /// to decode.
        /// </summary>
        private static string[] get_element_just_text_and_trim(HtmlNode el)
        {
            return el.SelectNodes("./text()").Select(l => l.InnerText.Trim()).Where(l => l != "").ToArray();
        }

        public virtual string LotNum { get; set; }

        public virtual Uri URL { get; set; }

        /// <summary>
        /// The format depends on the route: en dash without commas from JSON, hyphen with commas
        /// from get_estimate, or the whole text with its currency sign from a "header: text"
        /// description line.
        /// </summary>
        public string Estimate { get; private set; }

        public string Description { get; private set; }

        public string FullDescription { get; private set; }

        public string Provenance { get; private set; }

        public Artists Artist { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// "$" on the JSON route; elsewhere, the non-digit text before the amount, trimmed on some
        /// paths and left as matched on others.
        /// </summary>
        public virtual string Currency { get; private set; }

        public string Measure { get; private set; }

        /// <summary>
        /// Computed from Measure with the helper's default patterns on every read; nothing is
        /// cached.
        /// </summary>
        public Dimensions Dimension
        {
            get
            {
                return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure);
            }
        }

        /// <summary>
        /// Integer text from JSON, digits with commas from get_realized, or the whole text with its
        /// currency sign from a description line.
        /// </summary>
        public virtual string Realized { get; private set; }

        /// <summary>
        /// Only the JSON route sets it; the HTML routes leave the default false.
        /// </summary>
        public virtual bool IsWithdrawn { get; private set; }

        public string CatalogueNotes { get; private set; }

        public string Image { get; private set; }

        public Stream ImageStream { get; private set; }

        public string Created { get; private set; }

        public string Edition { get; private set; }

        public string Medium { get; private set; }

        public string Condition { get; private set; }

        public string ExhibitionHistory { get; private set; }

        /// <summary>
        /// Null means no signature wording was found, since every assignment in this class sets it
        /// to true.
        /// </summary>
        public bool? Signed { get; private set; }

        /// <summary>
        /// Accepts only detail crawls whose parameters WrightHelper recognises as a lot page.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details
                && WrightHelper.IsWrightLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Wright Single Lot Crawling Tool"; }
        }
    }
}
