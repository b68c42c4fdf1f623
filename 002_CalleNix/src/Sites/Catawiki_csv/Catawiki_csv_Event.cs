/*
 * Downloads a semicolon-separated export as UTF-8 and turns each data row into a Catawiki_csv_Lot.
 * The header row decides which lot field each column fills. Rows are first rebuilt across line
 * breaks and semicolons that sit inside quotes. Medium, measure and signature are also guessed
 * from the description when their own columns give none. A column-split failure or a column-count
 * mismatch stops the whole parse with an Error before lots is assigned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using CalleNix.Interfaces;
using CalleNix.Helpers;
using System.Linq;
using Newtonsoft.Json;

namespace CalleNix.Sites.Catawiki_csv
{
	public class Catawiki_csv_Event : ParserBase, IEvent
	{
		internal Catawiki_csv_Event() {}

		#region IEvent implementation

		public Uri Url { get; set; }

		IEnumerable<Catawiki_csv_Lot> lots;
		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			Url = crawlParam.Url;

			string content = HTTPHelper.get_page_html(Url, System.Text.Encoding.UTF8);

			// Lines end in LF or CRLF. Empty lines are removed, so they do not shift the row
			// numbers used as lot numbers.
			string[] lines = content.Split(new string[]{ "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

			// The header is split on every semicolon with no quote handling, and its cell count is
			// the count each merged row must match.
			var first_line = lines[0].Split(new char[]{ ';' });

			var lots_list = new List<Catawiki_csv_Lot>();

			for (int li = 1; li < lines.Length; li++) {

				// A quoted field may hold line breaks: while the quotes are unbalanced, the next
				// line belongs to the same row.
				var row = lines[li];
				// A row with an odd number of quotes takes in the next line: '1;"a' plus 'b";x'
				// gives '1;"a' then a newline, then 'b";x'. The bound on li stops the joining at
				// the last line.
				while (row.Count(c => c == '"') % 2 == 1 && li < lines.Length - 1)
					row += "\n" + lines[++li];

				var parts = row.Split(new char[]{ ';' });

				var parts_merged = new List<string>();
				// Re-joins pieces that a quoted semicolon split apart: '"x;y"' splits into '"x'
				// and 'y"', and this loop rebuilds '"x;y"' with its quotes kept. A quoted piece
				// that reaches the end of the row unclosed aborts the parse.
				for (int i = 0; i < parts.Length; i++) {
					var part = parts[i];

					if (part.StartsWith("\"")){
						while (!part.EndsWith("\"")) {
							if (i == parts.Length - 1) {
								SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to extract columns. Aborting."));
								return;
							}
							part += ";" + parts[++i];
						}
					}

					parts_merged.Add(part);
				}
				parts = parts_merged.ToArray();

				var lot = new Catawiki_csv_Lot();
				// Lot numbers are 1-based positions among the lots built, not values read from the
				// file.
				lot.LotNum = (lots_list.Count + 1).ToString();

				if (parts.Length != first_line.Length) {
					SetStatus(new ParseExeption(ExeptionLevel.Error, "Unexpected number of columns. Aborting."));
					return;
				}

				string artist = null, title = null, width = null, height = null, estimate_low = null, estimate_high = null, estimate = null, desc = null;
				for (int i = 0; i < first_line.Length; ++i) {

					var part = parts[i];

					var key = first_line[i];
					// Both "Medium" and "Technique" fill Medium, so the later column wins. Headers
					// listed with a bare break are known and dropped. Any other header adds a
					// Warning for every row.
					switch (key) {
						case "Link":
							lot.URL = new Uri(part);
							break;
						case "Title":
							title = part;
							break;
						case "Artist":
							artist = part;
							break;
						case "PIC URL":
							lot.Image = part;
							break;
						case "Medium":
						case "Technique":
							lot.Medium = part;
							break;
						case "Height":
							height = part;
							break;
						case "Width":
							width = part;
							break;
						case "Est":
							estimate = part;
							break;
						case "Est Low":
							estimate_low = part;
							break;
						case "Est High":
							estimate_high = part;
							break;
						case "Sale price":
							lot.Realized = part;
							break;
						case "Currency":
							lot.Currency = part;
							break;
						case "Condition":
							lot.Condition = part;
							break;
						case "Provenance":
							lot.Provenance = part;
							break;
						case "Exhibitions":
							lot.ExhibitionHistory = part;
							break;
						case "Edition":
							lot.Edition = part;
							break;
						case "Description":
							desc = part;
							break;
						case "Signed":
							// Only the exact text "Signed" gives true and an empty cell gives
							// false. Any other text leaves Signed null, so the description check
							// below may decide it.
							if (part == "Signed")
								lot.Signed = true;
							else if (part == "")
								lot.Signed = false;
							break;
						case "Plate Signed":
						case "Inscribed":
						case "Stamped":
							break;
						case "Period":
							lot.Created = part;
							break;
						case "id":
						case "Current Price":
						case "Raw Artist":
						case "Artist Modifier":
						case "Cast Work Date Indicator":
						case "Cast Date From":
						case "Cast Date To":
						case "Category Indicator":
						case "Category":
						case "PIC URL2":
						case "end_of_auction_cet":
						case "executed work date indicator":
						case "Dept":
						case "Publisher/Foundry":
						case "Cat. Rais Author":
						case "Cat. Rais #":
						case "Literature":
							break;
						default:
							SetStatus(new ParseExeption(ExeptionLevel.Warning, "unrecognized column name. Ignoring."));
							break;
					}
				}

				if (desc != null) {
					// Cutting at commas, periods and hyphens lets a piece such as "oil on canvas"
					// be tested alone. Medium takes the first matching piece only if its column
					// left it empty, and Measure takes the first measure piece.
					var desc_parts = desc.Trim(new char[]{ '"' }).Split(new char[]{ ',', '.', '-' });
					if (lot.Signed == null && MediumHelper.is_signed_from_description(desc_parts))
						lot.Signed = true;

					for (int i = 0; i < desc_parts.Length; ++i) {
						var desc_part = desc_parts[i].Trim();

						if (string.IsNullOrEmpty(lot.Medium) && MediumHelper.is_medium_line(desc_part, true/*is_possibly_uk_uses_period_for_comma_numbers*/, false/*is_possibly_single_word*/, true/*is_possibly_only_f*/))
							lot.Medium = desc_part;
						else if (string.IsNullOrEmpty(lot.Measure) && MediumHelper.is_measure_line(desc_part, true))
							lot.Measure = desc_part;
					}

				}
				lot.Description = desc;

				lot.Artist = new Artists(artist);

				if (artist != null) {
					// A leading artist prefix and the hyphens and spaces after it are stripped:
					// artist "Doe" with title "Doe - Sunset" gives Name "Sunset".
					if (title.IndexOf(artist) == 0) {
						lot.Name = title.Substring(artist.Length).TrimStart(new char[]{'-', ' '});
					} else
						lot.Name = title;
				} else
					lot.Name = title;

				// Set only when both range columns are non-empty, e.g. 100 and 200 give "100 -
				// 200".
				if (!string.IsNullOrEmpty(estimate_low) && !string.IsNullOrEmpty(estimate_high)) {
					lot.Estimate = estimate_low + " - " + estimate_high;
				}


				lots_list.Add(lot);
			}

			lots = lots_list;

			SetStatus(ParseStatus.Success);
		}

		public IEnumerable<ILot> Lots
		{
			get
			{
				return from item in lots
					   select item as ILot;
			}
		}

		public bool HasLots
		{
			get
			{
				return Lots.Count() > 0;
			}
		}

		public int MaxLotsCount { get; set; }

		#endregion
		#region IParser implementation

		public override bool CanParseThisURL (SiteCrawlParams crawlParam)
		{
			// Accepts details crawls on the export host whose path is one lowercase slug segment
			// followed by /api/productdataexport.
			return crawlParam.Type == CrawlType.Details && crawlParam.Url.Host == "export.net.catawiki.com" && Regex.IsMatch(crawlParam.Url.AbsolutePath, @"^/[0-9a-z\-]+/api/productdataexport");
		}
		#endregion

		#region IKLIParser
		public override string ToolName
		{
			get
			{
				return "Catawiki cvs Event Crawling New Tool";
			}
		}
		#endregion

		public event Events.ErrorEventHandler OnCrawlError;
	}
}
