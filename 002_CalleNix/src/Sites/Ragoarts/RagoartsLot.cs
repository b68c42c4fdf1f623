/*
 * Scrapes one lot detail page into the ILotDetails fields. InternalInit downloads the page and
 * reads the lot number. When a lot-footer block is present, handle_type_2_of_page fills the
 * artist, image, estimate and the semicolon-separated body first. Later passes read the image and
 * artist fallbacks, the lines in the divs after the artist paragraph, the closed-auction price box
 * and the paragraphs of the description block. Many fields are filled only while still null, but
 * Realized, Currency and Measure can be overwritten. Problems are recorded through SetStatus as
 * warnings, and an Error from the type-2 pass stops parsing.
 */
using System;
using CalleNix.Interfaces;
using System.Web;
using CalleNix.Helpers;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalleNix.Sites.Ragoarts
{
    public class RagoartsLot : ParserBase , ILotDetails, ILot
    {
        /// <summary>
        /// The event constructor sets this. When it is not null, InternalInit compares it with the
        /// lot-page number, warns on a difference and keeps the page value.
        /// </summary>
        public string lot_num_from_event;
        string image_url_from_event;
        public string realized_str_from_event;

        CookieContainer event_cookie = null;
        bool initialized_by_event = false;

        public RagoartsLot() { }

        internal RagoartsLot(Uri url) {
            URL = url;
        }

        /// <summary>
        /// Used when an event page already knows these values; InternalInit still refetches the
        /// page and replaces URL with the crawl URL.
        /// </summary>
        internal RagoartsLot(string lot_num, Uri lot_uri_from_event,
            string image_url, string realized_str)
        {
            initialized_by_event = true;
            lot_num_from_event = lot_num;
            URL = lot_uri_from_event;
            image_url_from_event = image_url;
            realized_str_from_event = realized_str;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // The crawl URL wins over any URL given to a constructor, and it is also the base for
            // the root-relative image path below.
            URL = crawlParam.Url;

            // The page is decoded as UTF-8 and parsed once, and every later XPath query runs on
            // this document.
            string lot_page_html = HTTPHelper.get_page_html(URL, Encoding.UTF8);
            HtmlDocument lot_doc = new HtmlDocument();

            lot_doc.LoadHtml(lot_page_html);

            // The lot number paragraph also anchors the artist lookup and the first description
            // pass. When it is missing, both of those have nothing to start from.
            HtmlNode number_el = lot_doc.DocumentNode.SelectSingleNode("//p[@class='lot-number']");
            if (number_el == null)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unable to get Lot Number Element. Ignoring."));
            else
            {
                string lot_num_from_lot_page = number_el.InnerText.Trim();
                if (lot_num_from_event != null && lot_num_from_event != lot_num_from_lot_page)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format(
                        "LotNum detected in the Event Page ({0}) is not the same as in the Lot Page ({1}). " +
                        "Using the value from the Lot Page.", lot_num_from_event, lot_num_from_lot_page)));
                LotNum = lot_num_from_lot_page;
            }

            // A lot-footer block marks the second page layout. handle_type_2_of_page fills fields
            // first, and an Error status it sets for a missing lot body ends InternalInit here.
            HtmlNode desc_el = lot_doc.DocumentNode.SelectSingleNode("//div[@id='lot-footer']");
            if (desc_el != null)
            {
                handle_type_2_of_page(lot_doc, desc_el);
                if (Status == ParseStatus.Error) return;
            }

            if (Image == null)
            {
                HtmlNode img_el = lot_doc.DocumentNode.SelectSingleNode("//div[@id='lot-display']//img");
                if (img_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot Image Element was not found. Ignoring."));
                else
                {
                    HtmlAttribute src_attr = img_el.Attributes["src"];
                    if (src_attr == null)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning,
                            "Unable to get Lot Image src. Ignoring."));
                    else Image = URL.Scheme + "://" + URL.Host + src_attr.Value;
                    //Note: Ex: http://ragoarts.com/inmediaservices/imaging/lotimageview.aspx?id=179-0102 
                }
            }

            // The artist is the paragraph right after the lot number.
            HtmlNode artist_el = number_el == null ? null : number_el.SelectSingleNode("./following-sibling::p");
            string artist_name = null;
            if (Artist == null)
            {
                if (artist_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Artist Element not found."));
                else
                {
                    // Only the text before the first ';' is kept. "WITHDRAWN" marks the lot
                    // withdrawn and sets no artist. "No Lot" makes the number paragraph the
                    // anchor, so the description divs are looked up from there.
                    artist_name = artist_el.InnerText.HtmlDecode().Split(';')[0].Trim();
                    if (artist_name == "WITHDRAWN") IsWithdrawn = true;
                    else if (artist_name == "No Lot") artist_el = number_el; //So that works all the same.
                    else Artist = new Artists(artist_name);
                }
            }

            // Each child element of every div after the anchor paragraph becomes one raw line.
            // Decoded inner HTML is kept so that the <br> breaks survive for the resplit below.
            HtmlNodeCollection desc_li_col = artist_el == null ? null : artist_el.SelectNodes("./following-sibling::div/*");
            var desc_line_raw_col = new List<string>();
            if (desc_li_col != null)
            for (int i = 0; i < desc_li_col.Count; i++) {
                desc_line_raw_col.Add(desc_li_col[i].InnerHtml.HtmlDecode().Trim());
            }

            //The lot pages Description format puts sections like Exhibition, Literature, etc... in <div>'s.
            //Replacing "<br>"'s with spaces and taking the inner text would join Dimensions with the Medium line,
            //so the original InnerHtml is taken and resplit_desc_lines() resplits the desc lines again,
            //only by "<br>"'s or "\n"'s.
            string[] desc_line_col = SplitterHelper.resplit_desc_lines(desc_line_raw_col.ToArray(), "<br>", "\n").ToArray();

            // In the first pass, the first line becomes Name when the type-2 pass did not set it,
            // and lines equal to Name are dropped. Sale Price and Estimate lines are consumed by
            // their handlers, and the remaining lines go to DescriptionLines in order.
            var DescriptionLines = new List<string>();
            for (int i = 0; i < desc_line_col.Length; i ++)
            {
                string desc_line = desc_line_col[i].HtmlToText().Trim();
                if (Name == desc_line) continue;
                if (Name == null)
                {
                    Name = desc_line;
                    continue;
                }

                if (handle_if_Realized(desc_line)) continue;
                if (handle_if_Estimate(desc_line)) continue;
                DescriptionLines.Add(desc_line);
            }

            string[] description_lines = DescriptionLines.ToArray();

            // A withdrawn lot with no lines left ends here as Success, without reading the price
            // box or the description block.
            if (description_lines.Length == 0 && IsWithdrawn) SetStatus(ParseStatus.Success);
			else
			{
				foreach (string description_line in description_lines)
				{
					// In the second pass each line fills at most one field, tested in this order:
					// provenance text, first medium line, the exact word Signed, first measure
					// line.
					Match provenance_match = Regex.Match(description_line, @"Provenance:\s*(?<txt>.+)$");
					if (provenance_match.Success)
						Provenance = provenance_match.Groups["txt"].Value.HtmlDecode().Trim();

					else if (Name == null)
					{
						if (CompareHelper.are_strings_similar(artist_name, description_line))
							Artist = new Artists(description_line);
						else
						{
							string name_line = description_line;
							String Created_without_brackets;
							CreatedHelper.extract_Created_from_Field(ref name_line, out Created_without_brackets, this);
							Created = Created_without_brackets;

							Name = name_line;
						}
					}
					else if (Medium == null && MediumHelper.is_medium_line(description_line, true, false, true))
					{
						Medium = description_line;
					}
					else if (description_line == "Signed")
						Signed = true;

					else if (Measure == null && MediumHelper.is_measure_line(description_line, true))
					{
						Measure = description_line;
					}
				}

				//There can be TWO lines with prices: Realized and Estimate (right bounded).
				string condition_report_text = null; 
				// The closed-auction box holds the realized price in a span and the estimate in
				// two divs.
				HtmlNode prices_el = lot_doc.DocumentNode.SelectSingleNode(
                    "//div[@class='message-closed']");
				if (prices_el == null)
                {
                    if (Estimate != null && Realized != null)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot Prices Element not found."));
                } 
				else
				{
                    // Only the first span is read, and extra spans add a warning. The result
                    // replaces any Realized and Currency from a Sale Price line, and sets both to
                    // null when the lot closed unsold or the text is not recognized.
                    HtmlNodeCollection prices_el_col = prices_el.SelectNodes("./span");
                    if (prices_el_col != null) 
                    {
                        if (prices_el_col.Count > 1)
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpected number of Span Elements for Realized Price."));
                        bool sold;
                        string realized_text, currency;
                        get_realized(prices_el_col[0].InnerText, out sold ,out realized_text, out currency);
                        Realized = realized_text;
                        Currency = currency;
                    }

                    HtmlNodeCollection estimate_div_col = prices_el.SelectNodes("./div");
                    if (estimate_div_col != null)
                    {
                        // The estimate is read only when there are exactly two divs and the first
                        // reads exactly "Estimate: " with its trailing space; anything else is a
                        // warning.
                        if (estimate_div_col[0].InnerText != "Estimate: " || estimate_div_col.Count != 2)
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpected Estimate Price elements structure."));
                        else
                        {
                            string estimate_text; string est_currency;
                            ParserHelper.get_estimate(this, estimate_div_col[1].InnerText, out estimate_text, out est_currency, "");
                            Estimate = estimate_text;
					        // On a mismatch the warning is logged, and Currency then takes the
					        // estimate's currency.
					        if (Currency != null && Currency != est_currency)
						        SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format(
							        "Estimate currency ({0}) is different than the Currency ({1}) found earlier. Using Realized currency.",
							        Currency, est_currency)));
					        Currency = est_currency;
                        }
                    }
                }

				List<string> desc_col = new List<string>();
                // The union XPath returns whichever of the two divs comes first in the document,
                // and only its direct p children are read.
                HtmlNode description_el = lot_doc.DocumentNode.SelectSingleNode(
                    "//div[@class='description'] | //div[@class='col-md-6']");
                HtmlNodeCollection desc_p_col = description_el == null ? null : description_el.SelectNodes("./p");
                if (desc_p_col == null)
				{
					//Unlikely this ever happens.
					if (condition_report_text != null)
						desc_col = condition_report_text.Split(new string[] { ", " }, StringSplitOptions.None).ToList();
				}
				else
				{
					remove_first_line_if_category_link(desc_p_col); //Save time and "Provenance" noise.
					if (condition_report_text != null)
					{
						//Insert this text as a new node. Such that it goes through the same parsing routine.
						HtmlNode new_node = HtmlNode.CreateNode(condition_report_text);
						desc_p_col.Insert(0, new_node);
					}

					desc_col = new List<string>();
					// SplitterHelper splits each non-empty paragraph on line breaks and on comma,
					// period, semicolon and colon followed by a space. The lot-number abbreviation
					// and the header names go to it as a second list, and all parts are added in
					// order.
					foreach (HtmlNode p in desc_p_col)
					{
						string p_inner = p.InnerHtml.Trim();
						if (p_inner == "") continue;
						//Headers like "provenance: " or "note: " are not split when inside brackets.
						string[] desc_subcol = SplitterHelper.split_not_inside_brackets_ToArray(this, p_inner,
							new string[] { "<br>", @"(\r)?\n", ", ", @"\. ", "; ", ": " },
							new string[] { @"no\.", "(provenance|exhibitions?|report|note|publisher|literature|printer|ward):" });
						foreach (string part in desc_subcol) desc_col.Add(part);
					}
				}

				// The third pass runs over the split parts. Name and then Medium are filled first,
				// and every other part can set Signed, Edition, Measure, a header field or
				// Created.
				for (int i1 = 0; i1 < desc_col.Count; i1++)
				{
					string cur_line = desc_col[i1];
					if (Name == null)
					{
						string line = cur_line;
						Created = CreatedHelper.get_Created_from_Exhibit_Name(this, ref line, Artist);
						Name = line;
					}
					else if (Medium == null && MediumHelper.is_medium_line(cur_line, true, false, true))
						Medium = cur_line;
					else
					{
						if (Signed == null && Regex.IsMatch(cur_line, @"\bsigned\b", RegexOptions.IgnoreCase))
							Signed = true;

						// For "numbered 12/50", Edition becomes "12/50". A second edition match
						// only warns, and the part then goes on to the checks below.
						Match edition_match = Regex.Match(cur_line, @"(numbered|Nos\.)\s+(?<edition>[\-\dXVI\/]+)", RegexOptions.IgnoreCase);
						if (edition_match.Success)
						{
							if (Edition != null)
								SetStatus(new ParseExeption(ExeptionLevel.Warning, "Edition already found. Ignoring."));
							else
							{
								Edition = edition_match.Groups["edition"].Value;
								continue;
							}
						}

						// Measure takes every measure-like part that reaches this point, so the
						// last such part wins.
						if (MediumHelper.is_measure_line(cur_line, true))
							Measure = cur_line;
						else
						{
							// A part like "Provenance: Private Collection" gives header
							// "provenance" and content "private collection", both lowercased.
							// Headers are matched by their ending, so "lot provenance" also
							// counts. Publisher, literature, printer and ward headers are skipped,
							// and any other header warns before the date check.
							Match header_match = Regex.Match(cur_line, @"^(?<header>[^:]+):\s*(?<content>.*)$");
							if (header_match.Success)
							{
								string header = header_match.Groups["header"].Value.ToLower();
								string content = header_match.Groups["content"].Value.ToLower();
								if (Provenance == null && Regex.IsMatch(header, @"provenance$"))
								{
									Provenance = content;
									continue;
								}

								if (ExhibitionHistory == null &&
									Regex.IsMatch(header, @"exhibitions?$"))
								{
									ExhibitionHistory = content;
									continue;
								}

								if (Condition == null &&
									Regex.IsMatch(header, @"condition report$"))
								{
									Condition = content;
									continue;
								}

								if (CatalogueNotes == null &&
									Regex.IsMatch(header, @"note$"))
								{
									CatalogueNotes = content;
									continue;
								}

								if (Regex.IsMatch(header, @"(publisher|literature|printer|ward)$")) continue;
								SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format(
									"Undetected Description Header ({0}).", header)));
							}

							// A part whose dates NumberUtils accepts against the artist's source
							// name becomes Created, and a later such part only warns. The name is
							// null when there is no artist.
							if (NumberUtils.is_dates_in_range_of_artist_living_years(
										Artist == null ? null : Artist.FullSourceName,
										cur_line, true))
							{
								if (Created == null) Created = cur_line;
								else SetStatus(new ParseExeption(ExeptionLevel.Warning, "Created already found. Ignoring."));
							}
						}
					}
				}

				SetStatus(ParseStatus.Success);
			}
        }

        bool handle_if_Realized(string el_txt)
        {
            // Matches a line that ends in "Sale Price: " plus a currency and digits. "Sale Price:
            // $1,200" sets Currency to "$" and Realized to "$1,200", with the symbol kept.
            Match m = Regex.Match(el_txt, @"Sale Price: (?<price>(?<cur>[^\d]+)[\d,]+)$");
            if (m.Success)
            {
                Currency = m.Groups["cur"].Value;
                Realized = m.Groups["price"].Value;
                return true;
            }
            return false;
        }

        bool handle_if_Estimate(string el_txt)
        {
            // Accepts a range or a zero estimate. "Estimate: GBP4,000 - GBP6,000" gives Currency
            // "GBP" and Estimate "GBP4,000 - GBP6,000", and "Estimate: $0" gives "$0". Currency is
            // overwritten on every match.
            Match m = Regex.Match(el_txt, @"Estimate: (?<price>(?<cur>[^\d]+)([\d,]+\s*-\s*([^\d]+)?[\d,]+|0))$");
            if (m.Success)
            {
                Currency = m.Groups["cur"].Value;
                Estimate = m.Groups["price"].Value;
                return true;
            }
            return false;
        }

        //http://ragoarts.com/focus/magazine-view.php?id=252&aid=23
        void handle_type_2_of_page(HtmlDocument lot_doc, HtmlNode desc_el)
        {
            // In the second layout the image URL comes from the media query parameter of the
            // Pinterest share link. Because Image is then set, InternalInit skips its own img
            // lookup.
            HtmlNode img_a_el = lot_doc.DocumentNode.SelectSingleNode(
                "//a[contains(@href, 'http://pinterest.com/pin/create/button')]");
            if (img_a_el == null)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "img_a_el == null."));
            else
            {
                HtmlAttribute img_href_attr = img_a_el.Attributes["href"];
                if (img_href_attr == null) 
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "img_href_attr == null."));
                else
                {
                    Uri pin_url = new Uri(img_href_attr.Value);
                    NameValueCollection img_query_col = HttpUtility.ParseQueryString(pin_url.Query);
                    if (img_query_col == null) SetStatus(new ParseExeption(ExeptionLevel.Warning,
                         "img_query_col == null."));
                    else Image = img_query_col["media"];
                }
            }

            if (desc_el == null)
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get desc_el."));
            else
            {
                // In the title block, the paragraph with class lot-title gives the artist, and a
                // different name on an existing artist only warns. Estimate paragraphs are
                // consumed, bid-button text and a bare "Estimate:" followed by "Add To Bid Form"
                // are ignored, and anything else warns.
                HtmlNode title_el = desc_el.SelectSingleNode(".//div[@class='lot-title']");
                if (title_el != null)
                {
                    HtmlNodeCollection title_col = title_el.SelectNodes("./p");
                    for (int i = 0; title_col != null && i < title_col.Count; i++)
                    {
                        HtmlNode p_el = title_col[i];
                        string p_str = p_el.InnerText.HtmlDecode().Trim();
                        HtmlAttribute title_attr;
                        if (
                            (title_attr = p_el.Attributes["class"]) != null
                            && title_attr.Value == "lot-title"
                            )
                        {
                            if (Artist != null)
                            {
                                if (Artist.FullSourceName != p_str) SetStatus(new ParseExeption( ExeptionLevel.Warning, "Artist name mismatch. Ignoring." ));
                            }
                            else Artist = new Artists(p_str);
                        }
                        // http://ragoarts.com/focus/magazine-view.php?id=301&aid=226&print=1 contains these lines...
                        // <p>Estimate: GBP4,000 -<br> GBP6,000</p>
                        // <input name="submit" value="Add To Bid Form" onclick="submit_value('submit3','Add To Bid Form')" id="submit3" type="button">
                        else if (handle_if_Estimate(p_str)) {}
                        //By definition title_el never contains 'Realized' price; Check http://ragoarts.com/focus/magazine-view.php?id=271&aid=157
                        else if (Regex.IsMatch(p_str, @"Add To Bid Form|Login To Bid")) { }
                        else if (p_str == "Estimate:" && i + 1 < title_col.Count && title_col[i + 1].InnerText == "Add To Bid Form") {  }
                        else SetStatus(new ParseExeption( ExeptionLevel.Warning, "Desc line not parsed. Ignoring." ));
                    }
                }

                HtmlNode lot_details_el = desc_el.SelectSingleNode(".//div[@id='lot-body']");
                // A missing lot body is an Error, which makes InternalInit stop right after this
                // method returns.
                if (lot_details_el == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Unable to get lot_details_el. Aborting."));
                else
                {
                    //Semicolon is not a good split even for FullDescription;
                    //Example: http://ragoarts.com/inmediaservices/imaging/lotdesc.aspx?id=164-10404
                    //So the split is by "; " and not by ";".
                    string[] desc_col = lot_details_el.InnerText.HtmlDecode().Split(new string[] { "; " }, StringSplitOptions.None)
                        .Select(line => line.Trim()).Where(s => s != "").ToArray();

                    for (int i = 0; i < desc_col.Length; i++)
                    {
                        string desc = desc_col[i];
                        if (Name == null) Name = desc;
                        else if (Medium == null && MediumHelper.is_medium_line(desc, true, false, true))
                            Medium = desc;
                        else if (Measure == null && DimensionsHelper.get_Dimensions(null, DimensionsHelper.default_regexs, desc) != null) Measure = desc;
                        else if (Signed == null && Regex.IsMatch(desc, @"\bsigned\b", RegexOptions.IgnoreCase)) 
                            Signed = true;
                        else
                        {
                            // Only the first two pieces of the colon split count: "Provenance:
                            // Sale, London: 1990" gives key "Provenance" and value "Sale, London".
                            // Keys are compared case-sensitively. Literature and Reference are
                            // skipped, and any other key warns.
                            string[] desc_parts = Regex.Split(desc, ":");
                            if (desc_parts.Length > 1)
                            {
                                //Cool, no "ToLower()" needed! They all start with uppercase!
                                string key = desc_parts[0].Trim();
                                string val = desc_parts[1].Trim();
                                switch (key)
                                {
                                    case "Provenance": Provenance = val; break;
                                    case "Note": CatalogueNotes = val; break;
                                    //Any info that you may miss out by disabling these 2 lines, will be parsed by others...
                                    case "Literature":
                                    case "Reference":
                                        break;
                                    default: SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format(
                                        "Unhandled header line ({0}). Ignoring.", key))); break;
                                }
                            }
                            else
                            {
                                // Lines without a colon that start with More, Stamped or Branded,
                                // or that mention marks, are accepted without a warning; other
                                // lines warn.
                                if (Regex.IsMatch(desc, @"^(More|Stamped|Branded)\s") ||
                                    Regex.IsMatch(desc, @"mark(s|ed)?\b", RegexOptions.IgnoreCase)) { }
                                else SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("Unhandled line ({0}). Ignoring.", desc)));
                            }
                        }
                    }

                    // Success here does not end InternalInit, which goes on with its other passes
                    // afterwards.
                    SetStatus(ParseStatus.Success);
                }
            }
        }

        static string[] get_desc_lines(ParserBase pb, string desc_txt)
        {
            string[] desc_lines = SplitterHelper.split_not_inside_brackets_ToArray(pb, desc_txt.HtmlDecode(), new string[] { "; " }, null);
            return desc_lines;
        }

        static void remove_first_line_if_category_link(HtmlNodeCollection desc_col)
        {
            // Drops the first paragraph when it holds a category link, and it needs at least one
            // paragraph in the collection.
            HtmlNode category_link_el = desc_col[0].SelectSingleNode(".//a[@class='category-link']");
            if (category_link_el != null)
                desc_col.RemoveAt(0);
        }

        /// <summary>
        /// Two forms are recognized. One is exactly "Lot closed - unsold". The other, after
        /// trimming, looks like "Lot closed - winning bid:$1,500" and gives currency "$" and
        /// realized "1,500" without the symbol. Both outputs stay null unless the winning-bid form
        /// matches, and unrecognized text warns and counts as unsold.
        /// </summary>
        void get_realized(string txt, out bool sold, out string realized, out string currency)
        {
            realized = currency = null;

            if (txt == "Lot closed - unsold") sold = false;
            else
            {
                Match m = Regex.Match(txt.Trim(), @"^Lot closed - winning bid:(?<cur>[^\d]+)(?<price>[\d,\.]+)$");
                if (!m.Success)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized Price string was not recognized."));
                    sold = false;
                }
                else
                {
                    sold = true;
                    currency = m.Groups["cur"].Value;
                    realized = m.Groups["price"].Value;
                }
            }
        }

        #region Public members

        public virtual string LotNum { get; set; }
        public virtual Uri URL { get; set; }
        public string Estimate { get; private set; }
        public string Description { get; private set; }
        public string FullDescription { get; private set; }

        //Detailed data
        public string Provenance { get; set; }
        public Artists Artist { get; set; }
        public string Name { get; set; }
        public virtual string Currency { get; private set; }
        public string Measure { get; set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }
        public string CatalogueNotes { get; private set; }
        public string Image { get; private set; }
        public Stream ImageStream { get; private set; }
        public string Created { get; private set; }
        public string Edition { get; private set; }
        public string Medium { get; set; }
        public string Condition { get; set; }
        public string ExhibitionHistory { get; set; }
        public bool? Signed { get; set; }

        public Dimensions Dimension 
		{ 
			// Recomputed from Measure on every read, and nothing is cached.
			get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); }
		}

        #endregion

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Chosen only for Details crawls on pages that RagoartsHelper accepts as lot pages.
            return crawlParam.Type == CrawlType.Details
                && RagoartsHelper.IsRagoartsLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Ragoarts Single Lot Crawling Tool"; }
        }
    }
}
