/*
 * Parses one Ketterer Kunst lot page into the ILotDetails fields. It fetches the page and requires
 * the main div, then makes the image src absolute. It walks the numbered child divs of the details
 * block in order, filling the lot number, artist and name from the first three non-empty lines.
 * Later lines are read as medium, estimate or realized. The description block is split into lines
 * that yield exhibition, provenance, measure and signed. Values passed in by a results event are
 * compared with the page, and the page wins. The event's realized text is used only when the page
 * has none.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace CalleNix.Sites.KettererKunst
{
	// https://www.kettererkunst.de/auktionen/zeitgenoessische-kunst/28._september_2016/005343/
	// https://www.kettererkunst.de/index.php?POST=1&lang=de&ddprodshow=&lizenz=1&lim=ok&x=21&K=Erwin+Wurm&s=87&frm=9457&ddrows=2&c=12&katurl=&visoffset=&it=148072&kata=27&vis_ansicht=&od=2&sd=&insel1_p=&ka=&suche_maske=&fpbapply=&visonly=&pag=inc%2Fsuche2.php&js_src=&js_src_charset=&back=Liste%7C186338%7C99
	// https://www.kettererkunst.de/index.php?POST=1&lang=de&ddprodshow=&lizenz=1&lim=ok&x=21&K=5&s=33&frm=9457&ddrows=2&c=12&katurl=&visoffset=&it=148073&kata=27&vis_ansicht=&od=2&sd=&insel1_p=&ka=&suche_maske=&fpbapply=&visonly=&pag=inc%2Fsuche2.php&js_src=&js_src_charset=&back=Liste%7C135839%7C30
	public class KettererKunstLot : ParserBase, ILotDetails
	{
		// indication we where initialized by results event
		public bool initialized_by_event = false;
		/// <summary>
		/// Both event values are compared with the page. The realized text also serves as a
		/// fallback when the page shows no sale.
		/// </summary>
		public string lot_num_by_event = null; // shoudl be same as in the lot page
		public string realized_txt_by_event = null; // shoudl be same as in the lot page

		// For the results crawl we create this type for sure (we pass lot_num_by + num realized to it).
		public KettererKunstLot() { }
		// just an url, but presumably from results?
		internal KettererKunstLot(Uri url)
		{
			URL = url;
		}
		internal KettererKunstLot(Uri url, string lot_num, string realized_txt)
		{
			initialized_by_event = true;
			URL = url;
			lot_num_by_event = lot_num;
			realized_txt_by_event = realized_txt;
		}

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			URL = crawlParam.Url;
			var html_res = HTTPHelper.get_html_Get_or_Post_Request(URL);
			var doc = new HtmlDocument();
			doc.LoadHtml(html_res);

			var main_div = doc.DocumentNode.SelectSingleNode("//div[@id='einzigespalte']/div");
			if (main_div == null)
			{
				SetStatus(new ParseExeption(ExeptionLevel.Error, "main_div Element was not found. Aborting."));
				return;
			}

			#region Image

			var img = main_div.SelectSingleNode(".//img[@class='bild']");
			// A missing image ends the parse here, at Warning level, so nothing after it is read.
			if (img == null)
			{
				SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot Image Element was not found. Aborting."));
				return;
			}
			var src = img.Attributes["src"].Value;
			// Scheme and host are prepended with no slash, so a relative src such as "/img/x.jpg"
			// must already start with "/".
			if (!src.Contains("://"))
			{
				src = URL.Scheme + "://" + URL.Host + src;
			}

			Image = src;

			#endregion

			// The second child div of the main div holds the detail lines.
			var lot_details_div = main_div.SelectSingleNode("./div[2]");
			if (lot_details_div == null)
			{
				SetStatus(new ParseExeption(ExeptionLevel.Error, "lot Details Element was not found. Aborting."));
				return;
			}

			// Becomes true after an Estimate or sale line is parsed, so that later lines are no
			// longer tried as the medium.
			bool state_line = false;
			// XPath positions start at 1, and the loop ends at the first missing div.
			for(int i=1; ;++i)
			{
				var e = lot_details_div.SelectSingleNode(String.Format("./div[{0}]", i));
				if (e == null)
					break;
				var line = e.InnerHtml.ClearHTML(true, false);
				// Skipped empty lines do not take up one of the fixed slots below.
				if (line == "") continue; // we don't care about empty lines.

				Match m;

				// Slots fill in order: lot number, then artist, then name, then everything else.
				if (LotNum == null)
				{
					// The page value is kept, and a mismatch only warns.
					if(initialized_by_event && lot_num_by_event != line) {
						SetStatus(new ParseExeption(ExeptionLevel.Warning, "LotNum found in the Event Page is different than in the Lot's page. Using the Lot page Value."));
					}

					LotNum = line;
				}
				else if (Artist == null)
				{
					Artist = new Artists(line);
				}
				else if (Name == null)
				{
					Created = CreatedHelper.get_Created_from_Exhibit_Name(this, ref line, Artist); // It might same some Data from the Start of Line (And Return a Clean Line). so passing by ref
					Name = line;
				}
				else
				{
					// The medium is expected right after the name. A non-medium line warns and is
					// then still tried as an estimate or sale line.
					if(Medium == null && !state_line)
					{
						if (!MediumHelper.is_medium_line(line, true, false, true))
						{
							SetStatus(new ParseExeption(ExeptionLevel.Warning, "Medium line is expected."));
						}
						else
						{
							Medium = line;
							continue;
						}
					}
					// "Estimate: EUR 12,000 / ..." gives currency "EUR" and estimate "12,000";
					// only the first estimate line counts.
					m = Regex.Match(line, @"Estimate:\s+(?<cur>[^\s]+) (?<price>[\d,]+) /");
					if(m.Success)
					{
						if(Estimate == null) {
							Currency = m.Groups["cur"].Value;
							Estimate = m.Groups["price"].Value;
							state_line = true;
						} else
						{
							SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estimate already found. Ignoring"));
						}
					}
					else
					{
						// "Sold: EUR 15,000" gives realized_txt "EUR 15,000", cur "EUR" and price
						// "15,000"; "Post auction sale:" is accepted the same way.
						m = match_realized(line, @"(Sold|Post auction sale):\s+");
						if(m.Success)
						{
							if(Realized == null)
							{
								// The comparison is exact, on currency and amount together,
								// against the text the event passed in.
								if(initialized_by_event && (m.Groups["realized_txt"].Value != realized_txt_by_event)) {
									SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized found in the Event Page is different than in the Lot's page. Using the Lot page Value."));
								}

								string cur, val;
								set_realized(m, out cur, out val);
								Currency = cur;
								Realized = val;
								state_line = true;
							}
							else
							{
								SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized already found. Ignoring"));
							}
						}
						else
						{
							// samples for unrecognized lines.
							//	+
							if (line == "+")
								continue;
							SetStatus(new ParseExeption(ExeptionLevel.Warning, "Undetected Description Line. Ignoring"));
						}
					}
				}
			}

			#region Description

			var desc = doc.DocumentNode.SelectSingleNode("//div[@id='beschreibung']/following-sibling::div");

			if (desc != null)
			{
				var desc_lines = SplitterHelper.split_not_inside_brackets_ToArray(this, desc.InnerHtml, new string[] { "<br>", @"(\r)?\n", @"\. " }, null);
				for (int j = 0; j < desc_lines.Length; ++j)
				{
					var line = desc_lines[j].HtmlToText().Trim();

					// Up to three words before a colon form the header; "Provenance: Private
					// collection" gives header "provenance" and desc "Private collection". Because
					// this test runs first, any line with such a colon is treated as a header.
					var m = Regex.Match(line, @"(?<header>([^:\s]+\s?){1,3}):(?<desc>.*)$");
					if (m.Success)
					{
						var desc_txt = m.Groups["desc"].Value.Trim();
						var header_txt = m.Groups["header"].Value.ToLower();
						switch (header_txt)
						{
							case "exhibition":
								ExhibitionHistory = desc_txt;
								break;
							case "provenance":
								Provenance = desc_txt;
								break;
							default:
								SetStatus(new ParseExeption(ExeptionLevel.Warning, "Description header not recognized. Ignoring."));
								break;
						}
					}
					else if (MediumHelper.is_measure_line(line, true))
					{
						Measure = line;
					}
					else if (Regex.IsMatch(line, @"\bSigned\b", RegexOptions.IgnoreCase))
					{
						Signed = true;
					}
					else if (Regex.IsMatch(line, @"note|cond", RegexOptions.IgnoreCase))
					{
						// notes and condition lines are ignored.
					}
					else if (Medium == null || !line.Contains(Medium))
					{
						SetStatus(new ParseExeption(ExeptionLevel.Warning, "Description Line not recognized. Ignoring."));
					}
				}
			}

			#endregion

			#region Realized 

			// Used only when the event gave realized text and no sale line was found on the page;
			// with no prefix, "EUR 15,000" gives "EUR" and "15,000".
			if(realized_txt_by_event != null && Realized == null)
			{
				SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized found only in the Event's page."));
				var m = match_realized(realized_txt_by_event);
				if (!m.Success)
				{
					SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized found in the Event's page was not matched."));
				}
				else
				{
					string cur, val;
					set_realized(m, out cur, out val);
					Currency = cur;
					Realized = val;
				}
			}

			#endregion

			SetStatus(ParseStatus.Success);
		}

		public virtual string LotNum { get; set; }

		public virtual Uri URL { get; set; }

		/// <summary>
		/// Returns the crawl's own post data if it has any; otherwise it returns the URL query
		/// without its "?", so "?POST=1&amp;lang=de" gives the bytes of "POST=1&amp;lang=de".
		/// </summary>
		public byte[] get_post_data(SiteCrawlParams crawlParam)
        {
			// we populate the PostData for completeness, since we don't have to read it anyway the Query is enough.
            if (crawlParam.PostData != null && crawlParam.PostData.Length > 0)
                return crawlParam.PostData;
			
			var pstr = URL.Query.TrimStart('?');
			var postData = Encoding.ASCII.GetBytes(pstr);
			return postData;
		}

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

		public string Edition { get { return ""; } }

		public string Medium { get; private set; }

		public string Condition { get { return null; } }

		public string ExhibitionHistory { get; private set; }

		public bool? Signed { get; private set; }

		public Dimensions Dimension { get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); } }

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Details && KettererKunstHelper.IsKettererKunstLotPage(crawlParam);
		}

		#region helpers
		/// <summary>
		/// pre_str is inserted as regex text, which is why the caller can pass an alternation; the
		/// first match anywhere in the line is returned.
		/// </summary>
		public static Match match_realized(string line, string pre_str = "")
		{
			var m = Regex.Match(line, String.Format(@"{0}(?<realized_txt>(?<cur>[^\s]+) (?<price>[\d,]+))", pre_str));
			return m;
		}
		public static void set_realized(Match m, out string currency, out string realized )
		{
			currency = m.Groups["cur"].Value;
			realized = m.Groups["price"].Value;
		}
		#endregion

		public override string ToolName
		{
			get
			{
				return "KettererKunst Single Lot Crawling Tool";
			}
		}
	}
}
