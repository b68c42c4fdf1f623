/*
 * Parses a single lot detail page into lot details. It fetches the page and reads the lot number
 * from the "Lot" paragraph; when the lot came from an event page, it stops if the two numbers
 * differ. Next it reads the image URL, then the estimate and sold price from the children of the
 * product-estimate block. The description paragraph is split on line breaks, and its lines fill
 * the artist, title, medium, measure, headed sections and a signed or dated year in order.
 * CreatedHelper is used as a fallback for the year.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using HtmlAgilityPack;

using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Dreweatts
{
	public class DreweattsLot : ParserBase, ILotDetails
	{
		/// <summary>
		/// Set by the event constructor; it switches the lot number from assigned to checked.
		/// </summary>
		private bool initialized_by_event = false;

		public DreweattsLot() { }
		internal DreweattsLot(Uri url, string lot_num, string realized, string currency)
		{
			initialized_by_event = true;

			this.URL = url;

			this.LotNum = lot_num;

			this.Realized = realized;
			this.Currency = currency;
		}

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			this.URL = crawlParam.Url;

			string html = Extentions.GetHttpResponse(Extentions.CreateRequest(this.URL)).Response;
			var doc = new HtmlDocument();
			doc.LoadHtml(html);

			// get lot number by the page
			string page_lot_num = Regex.Match(doc.DocumentNode.SelectSingleNode("//p[contains(@class,'category') and contains(text(),'Lot ')]").InnerText,
				@"Lot\s+(?<lot_n>.+$)"
			).Groups["lot_n"].Value;

			if (initialized_by_event)
			{
				// A mismatch stops the parse before any other field is read.
				if (this.LotNum != page_lot_num)
				{
					this.SetStatus(new ParseExeption(ExeptionLevel.Error, "LotNum found in Event page is not the same as one found in the Lot's page."));
					return;
				}
			}
			else
				this.LotNum = page_lot_num;

			var image_el = doc.DocumentNode.SelectSingleNode("//img[contains(@id,'zoom_lot')]");
			Uri image_url = new Uri(image_el.Attributes["src"].Value);
			this.Image = image_url.ToString();

			#region LotDetails
			Match price_match;
			var price_el = doc.DocumentNode.SelectSingleNode("//div[@class='product-estimate']");
			if (price_el == null)
				throw new Exception("didn't find price_el.");

			HtmlNodeCollection childs = price_el.ChildNodes;
			// Text nodes carry the estimate and strong elements carry the sold price. A child that
			// does not match either pattern is passed over by the continue statements.
			foreach (HtmlNode elem in childs)
			{
				string txt = Extentions.HtmlDecode(elem.InnerText).Trim();

				switch (elem.Name)
				{
					case "#text":
						// For example, "Estimate $300 - $500" gives Currency "$" and Estimate
						// "300-500". Figures with commas do not match, because the pattern allows
						// only digits.
						price_match = Regex.Match(txt, @"Estimate\s+(?<cur>[^\d]+)(?<from_price>\d+)\s+-\s+(?<cur2>[^\d]+)(?<to_price>\d+)$");
						if (!price_match.Success)
							continue;

						this.Currency = price_match.Groups["cur"].Value;
						this.Estimate = price_match.Groups["from_price"].Value + "-" + price_match.Groups["to_price"].Value;
						break;
					case "strong":
						// For example, "Sold Price $1200" sets Realized to "1200", and this
						// currency overwrites the one from the estimate.
						price_match = Regex.Match(txt, @"Sold Price\s+(?<cur>[^\d]+)(?<price>\d+)$");
						if (!price_match.Success)
							continue;

						this.Currency = price_match.Groups["cur"].Value;
						this.Realized = price_match.Groups["price"].Value;
						break;
				}
			}

			var desc_el = doc.DocumentNode
				.SelectSingleNode("//div[@class='inner']/following-sibling::p[1]/p[1] | //div[@class='inner']/following-sibling::p[boolean(not(./node()[1][name()='br']))] | //div[@class='product-estimate']/following-sibling::p[1]/p[1] | //div[@class='product-estimate']/following-sibling::p[boolean(not(./node()[1][name()='br']))]");

			// Splits on "<br>" only outside brackets, then turns each piece into trimmed plain
			// text.
			string[] desc_elems = SplitterHelper.split_not_inside_brackets(this, Extentions.HtmlDecode(desc_el.InnerHtml), new string[] { "<br>" }, null)
				.Select(s => s.HtmlToText().Trim())
				.ToArray();

			for(int i=0; i<desc_elems.Length; ++i)
			{
				string elem = desc_elems[i];

				if (elem.Trim() == "")
					continue;

				// Lines are assigned in order: the first non-empty line becomes the artist, the
				// second the title, and later lines the medium or measure once the helpers accept
				// them.
				if (this.Artist == null)
					this.Artist = new Artists(elem);
				else if (this.Name == null)
					this.Name = elem;
				else if (this.Medium == null && MediumHelper.is_medium_line(elem))
					this.Medium = elem;
				else if (this.Measure == null && MediumHelper.is_measure_line(elem))
					this.Measure = elem;
				else if (elem.EndsWith(":") && i < desc_elems.Length - 1) // segway, with lines after it
				{
					// The header text picks the field to fill. The following lines are collected
					// until the last line or a line ending in ':', and each line is appended on a
					// new line.
					string title = elem.TrimEnd(':');
					do
					{
						i++;
						elem = desc_elems[i];
						// A continue statement in a do-while jumps to the condition, so an empty
						// line is skipped without checking the next line for a header.
						if (elem == "")
							continue;
						switch (title)
						{
							case "Provenance":
								this.Provenance = this.Provenance + (this.Provenance == null ? "" : "\n") + elem;
								break;
							case "Exhibited":
								this.ExhibitionHistory = this.ExhibitionHistory + (this.ExhibitionHistory == null ? "" : "\n") + elem;
								break;
							default:
								this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Header found not handled: " + title));
								break;
						}

						if (i == desc_elems.Length - 1) // last item
							break;

						string next_elem = desc_elems[i + 1];
						if (next_elem.EndsWith(":")) // segway
							break;
					} while (i < desc_elems.Length - 1); // an empty last line ends the section too
				}
				else if ((price_match = Regex.Match(elem, @"(\b(signed|dated|printed)\b)+[\s\S]+?((?<py2>\d{2})|['\./])(?<y2>\d{2})", RegexOptions.IgnoreCase)).Success)
				{

					this.Signed = true;

					string created_y_2 = price_match.Groups["y2"].Value;
					string created_py_2 = price_match.Groups["py2"].Value;

					if (created_py_2 == "")
					{
						// try guess
						if (this.Artist != null && (price_match = Regex.Match(this.Artist.FullSourceName, @"\b(?<py2>[12]\d)\d{2}\b")).Success)
							created_py_2 = price_match.Groups["py2"].Value;
						else
						{
							created_py_2 = "19";
							this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not determine Artist birth date. Created might be wrongly extracted."));
						}
					}
					this.Created = created_py_2 + created_y_2;
				}
			}

			if (this.Created == null)
			{
				// Used only when no signed or dated line produced a year; it searches the whole
				// description text.
				string maybe_created = CreatedHelper.get_Created_form_Description_string(desc_el.InnerText, this);
				if (!string.IsNullOrEmpty(maybe_created))
					this.Created = maybe_created;
			}

			this.SetStatus(ParseStatus.Success);
			#endregion
		}

		internal DreweattsLot(System.Uri url)
		{
			this.URL = url;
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
		public System.IO.Stream ImageStream { get; private set; }
		public string Created { get; private set; }
		public string Edition { get { return ""; } }
		public string Medium { get; private set; }
		public string Condition { get { return null; } }
		public string ExhibitionHistory { get; private set; }
		public bool? Signed { get; private set; }
		/// <summary>
		/// Recomputed from Measure on every access.
		/// </summary>
		public Dimensions Dimension { get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, this.Measure); } }

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return (crawlParam.Type == CrawlType.Details) && DreweattsHelper.IsDreweattsLotPage(crawlParam);
		}

		public override string ToolName
		{
			get { return "Dreweatts Single Lot Crawling Tool"; }
		}
    }
}
