/*
 * Fills the ILotDetails fields of one Bonhams lot: number, price, estimate, image, artist, name,
 * medium, measure, provenance and others. A lot is built either from an entry in an event's JSON,
 * or from a crawl URL alone. For a JSON entry, InternalInit first reads the number, realized
 * price, currency, estimate, image and withdrawn state from the JSON. In both cases it then
 * fetches the lot's HTML page, retrying on failure, and parses it with HtmlAgilityPack. For a
 * JSON-built lot the page values only check the JSON ones, and any mismatch becomes a warning; a
 * URL-built lot takes the page values. Statuses pile up through SetStatus, and a missing page,
 * lotNo element or description element ends parsing before success is set.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using CalleNix.Sites.Bonhams.DO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace CalleNix.Sites.Bonhams
{
    public class BonhamsLot : ParserBase, ILotDetails
    {
        /// <summary>
        /// The lot's entry from the event JSON; it is read only when initialized_by_event is true.
        /// </summary>
        public JToken lot_jt;
        /// <summary>
        /// Chooses the path in InternalInit. When true, the JSON values come first and are kept,
        /// and the page is used only to check them.
        /// </summary>
        public bool initialized_by_event = false;

        public BonhamsLot() { }
        internal BonhamsLot(SiteCrawlParams eventCrawlParam, JToken lot_jt)
        {
            initialized_by_event = true;

            this.lot_jt = lot_jt;
            this.URL = new Uri(eventCrawlParam.Url.Scheme + "://" + eventCrawlParam.Url.Host + (string)lot_jt["url"]);
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // Extract Info from event Level
            //-------------------------------
            if (!initialized_by_event)
            {
                // A URL-built lot starts with nothing set, so every field below comes from the
                // page.
                this.URL = crawlParam.Url;
            }
            else
            {
                // The token is turned back into JSON text so it can be bound to LotDO's typed
                // properties.
                var lot_do = JsonConvert.DeserializeObject<LotDO>(lot_jt.ToString());

                LotNum = lot_do.iSaleLotNo.ToString();

                if (lot_do.hammer_prices != null)
                {
                    // An empty prices array makes First null and leaves Realized and Currency
                    // unset.
                    var prices = lot_do.hammer_prices["prices"];
                    if (prices.First != null)
                    {
                        var first = (JObject)prices[0];
                        // Only the first price entry is used; for example, value "2,260,000" with
                        // currency "USD".
                        Realized = ((string)first["value"]).Trim();
                        Currency = ((string)first["currency"]).HtmlDecode().Trim();
                        // A hammer price on a lot whose status is anything but SOLD is kept, but
                        // it is flagged with a warning.
                        if (lot_do.sLotStatus != "SOLD")
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot is detected as Realized. Expecting LotStatus to be 'SOLD'."));
                        }
                    }
                }

                // Only the part of the JSON image url before the first '&' is kept, so it can be
                // compared with the page image, which goes through the same helper.
                Image = extract_image_url((string)lot_do.image["url"]);

                if (lot_do.high_low_estimates != null)
                {
                    var prices = lot_do.high_low_estimates["prices"];
                    if (prices.First != null)
                    {
                        var first = prices[0];
                        // The estimate reads as "low - high", for example "3000000 - 5000000", and
                        // its currency replaces the one taken from the hammer price.
                        Estimate = first["low"] + " - " + ((string)first["high"]).Trim();
                        Currency = ((string)first["currency"]).HtmlDecode().Trim();
                    }
                }

                // Remove lots that were withdrawn
                string desc = lot_do.styled_title.HtmlDecode();
                // A title that starts with "Lot withdrawn" marks the lot as withdrawn; the caption
                // check on the page can also set this.
                if (Regex.IsMatch(desc, @"^Lot withdrawn", RegexOptions.IgnoreCase))
                {
                    IsWithdrawn = true;
                }
            }

            // Extract lot details from lot html page
            //-----------------------------------
            string doc_content = null;

            // Makes up to five attempts and sleeps two seconds after each failure. doc_content
            // stays null only if every attempt throws.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    var request = this.URL.CreateRequest();
                    doc_content = request.GetHttpResponse().Response;
                }
                catch (Exception)
                {
                    Thread.Sleep(2000);
                    continue;
                }
                break;
            }

            if (doc_content == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "failed to load html (after 4 retries)."));
                return;
            }

            // The whole raw page HTML is stored before any element is looked up.
            FullDescription = doc_content;

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(doc_content);

            var lotNo_el = doc.DocumentNode.SelectSingleNode("//div[@class='lotNo']");
            if (lotNo_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lotNo element. Aborting."));
                return;
            }
            // Takes the word after "Lot" or "Item"; for example, "Lot 64" gives "64".
            var new_LotNum = RegexHelper.GetValue(@"(Lot|Item)\s*(?<lot_num>\w+)", lotNo_el.InnerText, "lot_num");
            // For a JSON-built lot, the number from iSaleLotNo wins, and a different page number
            // only adds a warning. In every other case the page number is stored.
            if (initialized_by_event && this.LotNum != new_LotNum)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, $"LotNum extracted at Event level ({LotNum}) is different than extracted at Lot level ({new_LotNum})."));
            else this.LotNum = new_LotNum;

            //------------------ Image ------------------

            var img_el = doc.DocumentNode.SelectSingleNode("//div[@id='lot_slider']/div/img");
            // With no page image, a JSON-built lot that already has an image gets a warning.
            // Otherwise an Error status is set, but parsing goes on.
            if (img_el == null)
            {
                if (initialized_by_event && Image != null)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Image was found only at Event Level."));
                else SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get Image element."));
            }
            else
            {
                var src = img_el.Attributes["src"].Value;
                var new_Image = extract_image_url(src);
                // A JSON-built lot keeps its JSON image and only warns when the page image
                // differs; a URL-built lot takes the page image.
                if (initialized_by_event && Image != new_Image)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, $"Image extracted at Event level ({Image}) is different than extracted at Lot level ({new_Image})."));
                else if (!initialized_by_event)
                    Image = new_Image;
            }

            //------------------ Realized ------------------

            var sold_el = doc.DocumentNode.SelectSingleNode("//div[@class='sold_for']");
            string new_Realized = null;
            string new_Currency = null;
            if (sold_el != null)
            {
                // For example, "sold for US$ 2,260,000" gives cur "US$ ", which is trimmed to
                // "US$", and pri "2,260,000".
                var re = RegexHelper.GetGroupCollection(@"sold for\s+(?<cur>[^\d]+)\s*(?<pri>[\d,]*)", sold_el.InnerText.HtmlDecode(), "cur", "pri");

                // The values are used only when the collection holds both requested groups;
                // otherwise both stay null and a warning is set.
                if (re.Count == 2)
                {
                    new_Realized = re["pri"].Trim();
                    new_Currency = re["cur"].Trim();
                }
                else SetStatus(new ParseExeption(ExeptionLevel.Warning, $"Failed to parse Realized ({sold_el.InnerText})."));
            }
            // With no sold_for element, new_Realized is null, so a JSON-built lot that has a
            // hammer price gets a mismatch warning. Currency is compared only when the two
            // realized values agree and are not null.
            if (initialized_by_event && Realized != new_Realized)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, $"Realized extracted at Event level ({Realized}) is different than extracted at Lot level ({new_Realized})."));
            else if (initialized_by_event && Realized != null && Currency != new_Currency)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, $"Currency extracted at Event level ({Currency}) is different than extracted at Lot level ({new_Currency})."));
            else if (!initialized_by_event)
            {
                // For a URL-built lot, a page with no sold_for element sets both fields to null.
                Realized = new_Realized;
                Currency = new_Currency;
            }

            //------------------ Estimate ------------------

            var pest_el = doc.DocumentNode.SelectSingleNode("//div[@class='price_estimates']");
            string new_estimate = null;
            if (pest_el != null)
            {
                // For example, "US$ 3,000,000 - 5,000,000" gives "3,000,000 - 5,000,000" with
                // currency "US$". The word "million" is accepted inside either bound.
                var re = RegexHelper.GetGroupCollection(@"^\s*(?<cur>[^\d]+)\s*(?<est_from>([\d,\.\s]|million)+)\s*-[^\d]+(?<est_to>([\d,\.\s]|million)+)", pest_el.InnerText.HtmlDecode(), "cur", "est_from", "est_to");
                if (re.Count == 3)
                {
                    new_estimate = re["est_from"].Trim() + " - " + re["est_to"].Trim();
                    // When an estimate parses, its currency replaces the one from sold_for, so the
                    // checks and assignments below use the estimate's currency.
                    new_Currency = re["cur"].Trim();
                }
                else SetStatus(new ParseExeption(ExeptionLevel.Warning, $"Failed to parse Estimate ({pest_el.InnerText})."));
            }
            if (initialized_by_event && Estimate != new_estimate)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, $"Estimate extracted at Event level ({Estimate}) is different than extracted at Lot level ({new_estimate})."));
            else if (initialized_by_event && Estimate != null && Currency != new_Currency)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, $"Currency extracted at Event level ({Currency}) is different than extracted at Lot level ({new_Currency})."));
            else if (!initialized_by_event)
            {
                // A URL-built lot takes its currency from the estimate if one parsed, else from
                // sold_for, else null.
                Estimate = new_estimate;
                Currency = new_Currency;
            }

            var lot_caption_status_nodes = doc.DocumentNode.SelectNodes("//div[@class='lot_caption_status']");
            if (lot_caption_status_nodes != null)
            {
                // Only the first caption is checked for "withdrawn"; finding more than one only
                // adds a warning.
                if (lot_caption_status_nodes.Count > 1)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unhandled too many elements for lot_caption_status."));
                }
                if (lot_caption_status_nodes.Count > 0)
                {
                    if (Regex.IsMatch(lot_caption_status_nodes[0].InnerText, "withdrawn", RegexOptions.IgnoreCase))
                    {
                        IsWithdrawn = true;
                    }
                }
            }

            //------------------ Artist ------------------

            var lotName_el = doc.DocumentNode.SelectSingleNode("//div[@class='LotName']");
            if (lotName_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get Lot Artist element."));
            }
            else
            {
                // The whole LotName text, decoded and trimmed, becomes the artist.
                Artist = new Artists(lotName_el.InnerText.HtmlDecode().Trim());
            }

            //------------------ Description -----------

            var lotDesc_el = doc.DocumentNode.SelectSingleNode("//div[@class='LotDesc']");
            if (lotDesc_el == null)
            {
                // A page without LotDesc falls back to a div whose class contains mod_copy_text.
                lotDesc_el = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'mod_copy_text')]");
            }
            if (lotDesc_el == null)
            {
                // Returning here skips the footnotes and leaves success unset, even though the
                // status is only a warning.
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get Lot Description element. Aborting."));
                return;
            }
            if (lotDesc_el != null)
            {
                // use logic to add dots, similar to Christies
                //----------------
                var desc_lst = get_paragraph_lst(lotDesc_el);
                // desc_delims[i] is used below as the separator that came before line i, so joined
                // lines keep their original punctuation.
                var desc_delims = SplitterHelper.get_separators_array(lotDesc_el.InnerHtml.HtmlToText(), desc_lst.ToArray());
                int? medium_last_i = null;

                // Each line goes through the checks in order: name, edition, measure, medium,
                // signed, created. The first check that takes a line ends with continue. An
                // edition match is recorded but the line is still tested further, and a line that
                // nothing takes gets a warning.
                for (int i = 0; i < desc_lst.Count; i++)
                {
                    var line = desc_lst[i];

                    // name
                    //-------
                    if (Name == null)
                    {
                        // A line that is only a nationality is appended to the artist (dropped when
                        // the page has no artist) instead of becoming the name.
                        var nat_match = Regex.Match(line, $"^(?<nat>{Consts.nationality_re})$", RegexOptions.IgnoreCase);
                        if (nat_match.Success)
                        {
                            var nat = nat_match.Groups["nat"].Value;
                            // When the artist already contains the nationality, nothing is
                            // appended and the line falls through to become the name.
                            if (Artist == null || !Regex.IsMatch(Artist.FullSourceName, nat, RegexOptions.IgnoreCase)) // hack: handle JACOB LAWRENCE
                            {
                                string year = null;
                                if (i + 1 < desc_lst.Count)
                                {
                                    // A next line that holds a four-digit number counts as a year.
                                    // For example, artist "X" followed by the lines "American" and
                                    // "born 1950" becomes "X, American", then the separator, then
                                    // "born 1950".
                                    if (Regex.IsMatch(desc_lst[i + 1], @"\b[\d]{4}\b"))
                                    {
                                        year = desc_lst[i + 1];
                                    }
                                }
                                if (Artist != null)
                                    Artist.FullSourceName += $", {nat}{((year == null) ? "" : desc_delims[i + 1] + year)}";
                                // The following line is skipped only when it was used as the year.
                                if (year != null)
                                    i++;
                                continue; // continue on the outer loop
                            }
                        }
                        // Name is still null here, so += simply assigns the first line that was
                        // not taken as a nationality.
                        Name += line;
                        // extract creaded from line
                        //------------------
                        if (Created == null)
                        {
                            string name = Name, created;
                            // When the helper returns true, both the created value it found and
                            // the trimmed name replace their fields.
                            var right_trimmed = ParserHelper.extract_Created_from_Field(ref name, out created, this);
                            if (right_trimmed)
                            {
                                Created = created;
                                Name = name;
                            }
                        }
                        continue;
                    }

                    // Edition
                    //-----------
                    
                    var edition = EditionHelper._get_Edition(this, line, 1000);
                    if (edition != null)
                    {
                        Edition = edition;
                    }

                    // Measure
                    //---------
                    if (MediumHelper.is_measure_line(line, true))
                    {
                        // Measure lines are joined with newlines; for example, lines "a" and "b"
                        // give "a\nb".
                        if (Measure == null)
                        {
                            Measure = "";
                        }
                        else
                        {
                            Measure += "\n";
                        }
                        Measure += line;
                        continue;
                    }

                    // Medium
                    //--------
                    if (Medium == null || (medium_last_i != null && medium_last_i >= i - 3))
                    {
                        // Medium is tried while it is unset, or while the line is within three
                        // lines of the last medium line.
                        if (MediumHelper.is_medium_line(line, true, false, true))
                        {
                            medium_last_i = i;
                            if (Medium == null)
                            {
                                Medium = line;
                            }
                            else
                            {
                                Medium += desc_delims[i] + line;
                            }

                            // If truncate_punctuation would change Medium, only a warning is set;
                            // Medium keeps its text.
                            if (Medium != Medium.truncate_punctuation())
                            {
                                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Check if Medium should be trimmed."));
                            }
                            continue;
                        }
                    }

                    // Signed
                    //-----------
                    if (RegexHelper.IsMatch(line, @"\b(signed|inscribed)\b"))
                    {
                        Signed = true;
                        // A year from 1000 to 2999 found in a signed line sets Created, replacing
                        // any value set earlier.
                        var date_match = Regex.Match(line, @"\b(?<created_year>[12]\d{3})\b");
                        if (date_match.Success)
                        {
                            Created = date_match.Groups["created_year"].Value;
                        }
                        continue;
                    }

                    // Created (only if signed did not discover it)
                    //---------
                    if (Created == null)
                    {
                        // Only lines that no earlier check took get here.
                        var created = CreatedHelper.get_Created_from_line_string(line, true);
                        if (created != null)
                        {
                            Created = created;
                            continue;
                        }
                    }
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, $"Undetected Description line: {line}"));
                }
            }

            //------------------ Footnotes -----------

            bool is_w3_schools_style = true;
            // Footnotes come in two layouts: headers in <b> under each li, or loose child nodes of
            // each li. In the loose layout every child node is listed, and i is moved forward by
            // hand as siblings are read, so the loop's own step is 0.
            var footnotes_lst = doc.DocumentNode.SelectNodes("//ul[@id='footnotes_list']/li/b");
            if (footnotes_lst == null)
            {
                footnotes_lst = doc.DocumentNode.SelectNodes("//ul[@id='footnotes_list']/li/node()");
                is_w3_schools_style = false;
            }

            for (int i = 0; footnotes_lst != null && i < footnotes_lst.Count; i += (is_w3_schools_style ? 1 : 0))
                {
                // In the loose layout, a <br> between footnotes is passed over.
                if (!is_w3_schools_style && footnotes_lst[i].Name.ToLower() == "br") // hack
                {
                    i++;
                    continue;
                }

                var footnote_el = footnotes_lst[i];

                List<string> footnote_paragraph;
                // The header text, lowercased and with colons and spaces trimmed, becomes the
                // switch key; for example, "Provenance:" gives "provenance".
                footnote_paragraph = new List<string>(new string[] { footnote_el.InnerText.HtmlDecode().ToLower().Trim(':', ' ') });

                var sib_el = get_following_sibling(footnote_el);
                if (!is_w3_schools_style) i++;
                if (sib_el == null)
                {
                    // Error - too short
                    continue;
                }

                string footnote_firstline = null;
                // A <br> should follow the header. Any other node adds a warning, and its text
                // starts the body.
                if (sib_el.Name.ToLower() != "br")
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, $"Expecting <br> right agter Header: {footnote_paragraph[0]}"));
                    footnote_firstline = sib_el.InnerText;
                }

                // Collects body text until two <br> nodes in a row or the last sibling; a single
                // <br> becomes a newline.
                while (sib_el != null)
                {
                    sib_el = get_following_sibling(sib_el);
                    if (!is_w3_schools_style) i++;
                    if (sib_el == null)
                    {
                        break;
                    }

                    if (sib_el.Name.ToLower() == "br")
                    {
                        sib_el = get_following_sibling(sib_el);
                        if (!is_w3_schools_style) i++;
                        if (sib_el == null)
                        {
                            break;
                        }
                        if (sib_el.Name.ToLower() == "br")
                        {
                            break;
                        }
                        footnote_firstline += "\n";
                    }

                    footnote_firstline += sib_el.InnerText;
                }

                if (footnote_firstline != null)
                {
                    footnote_firstline = footnote_firstline.HtmlDecode().Trim();
                }

                string lit_bib_must_be_left_str = null;
                // Only provenance and exhibited are stored. The literature-style headers are
                // passed over, and any other header gets a warning.
                switch (footnote_paragraph[0])
                {
                    case "provenance":
                        Provenance = footnote_firstline;
                        break;

                    case "exhibited":
                        ExhibitionHistory = footnote_firstline;
                        break;

                    case "literature":
                    case "bibliography": // weird - but yes http://www.bonhams.com/cgi-bin/public_view_lot.pl?auction_id=18130&lot_id=11062
                    case "related work":
                    case "related works": // weird - but yes http://www.bonhams.com/cgi-bin/public_view_lot.pl?auction_id=18201&lot_id=47040
                        break;

                    default:
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, $"Undetected Footnote Header: {footnote_paragraph[0]}. Ignoring."));
                        lit_bib_must_be_left_str = footnote_paragraph[0] + " " + footnote_firstline;
                        break;
                }

                // sib_el is the second <br> or null at this point; null stays null.
                sib_el = get_following_sibling(sib_el);
                if (!is_w3_schools_style) i++;
                if (sib_el != null && sib_el.Name.ToLower() == "br")
                {
                    if (lit_bib_must_be_left_str != null)
                    {
                        // An unknown header that is followed by more text is reported together
                        // with its header and body.
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Notes not collected: " + lit_bib_must_be_left_str));
                    }
                    else
                    {
                        while (true)
                        {
                            sib_el = get_following_sibling(sib_el);
                            if (!is_w3_schools_style) i++;
                            if (sib_el == null)
                            {
                                break;
                            }

                            if (sib_el.Name.ToLower() == "b")
                            {
                                break;
                            }

                            lit_bib_must_be_left_str += sib_el.Name.ToLower() == "br" ? "\n" : sib_el.InnerText;
                        }
                    }
                }
            }

            // This is reached only when the page, the lotNo element and a description element were
            // all found. Errors set earlier, such as a missing image, remain.
            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Returns the next sibling, text nodes included, passing over whitespace-only text nodes;
        /// null gives null.
        /// </summary>
        private static HtmlNode get_following_sibling(HtmlNode el)
        {
            if (el == null) return el;

            // The union returns the first following sibling in document order, whether it is text
            // or an element.
            var sib = el.SelectSingleNode("./following-sibling::text()|./following-sibling::*");
            if (sib != null && sib.Name.ToLower() == "#text" && sib.InnerText.Trim() == "")
                return get_following_sibling(sib);
            return sib;
        }

        private static string get_paragraph_content(List<string> footnote_paragraph)
        {
            string paragraph_firstline = null;
            // Joins every entry after the first one, which is the header, with CRLF. A list with
            // one entry or none gives null.
            for (int i = 1; i < footnote_paragraph.Count; i++)
            {
                if (paragraph_firstline != null) paragraph_firstline += "\r\n";
                paragraph_firstline += footnote_paragraph[i];
            }

            return paragraph_firstline;
        }

        private static List<string> get_paragraph_lst(HtmlNode desc_el)
        {
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            List<string> res = new List<string>();
            var desc_html = desc_el.InnerHtml;
            desc_html = Regex.Replace(desc_html, @"<br>", "\n");
            desc_html = desc_html.HtmlToText();
            // Lines are split at <br> and at comma-space, so "oil, on canvas" gives two lines.
            // Empty pieces are dropped and each piece is trimmed.
            var lines = desc_html.Split(new string[] { "\n", ", " }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

            for (int i = 0; i < lines.Length; i++)
            {
                // Each piece is parsed again as HTML so that leftover tags are stripped and
                // entities are decoded; pieces left empty are skipped.
                doc.LoadHtml(lines[i]);
                string line = doc.DocumentNode.InnerText.HtmlDecode().Trim();
                if (line == "")
                {
                    continue;
                }
                res.Add(line);
            }
            return res;
        }

        private static string extract_image_url(string image_full_url)
        {
            // Cuts at the first '&' after HTML-decoding, so "a?width=600&amp;crop=1" gives
            // "a?width=600".
            var img_url = RegexHelper.GetValue(@"^(?<img_url>.+?)(&|$)", image_full_url.HtmlDecode(), "img_url");
            return img_url;
        }

        #region ILot implementation

        public virtual string LotNum { get; set; } // initialization in bonhams, one by event and other by lot. sometime mismatch between them 
        public virtual Uri URL { get; set; } // initialization in bonhams, one by event and other by lot. sometime mismatch between them 

        public string Estimate { get; private set; }
        public string Description { get; private set; }
        public string FullDescription { get; private set; }
        public string Provenance { get; private set; }
        public Artists Artist { get; private set; }
        public string Name { get; private set; }
        string cur;
        /// <summary>
        /// Every value goes through fix_currency_code on assignment, so Currency holds the result
        /// of that helper rather than the raw text.
        /// </summary>
        public virtual string Currency { get => cur; set => cur = CurrencyHelper.fix_currency_code(value); }
        public string Measure { get; private set; }
        public virtual string Realized { get; set; } // initialization in bonhams, one by event and other by lot. sometime mismatch between them 
        public virtual bool IsWithdrawn { get; private set; }
        public string CatalogueNotes { get; private set; }
        public string Image { get; private set; }
        public Stream ImageStream { get; private set; }
        public string Created { get; private set; }
        public string Edition { get; private set; }
        public string Medium { get; private set; }
        /// <summary>
        /// Condition is always null for this site.
        /// </summary>
        public string Condition { get { return null; } }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        /// <summary>
        /// Recomputed from Measure with the default patterns on every read.
        /// </summary>
        public Dimensions Dimension { get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); } }

        #endregion ILot implementation

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && _CanParseThisURL(crawlParam.Url);
        }

        public static bool _CanParseThisURL(Uri URL)
        {
            return URL.Host.ToLower() == "www.bonhams.com" && RegexHelper.IsMatch(URL.AbsolutePath, @"/auctions/\d+/(preview_)?lot/\d+");
        }

        public override string ToolName { get { return "Bonhams Single Lot Crawling Tool"; } }
    }
}
