/*
 * Parses one Doyle lot page into lot details. The page is fetched, and its lot-details paragraph
 * is split at <br> tags into text lines that are read in a fixed order: lot number, then artist
 * (with any nationality or date lines that follow), then title. After those, each line is tried as
 * created date, medium, measure or section header. Estimate, realized price, edition and extra
 * titled sections are then read from other parts of the page. When the lot came from an event
 * listing, the event's lot number and realized price are compared with the page, and a mismatch is
 * only reported as a warning.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Drawing;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Doyle
{
	public class DoyleLot : ParserBase, ILotDetails, ILot
	{
		/// <summary>
		/// Values taken from the event listing, kept only to compare with what the page shows.
		/// </summary>
		public string event_LotNum;
		public string event_Realized;
		public string event_Estimate;
		public string event_Currency;
		public bool event_is_below_price_limit = false;

		public bool initialized_by_event = false;

		public DoyleLot() {}
		internal DoyleLot(Uri url) { this.URL = url; }

		internal DoyleLot(Uri lot_url, string lot_num, string realized, string estimate, string currency)
		{
			initialized_by_event = true;
			this.URL = lot_url;
			event_LotNum = lot_num;
			event_Realized = realized;
			event_Estimate = estimate;
			event_Currency = currency;
		}
		
		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			URL = crawlParam.Url;
			string htmlstr = HTTPHelper.get_page_html(URL, Encoding.UTF8);

			HtmlDocument doc = new HtmlDocument();
			doc.LoadHtml(htmlstr);

			HtmlNode node_img = doc.DocumentNode.SelectSingleNode("//div[@class='lot-single-image' or @class='item active']/a/img");
			if (null == node_img)
			{
				SetStatus(new ParseExeption(ExeptionLevel.Warning, "Couldn't get Lot Image element. Ignoring."));
			}
			else
			{
				HtmlAttribute src = node_img.Attributes["src"];
				if (src == null)
				{
					SetStatus(new ParseExeption(ExeptionLevel.Warning, "Couldn't get Lot Image src. Ignoring."));
				}
				else
				{
					Image = URL.Scheme + "://" + URL.Host + src.Value;
				}
			}

			HtmlNode node_lot_details = doc.DocumentNode.SelectSingleNode("//p[@class='lot-details-p']");
			if (node_lot_details == null)
			{
				SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't get Lot Details element. Aborting."));
				return;
			}

			// Each <br>-separated chunk is turned into text, decoded and trimmed, and empty chunks
			// are dropped, so indexes refer only to non-empty lines.
			string[] lines_html_ar = Regex.Split(node_lot_details.InnerHtml, "<br>")
				.Select(s => s.HtmlToText().HtmlDecode().Trim())
				.Where(s => s != "")
				.ToArray();
			
			// need this because some lines are conbined with ", " as separator
			// e.g. Arshile Gorky, 1905 - 1948, Virginia
			lines_html_ar = lines_html_ar._resplit_desc_lines(", ");

			// separators_array is read in step with lines_html_ar: entry i is used as the
			// separator text that comes before line i.
			string[] separators_array = SplitterHelper.get_separators_array(node_lot_details.InnerHtml.HtmlToText(), lines_html_ar);

			string tag;
			// Fields fill in order: the first line must hold the lot number, the next becomes the
			// artist, the next the title, and every later line falls to the final branch.
			for (int i = 0; i < lines_html_ar.Count(); i++)
			{
				string line_html = lines_html_ar[i];
				if (line_html == "") continue;
				string line = get_line(line_html, out tag);

				if (LotNum == null)
				{
					// Takes the first non-space run after "Lot", so "Lot 45A" gives "45A"; if this
					// fails, the parse ends as an Error.
					Match mat = Regex.Match(line, @"Lot\s+(?<lot_n>[^\s]+)");
					if (!mat.Success)
					{
						SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't parse LotNum. Aborting"));
						return;
					}

					LotNum = mat.Groups["lot_n"].Value;
					// A lot number that differs from the event listing is only a warning, and the
					// page's value is kept.
					if(initialized_by_event && event_LotNum != LotNum)
					{
						SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("event_LotNum != LotNum", event_LotNum, LotNum)));
					}
				}
				else if (Artist == null)
				{
					string lot_ext = null;
					string next_line = null;

					// Swallows each following plain-text line that looks like nationality or date
					// information, advancing i. For example, an artist line followed by "1905 -
					// 1948" gives "<artist> (1905 - 1948)".
					while(true)
					{
						//ignoring lines without atrist name. e.g. " (American, 1924 - 1998)"
						if (lines_html_ar.Length > i+1)
						{
							next_line = get_line(lines_html_ar[i+1], out tag);
							if(Regex.Match(next_line, Consts.nationality_re, RegexOptions.IgnoreCase).Success || Regex.IsMatch(next_line, @"(\b\d{4}|Century\b)", RegexOptions.IgnoreCase))
							{
								if(tag == "#text")
								{
									++i;
									if (lot_ext == null)
									{
										lot_ext = next_line;
									}
									else
									{
										lot_ext += separators_array[3] + next_line;
									}
									continue;
								}
							}
						}

						break;
					}

					Artist = new Artists(line + (lot_ext == null ? null : " (" + lot_ext + ")"));

				}
				else if (Name == null)
				{
					Name = line;
					
					// While the separator before the next line is a comma, that line is taken in
					// one of two ways. If it holds "circa" or a four- or five-digit number, it
					// becomes Created and ends the title; otherwise it is appended to the title
					// along with its separator.
					while(true)
					{
						string sep = separators_array[i+1];
						if(sep.Trim() == ",")
						{
							++i;
							string _line = lines_html_ar[i];
							if(Regex.IsMatch(_line, @"\b(circa|([12]?\d{4}))\b"))
							{
								if(Created != null)
								{
									SetStatus(new ParseExeption(ExeptionLevel.Warning, "Created already set. Overriding."));
								}

								Created = _line;
								break;
							}
							else
							{
								Name += sep + _line;
							}
						}
						else
						{
							break;
						}
					}
				}
				else if (Regex.IsMatch(line, @"\b(signed|dated)\b", RegexOptions.IgnoreCase))
				{
					Signed = true;
				}
				else
				{
					// Created, then Medium, then Measure are tried, each only while still unset,
					// so the first matching line wins for each field.
					string created_line = line;
					if(Created == null && CreatedHelper.extract_Created_from_Field(ref created_line, out string created, null))
					{
						Created = created;
						continue;
					}
					else if(Medium == null && MediumHelper.is_medium_line(line, true, true, true))
					{
						Medium = line;
						// Later lines join the medium, with ", " between them, while they are
						// comma-separated from it and pass the medium test.
						while(separators_array.Length > i+1 && separators_array[i+1].StartsWith(",") && MediumHelper.is_medium_line(lines_html_ar[i+1], true, false, true))
						{
							i++;
							Medium += ", " + lines_html_ar[i].Trim();
						}
						continue;
					}
					else if(Measure == null && MediumHelper.is_measure_line(line, true))
					{
						Measure = line;
						continue;
					}

					switch (line)
					{
						case "Provenance:":
						case "Provenance of both:":
						case "Provenence:":
							// Trailing standalone single letters and whitespace are cut off, so
							// content ending in "New York a" ends in "New York".
							Provenance = Regex.Replace(get_content(lines_html_ar, separators_array, ref i), @"((\b[a-z]\b)|\s)*$", "", RegexOptions.IgnoreCase);
							continue;
						case "Exhibited:":
						case "Selected Exhibition History:":
							ExhibitionHistory = get_content(lines_html_ar, separators_array, ref i);
							continue;
						case "Literature:":
						case "Selected Literature:":
						case "Sources:":
						// These sections are read past with get_content, so their lines are not
						// taken as other fields.
						case "Ex-collection:":
						case "Ex. collection:":
							string ex_col = get_content(lines_html_ar, separators_array, ref i);
							continue;
						default:
							if (is_maybe_header(line))
							{
								SetStatus(new ParseExeption(ExeptionLevel.Warning, "Maybe unhandled header: " + line));
							}
							continue;
					}
				}
			}

			HtmlNode node_estimate = doc.DocumentNode.SelectSingleNode("//div[@class='lot-estimate']");
			if (null != node_estimate)
			{
				// For "Estimate: $1,000-2,000", cur is "$" and price keeps the currency:
				// "$1,000-2,000".
				Match match = Regex.Match(node_estimate.InnerText, @"Estimate:\s*(?<price>(?<cur>[^\d]+).+)");
				if (!match.Success)
				{
					SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to parse Estimate. Ignoring."));
				}
				else
				{
					Currency = match.Groups["cur"].Value;
					Estimate = match.Groups["price"].Value;
				}
			}

			HtmlNode node_realized = doc.DocumentNode.SelectSingleNode("//span/strong[contains(text(), 'Sold for')]");
			if (null != node_realized)
			{
				// For "Sold for $5,000", cur is "$" and price is "5,000"; a match here replaces
				// the currency taken from the estimate.
				Match match = Regex.Match(node_realized.InnerText, @"Sold for\s+(?<cur>[^\d]+)\s*(?<price>.+?)(\s|$)");
				if (!match.Success)
				{
					SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to parse Realized. Ignoring."));
				}
				else
				{
					Currency = match.Groups["cur"].Value;
					Realized = match.Groups["price"].Value;

					// A currency or amount that differs from the event listing is a warning, and
					// the page's values are kept.
					if(initialized_by_event && (event_Currency != Currency || event_Realized != Realized))
					{
						SetStatus(new ParseExeption(ExeptionLevel.Warning, "Event Realized != Lot Realized. Ignoring."));
					}
				}
			}
			
			Edition = EditionHelper.get_Edition(this, lines_html_ar);

			//parse extra paragraphs
			HtmlNodeCollection extra_paragraphs = doc.DocumentNode.SelectNodes("//h4[@class='section-heading' and text()!='Lot Details']");
			if (null != extra_paragraphs)
			{
				for (int i = 0; i < extra_paragraphs.Count; i++)
				{
					HtmlNode h4 = extra_paragraphs[i];
					string title = h4.InnerText.HtmlDecode();
					HtmlNode dd = h4.SelectSingleNode("./following-sibling::div");
					if (null != dd)
					{
						string text = dd.InnerText.HtmlDecode().Trim();
						switch (title)
						{
							case "Additional Notes & Condition Report":
								Condition = text;
								break;
							default:
								SetStatus(new ParseExeption(ExeptionLevel.Warning, "Header: " + title + " - not handled. Ignoring."));
								break;
						}
					}
				}
			}

			SetStatus(ParseStatus.Success);
		}

		/// <summary>
		/// Returns the decoded plain text of a line and, through line_tag, the name of its first
		/// parsed node ("#text" for plain text), or null if that name cannot be read.
		/// </summary>
		private static string get_line(string line_html, out string line_tag)
		{
			HtmlDocument linehtmldoc = new HtmlDocument();
			linehtmldoc.LoadHtml(line_html);

			line_tag = null;
			try
			{
				line_tag = linehtmldoc.DocumentNode.FirstChild.Name;
			}
			catch (Exception) { }

			string line = line_html.HtmlDecode().HtmlToText().Trim();
			return line;
		}

		/// <summary>
		/// Collects the lines after index i up to the next header-like line and joins them with
		/// their own separators. On a header, i is stepped back one so the caller's loop increment
		/// lands on that header; otherwise i ends at the line count. Returns null if no lines
		/// follow.
		/// </summary>
		private string get_content(string[] lines_html, string[] separators_array, ref int i)
		{
			string content = null;
			for (i = i + 1; i < lines_html.Count(); i++)
			{
				string line_html = lines_html[i];
				string line = line_html.HtmlDecode().HtmlToText().Trim();
				if (is_maybe_header(line))
				{
					i = i - 1;
					break;
				}
				else
				{
					if (content != null) content += separators_array[i];
					content += line;
				}
			}

			return content;
		}

		/// <summary>
		/// True for a line made only of word characters and spaces that ends in a colon, such as
		/// "Provenance:", but not "Notes, see:".
		/// </summary>
		private static bool is_maybe_header(string line)
		{
			return Regex.IsMatch(line, @"^[\w\s]+:$");
		}

		/// <summary>
		/// Returns the decoded, trimmed inner HTML of each child node of the element, skipping
		/// &lt;br&gt; nodes.
		/// </summary>
		private static string[] get_lines_html_ar(HtmlNode details_el)
		{
			var lines = new List<string>();
			HtmlNodeCollection nodes = details_el.ChildNodes;
			for (int i = 0; i < nodes.Count; i++)
			{
				HtmlNode el = nodes[i];

				if (el.Name.ToLower() == "br")
				{
				}
				else
					lines.Add(el.InnerHtml.HtmlDecode().Trim());
			}

			return lines.ToArray();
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
		public string Condition { get; private set; }
		public string ExhibitionHistory { get; private set; }
		public bool? Signed { get; private set; }

		/// <summary>
		/// Computed again from Measure on every read.
		/// </summary>
		public Dimensions Dimension {
			get
			{ 
				return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure);
			}
		}

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Details && IsDoyleLotUrl(crawlParam);
		}

		public static bool IsDoyleLotUrl(SiteCrawlParams crawlParam)
		{
			// Accepts a Doyle host with a path of the form /auctions/{sale}/catalog/{lot} or
			// /auctions/{sale}/catalogue/{lot}, in any case.
			return DoyleEvent.IsDoyleHost(crawlParam) && Regex.IsMatch(crawlParam.Url.AbsolutePath, "^/auctions/[^/]+/catalog(ue)?/[^/]+$", RegexOptions.IgnoreCase);
		}

		public override string ToolName
		{
			get { return "Doyle Single Lot Crawling Tool"; }
		}
	}
}
