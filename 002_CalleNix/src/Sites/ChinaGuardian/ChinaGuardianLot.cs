/*
 * Fetches one lot page and fills lot details from it. The image comes from the gallery img and the
 * name from the h1. Lot number, artist, size, estimate and realized price come from labelled
 * strong elements in the description block. Text after the labels is split on semicolons and
 * tested for a medium line. The data constructor lets the event listing pre-fill number, price and
 * currency.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using CalleNix.Sites.Poly;

namespace CalleNix.Sites.ChinaGuardian
{
	public class ChinaGuardianLot : ParserBase, ILotDetails
	{
		public ChinaGuardianLot() { }

		internal ChinaGuardianLot(Uri url, CrawlType Type) {
			URL = url;
		}

		bool initialized_by_event = false;

		internal ChinaGuardianLot(Uri url, CrawlType Type, string lot_num, string realized, string currency) {

			initialized_by_event = true;

			URL = url;
			LotNum = lot_num;
			Realized = realized;
			Currency = currency;
		}

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			URL = crawlParam.Url;

			var html_str = URL.CreateRequest().GetHttpResponse().Response;

			var htmlDoc = new HtmlAgilityPack.HtmlDocument();
			htmlDoc.LoadHtml(html_str);

			var img_el = htmlDoc.DocumentNode.SelectSingleNode("//img[@class='gallery']");
			if (img_el == null)
				SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get img_el."));
			else
			{
				var lot_img_src = img_el.Attributes["src"].Value;
				// The src is host-relative, so the crawl URL's scheme and host are put in front of
				// it.
				Image = crawlParam.Url.Scheme + "://" + crawlParam.Url.Host + lot_img_src;
			}

			var lot_description_div = htmlDoc.DocumentNode.SelectSingleNode("//div[@class='text01']");

			// Only a missing description block stops the parse with an Error; a missing image
			// gives just a Warning.
			if (lot_description_div == null)
			{
				SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get lot_description_div."));
				return;
			}

			var h1 = lot_description_div.SelectSingleNode("./h1");
			if (h1 != null)
				Name = h1.InnerText;

			var strongs = lot_description_div.SelectNodes(".//strong");
			HtmlNode last_strong_node = null;
			for (int i = 0; i < strongs.Count; ++i) {
				var s = strongs[i];
				last_strong_node = s;
				// The label runs from its first word character and stops at punctuation, so " Lot
				// No:" yields "Lot No" for the switch. The value is the trimmed text of the node
				// right after the strong.
				var title = RegexHelper.GetValue(@"(\s*)(?<title>\w[\w\s]*)", s.InnerText, "title");
				var content = s.NextSibling.InnerText.Trim();

				switch (title)
				{
					case "Lot No":
						// Leading asterisks are skipped: "*0123" gives "0123".
						LotNum = RegexHelper.GetValue(@"[\*]*(?<lot_num>\w+)", content, "lot_num");
						break;
					case "Artist":
						Artist = new Artists(content);
						break;
					case "Size":
						Measure = content;
						break;
					case "Estimate":
						{
							// Fields are set only when the helper returns exactly two entries.
							// Estimate and realized both write Currency, so the later label wins.
							var estimate = PolyLot.get_price_col(content);
							if (estimate.Count == 2) {
								Currency = estimate["currency"];
								Estimate = estimate["price"];
							}
						}
						break;
					case "Price Realized":
						{
							var realized = PolyLot.get_price_col(content);
							if (realized.Count == 2) {
								Currency = realized["currency"];
								Realized = realized["price"];
							}
						}
						break;
					case "Series":
					case "Session":
					case "Dynasty":
						break;
					default:
						SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format("unrecognized description title: {0}.", title)));
						break;
				}
			}

			// Takes the first text node that follows a p sibling of the last label.
			var following_text_node = last_strong_node.SelectSingleNode("./following-sibling::p/following-sibling::text()");
			if (following_text_node != null) {
				var possibly_description_lines = get_possibly_medium_lines_ar(following_text_node);

				foreach (var line in possibly_description_lines) {
					// Only the first line that passes the medium test is kept; every other line,
					// including later medium lines, adds a Warning.
					if (Medium == null && MediumHelper.is_medium_line(line, true, false, true))
						Medium = line;
					else
						SetStatus(new ParseExeption(ExeptionLevel.Warning, "line was not detected."));
				}
			}

			SetStatus(ParseStatus.Success);
		}

		static string[] get_possibly_medium_lines_ar(HtmlNode possibly_medium_el)
		{
			// Splits on semicolons and trims, so "ink on paper; 30 x 40 cm" gives "ink on paper"
			// and "30 x 40 cm".
			return (from s in Regex.Split(possibly_medium_el.InnerText, ";") select s.Trim()).ToArray();
		}

		#region ILot implementation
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

		/// <summary>
		/// Fixed values: Edition is always empty and Condition is always null for these lots.
		/// </summary>
		public string Edition { get { return ""; } }

		public string Medium { get; private set; }

		public string Condition { get { return null; } }

		public string ExhibitionHistory { get; private set; }

		public bool? Signed { get; private set; }

		public Dimensions Dimension
		{
			get
			{
				// Computed on each read from Measure, which holds the page's Size value.
				return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure);
			}
		}

		#endregion
		#region IParser implementation

		public override bool CanParseThisURL (SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Details && ChinaGuardianHelper.IsChinaGuardianLotPage (crawlParam);
		}
		#endregion

		#region IKLIParser
		public override string ToolName
		{
			get
			{
				return "ChinaGuardian Single Lot Crawling Tool";
			}
		}
		#endregion
	}
}
