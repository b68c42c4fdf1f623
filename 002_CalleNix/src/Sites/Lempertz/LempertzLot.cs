/*
 * Parses one Lempertz lot page and checks it against the values the event listing passed in
 * through the eight-argument constructor; instances made any other way stop at once with an error.
 * The page's main block supplies the description, provenance, exhibition history and a four-digit
 * year, while the listing description's lines supply the name, medium and measure. The h1 header
 * gives artist and name, the aside block gives lot number, estimate, result and currency, and an
 * rsImg image gives the picture. Where listing and page disagree a warning is set: the listing
 * wins for artist, name and image, the page wins for estimate and result, and a differing lot
 * number ends the parse with an error. Success is set only once the lot number matches and the
 * image and dimensions have been read.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CalleNix.Interfaces;
using HtmlAgilityPack;
using CalleNix.Helpers;

namespace CalleNix.Sites.Lempertz
{
    public class LempertzLot : ParserBase, Interfaces.ILotDetails
    {
        #region Variables
        /// <summary>
        /// Set only by the listing constructor; InternalInit refuses to run without it.
        /// </summary>
        private bool initialized_by_event = false;
        private string created_from_event_page;
        /// <summary>
        /// Listing estimate and result with all whitespace removed, so they compare directly with
        /// the page's digits text, which is stripped the same way.
        /// </summary>
        private string estiame_str_from_event_page;
        public string realized_str_from_event_page;
        /// <summary>
        /// Listing description; split into lines in InternalInit, it is the source for name, medium
        /// and measure.
        /// </summary>
        private readonly string description_from_event_page;

        /// <summary>
        /// Compared with the lot number read from the page; a difference aborts the parse.
        /// </summary>
        public string lot_num_from_event_page = null;
        /// <summary>
        /// Starts as the listing name and serves in InternalInit as the working name, to which
        /// continuation lines are appended before it becomes Name.
        /// </summary>
        private string name_from_event_page = null;
        private string artist_from_event_page = null;
        private string image_from_event_page = null;
        #endregion

        #region Constructors
        public LempertzLot()
        {
        }

        internal LempertzLot(Uri url)
        {
            URL = url;
        }

        /// <summary>
        /// Estimate and result lose their whitespace here; the other listing values are kept as
        /// given.
        /// </summary>
        internal LempertzLot(Uri url, string lot_num, string name, string artist, string image, string estiame_str, string realized_str, string description)
        {
            URL = url;
            initialized_by_event = true;
            lot_num_from_event_page = lot_num;
            name_from_event_page = name;
            artist_from_event_page = artist;
            image_from_event_page = image;
            estiame_str_from_event_page = remove_spaces(estiame_str);
            realized_str_from_event_page = remove_spaces(realized_str);
            description_from_event_page = description;
        }
        #endregion

        #region Object Methods
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // The default and URL-only constructors leave the flag false, so only instances built
            // from listing data get past this check.
            if (!initialized_by_event)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Crawling should be in Event level only (not in Lot level). Aborting."));
                return;
            }

            URL = crawlParam.Url;

            string Lot_page_html = Helpers.HTTPHelper.get_page_html(URL, Encoding.UTF8);

            HtmlDocument lot_page_doc = new HtmlDocument();
            lot_page_doc.LoadHtml(Lot_page_html);

            HtmlNode root_div_el = lot_page_doc.DocumentNode.SelectSingleNode("//div[@class='maincontent-InnerWrap']");

            // Description keeps the whole cleaned block, while its direct children are walked
            // below for sections and lines.
            Description = root_div_el == null ? null : root_div_el.InnerHtml.ClearHTML(true);

            HtmlNodeCollection details_el_all = root_div_el == null ? null : root_div_el.SelectNodes("./*");
            
            if (details_el_all == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not get Details Element."));
            }
            else
            {
                List<string> description_ar_tmp = new List<string>();

                // The first child is expected to be a div and is skipped; each element before the
                // first div gets a warning and is still parsed as a line.
                bool first = false;
                for (int i = 0; i < details_el_all.Count; i++)
                {
                    HtmlNode desc_el = details_el_all[i];

                    if (!first)
                    {
                        if (desc_el.Name == "div")
                        {
                            first = true;
                            continue; // here: desc_el.Name = 'div'
                        }

                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Expecting first element in Details to be <div>. Ignoring."));
                    }

                    string desc_innerText = desc_el.InnerText.Trim().HtmlDecode();
                    // Blank elements are dropped, so they take no position among the lines.
                    if (desc_innerText == "")
                        continue;

                    #region Parse sections under description (e.g.: provenance, exhibition history)
                    if (desc_el.Name == "h2")
                    {
                        // Matches the raw header text. For Provenance and Exhibitions the next
                        // element is read as the section body and i moves past it, so that body is
                        // not added as a line while the header itself is. Literature and
                        // Certificate bodies stay ordinary lines.
                        switch (desc_el.InnerText)
                        {
                            case "Provenance":
                                HtmlNode provenance_el = details_el_all[++i];
                                Provenance = provenance_el.InnerText;
                                break;

                            case "Exhibitions":
                                HtmlNode exhibition_el = details_el_all[++i];
                                ExhibitionHistory = exhibition_el.InnerText;
                                break;

                            case "Literature":
                            case "Certificate":
                                break;

                            default:
                                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized description header. Ignoring."));
                                break;
                        }
                    }
                    else if (desc_el.Name != "p")
                    {
                        // A div holding a Tags header is skipped entirely; any other non-p element
                        // gets a warning but is kept as a line.
                        if (desc_el.Name == "div" && desc_el.SelectSingleNode("./h2[text()='Tags']") != null)
                            continue;

                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Expecting element of Details to be <p>. Ignoring."));
                    }
                    #endregion

                    // Created takes the first line that is exactly four digits, e.g. '1923'.
                    if (Created == null)
                        if (Regex.IsMatch(desc_innerText, "^\\d{4}$"))
                            Created = desc_innerText;

                    description_ar_tmp.Add(desc_innerText);
                }

                string[] description_ar;
                // The listing description is the source of lines. Each of its lines must equal the
                // page line at the same index, and every mismatch, or a page with fewer lines,
                // adds a warning; extra page lines such as section headers are not compared.
                if (initialized_by_event)
                {
                    description_ar = get_description_ar(description_from_event_page);

                    //Since the Event page does not have Provenance & Exhibition History, validate the rest of the description Match:
                    for (int i = 0; i < description_ar.Length; i++)
                        if (i >= description_ar_tmp.Count || description_ar[i] != description_ar_tmp[i])
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Event and Lot pages have Different description. Ignoring."));
                }
                else
                    description_ar = description_ar_tmp.ToArray();

                int cur_pos = 1;

                skeep_year_line_if_exist(description_ar, ref cur_pos);

                // A description too short to hold a name line keeps the listing name.
                string name_tmp = cur_pos < description_ar.Length ? description_ar[cur_pos] : name_from_event_page;
                if (initialized_by_event)
                {
                    // The listing name is cut at its first '...' or line break, so a shortened
                    // listing name is checked as a prefix of the description line.
                    string name_from_event_page_trimmed = my_trim_end(name_from_event_page);
                    if (!name_tmp.StartsWith(name_from_event_page_trimmed))
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Expecting third line in the description to be the Name."));
                }
                name_from_event_page = name_tmp;

                // The search for medium and measure starts on the line after the name.
                cur_pos++;

                int next_pos;
                string med_tmp, meas_tmp;
                
                if (!is_medium_and_measure_line(description_ar, cur_pos, out next_pos, out med_tmp, out meas_tmp))
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not find Medium and Measure line."));
                }
                else
                {
                    Medium = med_tmp;
                    Measure = meas_tmp;

                    for (int i = cur_pos; i < next_pos; i++)
                        name_from_event_page += "\r\n" + description_ar[i];
                }

                string created_tmp;
                // When the helper reports a created value in the name, the name goes back to the
                // single name line, dropping appended lines, and the value is kept in
                // created_from_event_page.
                bool name_has_created = ParserHelper.extract_Created_from_Field(ref name_from_event_page, out created_tmp);
                if (name_has_created)
                {
                    name_from_event_page = name_tmp;
                    created_from_event_page = created_tmp;
                }
            }

            #region Get Artist
            HtmlNode artist_name_el = lot_page_doc.DocumentNode.SelectSingleNode("//h1[@class='hr']");
            if (artist_name_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not get: artist_and_name Header."));
            }
            else
            {
                string artist_name_text_decoded = artist_name_el.InnerText.HtmlDecode().Trim();

                // The first part split on ', ' is the artist and the rest form the name; e.g.
                // 'Artist, studio of, Still life, fruit' gives artist 'Artist' and name 'Still
                // life, fruit'. With exactly two parts the second is the name as it stands.
                string[] artist_name_ar = Regex.Split(artist_name_text_decoded, ", ");
                string artist_tmp_tmp = artist_name_ar[0];
                string name_tmp_tmp = null;

                if (artist_name_ar.Length == 1)
                {
                    name_tmp_tmp = null;
                }
                else
                {
                    int cur = 1;
                    if (artist_name_ar.Length > 2)
                    {
                        // Only with three or more parts: leading parts matching the year pattern
                        // set Created, parts with an attribution phrase are skipped, and the first
                        // other part starts the name; the attribution phrases are matched
                        // case-sensitively, unlike the year pattern.
                        while (cur < artist_name_ar.Length)
                            if (Regex.IsMatch(artist_name_ar[cur], CreatedHelper.year_in_a_sentence_re, RegexOptions.IgnoreCase))
                                Created = artist_name_ar[cur++];
                            else if (Regex.IsMatch(artist_name_ar[cur], "attributed to|circle of|follower of|copy after|in the manner of|studio of|^called\\s+"))
                                cur++;
                            else
                                break;
                    }

                    // Remaining parts are joined back with ', '; the name stays null when none
                    // remain.
                    for (int i = cur; i < artist_name_ar.Length; i++)
                    {
                        if (name_tmp_tmp != null)
                            name_tmp_tmp += ", ";
                        else
                            name_tmp_tmp = "";

                        name_tmp_tmp += artist_name_ar[i];
                    }
                }

                // The listing artist is used even when the header differs; the header artist is
                // used only without listing data.
                if (initialized_by_event)
                {
                    if (artist_tmp_tmp != artist_from_event_page)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Artist value in Lot page is different than in the Event page. Using Event page value."));
                    Artist = new Artists(artist_from_event_page);
                }
                else
                    Artist = new Artists(artist_tmp_tmp);

                if (initialized_by_event)
                {
                    // my_compare treats two empty names as equal and otherwise checks, ignoring
                    // case and whitespace, that the header name starts with the listing name cut
                    // at '...'.
                    if (!my_compare(name_tmp_tmp, name_from_event_page))
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Name value in Lot page is different than in the Event page. Using Event page value."));
                    Name = name_from_event_page;
                }
                else
                    Name = name_tmp_tmp;
            }
            #endregion

            #region Get LotNum, Estimate and Result
            HtmlNode lot_number_and_price_el = lot_page_doc.DocumentNode.SelectSingleNode("//div[@class='asidecontent-InnerWrap']");
            
            // Each failure from here on sets an error and skips everything after it, including
            // image, dimensions and the Success status.
            if (lot_number_and_price_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not get lot_number_and_price_el. Aborting."));
            }
            else
            {
                HtmlNode lot_number_el = lot_number_and_price_el.SelectSingleNode("./h2");

                if (lot_number_el == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not get lot_number_el. Aborting."));
                }
                else
                {
                    // Takes the digits after 'Lot ', e.g. 'Lot 123' gives '123'; a number
                    // differing from the listing's ends the parse.
                    Match lot_number_match = Regex.Match(lot_number_el.InnerText.Trim(), "Lot (?<lot_n>\\d+)");
                    if(!lot_number_match.Success)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed not get lot_number from element. Aborting."));
                    }
                    else
                    {
                        string lot_number =  lot_number_match.Groups["lot_n"].Value;
                        if (initialized_by_event && lot_num_from_event_page != lot_number)
                            SetStatus(new ParseExeption(ExeptionLevel.Error, "lot_number value in Lot page is different than in the Event page. Aborting."));
                        else
                        {
                            LotNum = lot_number;

                            HtmlNode lot_infos_el = lot_number_and_price_el.SelectSingleNode("./div[@class='infos']");
                            if (lot_infos_el == null)
                            {
                                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_infos_el. Ignoring."));
                            }
                            else
                            {
                                // Each h3 header is paired with its following div.digits sibling,
                                // and the untrimmed header text picks estimate or result.
                                HtmlNodeCollection info_header_all_el = lot_infos_el.SelectNodes(".//h3");
                                if (info_header_all_el == null)
                                {
                                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not get info_header element."));
                                }
                                else
                                {
                                    foreach (HtmlNode info_header_el in info_header_all_el)
                                    {
                                        string info_header_str = info_header_el.InnerText;

                                        HtmlNode info_digits_el = info_header_el.SelectSingleNode("./following-sibling::div[@class='digits']");
                                        if (info_digits_el == null)
                                        {
                                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not get info_digits element."));
                                        }
                                        else
                                        {
                                            // Whitespace is removed so the text matches the stored
                                            // listing strings, e.g. 'EUR 3.000 - EUR 4.000'
                                            // becomes 'EUR3.000-EUR4.000', giving currency 'EUR',
                                            // from '3.000' and to '4.000'.
                                            string info_digits_str = Regex.Replace(info_digits_el.InnerText.Trim(), "\\s+", "");

                                            Match m = get_price_match(info_digits_str);
                                            // On a failed match every group is empty, so the
                                            // fields set below become empty strings.
                                            if (!m.Success)
                                                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not Match Estimate string. Ignoring."));

                                            switch(info_header_str)
                                            {
                                                case "Estimated price":
                                                    // With a 'to' value the estimate is a range, e.g.
                                                    // '3,000 - 4,000'; the page value is kept even when
                                                    // it differs from the listing.
                                                    Currency = m.Groups["cur"].Value;
                                                    if (m.Groups["to"].Value != "")
                                                        Estimate = fix_price_number(m.Groups["from"].Value) + " - " + fix_price_number(m.Groups["to"].Value);
                                                    else
                                                        Estimate = fix_price_number(m.Groups["from"].Value);
                                                    if(initialized_by_event)
                                                        if(estiame_str_from_event_page != info_digits_str)
                                                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estiame value in Lot page is different than in the Event page. Using Lot page value."));
                                                    break;

                                                case "Result:":
                                                    // A range only warns here; the 'from' value becomes
                                                    // Realized, and the page value wins over the
                                                    // listing.
                                                    if (m.Groups["to"].Value != "")
                                                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Result price cannot have range of prices. Ignoring."));
                                                    Currency = m.Groups["cur"].Value;
                                                    Realized = fix_price_number(m.Groups["from"].Value);
                                                    if (initialized_by_event)
                                                        if (realized_str_from_event_page != info_digits_str)
                                                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estiame value in Lot page is different than in the Event page. Using Lot page value."));
                                                    break;

                                                default:
                                                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Undetected info_header."));
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }

                            #region Get Image
                            // Something like: img class: rsImgs rsMainSlideImage rsImg :
                            // -is parent of: <img ng-if="!lot.videofile" src="" class="rsImg" aria-hidden="false" style="display: inline;">

                            HtmlNode image_section_el = lot_page_doc.DocumentNode.SelectSingleNode("//img[contains(@class, 'rsImg')]");
                            // Uses the first img whose class contains 'rsImg'; a missing element
                            // or src leaves Image unset.
                            if(image_section_el == null)
                            {
                                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not find Image element."));
                            }
                            else
                            {
                                HtmlAttribute src_attr = image_section_el.Attributes["src"];
                                if(src_attr == null)
                                {
                                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not get Image src attribute."));
                                }
                                else
                                {
                                    Image = src_attr.Value;
                                }
                            }    

                            // The listing image, when non-empty, replaces the page image after a
                            // warning.
                            if(!string.IsNullOrEmpty(image_from_event_page) && Image != image_from_event_page)
                            {
                                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Image value in Lot page is different than in the Event page. Using Event page value."));
                                Image = image_from_event_page;
                            }
                            #endregion

                            // Dimensions come from Measure, which stays null when no medium or
                            // measure line was found.
                            Dimension = Helpers.DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure);

                            SetStatus(ParseStatus.Success);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Keeps the leading number, turning dot separators before three or more digits into commas
        /// and keeping a two-digit fraction that starts 1-9 together with its dot: '12.500.50'
        /// gives '12,500.50' and '3.000' gives '3,000'. Text not starting with a digit is returned
        /// trimmed and otherwise unchanged.
        /// </summary>
        private string fix_price_number(string _price)
        {
            string price = _price.Trim();

            Match m = Regex.Match(price, "^(?<int>\\d+([\\.,]\\d{3,})*)(?<frac>\\.([1-9][0-9])|(0[1-9]))?");

            if (m.Success)
            {
                price = m.Groups["int"].Value.Replace(".", ",") + m.Groups["frac"].Value;
            }

            return price;
        }

        #region Object Static Methods
        private static string remove_spaces(string str)
        {
            return Regex.Replace(str, "\\s+", "");
        }

        /// <summary>
        /// Looks only at index 1: a 'NNth century' text, or a word-bounded year from 1000 to 2999
        /// that is_valid_year accepts, moves i by one; arrays with fewer than two lines are left as
        /// they are.
        /// </summary>
        private static void skeep_year_line_if_exist(string[] description_ar, ref int i)
        {
            if (description_ar.Length < 2)
                return;
            Match m = Regex.Match(description_ar[1], "\\d{2}th century", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                i++;
            }
            else
            {
                Match year_match = Regex.Match(description_ar[1], "\\b(?<maybe_year>[12]\\d{3})\\b");
                if (year_match.Success)
                {
                    if (Helpers.ParserHelper.is_valid_year(year_match.Groups["maybe_year"].Value))
                        i++;
                }
            }
        }

        /// <summary>
        /// Unanchored: the currency is the leading run of non-digits, 'from' is the first run of
        /// digits and dots, and 'to' is set only when a hyphen and more non-digits follow it;
        /// absent groups read as empty strings.
        /// </summary>
        public static Match get_price_match(string info_digits_str)
        {
            // Match Should work like this (NOTICE: groups can be non existent - e.g: {int_min} is optional):
            // {cur:[^\d]+}{int_min:[\d\.]+}-[^\d\.]+{int_max:[\d\.]+}
            Match m = Regex.Match(info_digits_str, "(?<cur>[^\\d]+)(?<from>[\\d\\.]+)(-[^\\d]+(?<to>[\\d\\.]+))?"); 
            return m;
        }

        private static string[] get_description_ar(string description)
        {
            // Splits on each CR or LF separately, so the empty piece inside a CRLF pair is dropped
            // along with blank lines.
            return Regex.Split(description, "[\\r\\n]").Select(s => s.Trim()).Where(s => s != "").ToArray();;
        }

        /// <summary>
        /// Scans from line i and stops at the first line that yields a medium or a measure, leaving
        /// j on that line; with no match, j ends at the array length. Each line is split on '. ' or
        /// ', ', so 'Oil on canvas, 50 x 60 cm' gives medium 'Oil on canvas' and measure '50 x 60
        /// cm' if the helpers accept both; a single-part line counts as a medium, or failing that
        /// as a measure, alone.
        /// </summary>
        private bool is_medium_and_measure_line(string[] description_ar, int i, out int j, out string medium, out string measure)
        {
            medium = null;
            measure = null;

            for (j = i; j < description_ar.Length; j++)
            {
                string[] line_ar = Regex.Split(description_ar[j], "[\\.,] ");
                string[] _separators = SplitterHelper.get_separators_array(description_ar[j], line_ar);

                if (line_ar.Length > 1)
                {
                    // More than one subline:
                    // Approach: is_medium_line(line_ar[0]) and \/
                    //           find last index of a subline with is_measure_line(line_ar[i])
                    //           medium = line_ar[0..i]
                    //           measure = line_ar[i..]

                    if (!MediumHelper.is_medium_line(line_ar[0], true, false, true))
                    {
                        // A multi-part line whose first part is not a medium is passed over, even
                        // when a later part is a measure.
                        continue;
                    }

                    int last_valid_measure_i;
                    // Searches from the end, so the last measure part marks the split; reaching
                    // index 0 means no measure part was found.
                    for (last_valid_measure_i = line_ar.Length - 1; last_valid_measure_i > 0; last_valid_measure_i--)
                        if (MediumHelper.is_measure_line(line_ar[last_valid_measure_i], true))
                            break;

                    if (last_valid_measure_i == 0)
                    {
                        continue;
                    }
                    
                    medium = line_ar[0];
                    // Rebuilds each side with the separator that stood before each part, so the
                    // original punctuation is kept.
                    for (int k = 1; k < last_valid_measure_i; k++
                    ) {
                        medium += _separators[k] + line_ar[k];
                    }

                    measure = line_ar[last_valid_measure_i];
                    for (int k = last_valid_measure_i + 1; k < line_ar.Length; k++)
                    {
                        measure += _separators[k] + line_ar[k];
                    }

                    return true;
                }

                if (MediumHelper.is_medium_line(line_ar[0], true, false, true))
                {
                    medium = line_ar[0];
                    return true;
                }
                else if (MediumHelper.is_measure_line(line_ar[0], true))
                {
                    measure = line_ar[0];
                    return true;
                }
            }

            return false;
        }

        private bool my_compare(string str1, string str2)
        {
            // Two empty values count as equal; a single empty value counts as different.
            if(string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
            {
                return true;
            }
            else if(string.IsNullOrEmpty(str1))
            {
                return false;
            }
            else if (string.IsNullOrEmpty(str2))
            {
                return false;
            }

            // E.g. 'Still Life with Fruit' against 'Still life wi...' compares
            // 'stilllifewithfruit' with 'stilllifewi' and returns true.
            return remove_white_spaces_and_tolower(str1).StartsWith(my_trim_end(remove_white_spaces_and_tolower(str2)));
        }

        private static string remove_white_spaces_and_tolower(string str)
        {
            return Regex.Replace(str, "\\s+", "").ToLower();
        }

        private static string my_trim_end(string txt)
        {
            // After TrimStart, keeps the text before the first '...', together with any whitespace
            // in front of it, or before the first line break.
            String[] split_and_trim_start_ar = Regex.Split(txt.TrimStart(), "\\s*\\.\\.\\.|[\\r\\n]");
            return split_and_trim_start_ar[0]; //"trim end" implemented by Split
        }
        #endregion
        #endregion

        #region Interface Methods
        /// <summary>
        /// Unlike the other details, these two have public setters.
        /// </summary>
        public virtual string LotNum { get; set; }
        public virtual Uri URL { get; set; }

        //  ---------- ILotDetails ----------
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
        public Dimensions Dimension { get; private set; }
        //  -------- END ILotDetails --------

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // A lot URL accepted here still fails in InternalInit unless the instance came from
            // the listing constructor.
            return crawlParam.Type == CrawlType.Details && LempertzHelper.IsLempertzLotPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Lempertz Single Lot Crawling Tool";
            }
        }
        #endregion
    }    
}
