/*
 * Walks a paged search or filter listing at 100 lots per page and builds a ChinaGuardianLot for
 * each lot block. Each lot gets its URL, its lot number and, when shown, its realized price and
 * currency. Paging stops when the last pager link no longer mentions "next", or once MaxLotsCount
 * lots are collected. A page without a lot list ends the parse with an Error before lots is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.ChinaGuardian
{
	public class ChinaGuardianEvent : ParserBase, IEvent
	{
		internal ChinaGuardianEvent() {}

		#region IEvent implementation

		public Uri Url { get; set; }

		/// <summary>
		/// Keeps the URL's other query parameters, sets pagenum to 100 and sets page to page_num,
		/// so page 3 requests lots 201 to 300 of the listing.
		/// </summary>
		static Uri get_url_for_page_number(Uri URL, int page_num = 1)
		{
			var dict = HttpUtility.ParseQueryString(URL.Query);
			dict["pagenum"] = "100";
			dict["page"] = Convert.ToString(page_num);
			URL = HTTPHelper.set_URL_Query(URL, dict);
			return URL;
		}

		IEnumerable<ChinaGuardianLot> lots;
		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			Url = crawlParam.Url;

			var lots_list = new List<ChinaGuardianLot>();

			var lots_count = 0;
			bool exit = false;
			for (int i = 1; !exit; ++i)
			{
				var lot_page_url = get_url_for_page_number(Url, i);

				string html = lot_page_url.CreateRequest().GetHttpResponse().Response;
				var htmlDoc = new HtmlAgilityPack.HtmlDocument();
				htmlDoc.LoadHtml(html);

				var lot_items = htmlDoc.DocumentNode.SelectNodes("//div[@class='tw_list01']/div");
				if (lot_items == null)
				{
					SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get lot_items."));
					return;
				}

				foreach (var lot_div in lot_items)
				{
					HtmlNode lot_brief_div = lot_div.SelectSingleNode(".//div[@id='brief']");

					var lot_num_a = lot_brief_div.SelectSingleNode("./a[1]");
					// A block missing its lot-number link or its image link adds an Error entry,
					// and the loop moves on to the next block instead of stopping.
					if (lot_num_a == null)
					{
						SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get lot_num_a."));
						continue;
					}

					var lot_num = RegexHelper.GetValue(@"Lot\s+No\.[\s\*]?(?<lot_n>\w+)", lot_num_a.InnerText.HtmlDecode(), "lot_n");

					var lot_img_a = lot_div.SelectSingleNode(".//div[@class='tw01_img']/table/tr/td/a");
					if (lot_img_a == null)
					{
						SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get lot_img."));
						continue;
					}

					// The href is treated as host-relative: "/x.html" becomes the crawl URL's
					// scheme and host followed by "/x.html".
					var lot_url = new Uri(crawlParam.Url.Scheme + "://" + crawlParam.Url.Host + lot_img_a.Attributes["href"].Value);

					var lot_price_td = lot_div.SelectSingleNode(".//div[@class='rmb']/table/tr/td");

					string price = null;
					string currency = null;
					if (lot_price_td != null)
					{
						// Text such as "Price Realized: RMB 1,150,000" yields currency "RMB" and
						// price "1,150,000", with the commas kept.
						var price_currency_matches = RegexHelper.GetGroupCollection(@"Price Realized:\s*(?<currency>\w+)\s+(?<price>[\d,]+)", lot_price_td.InnerText.HtmlDecode(), "currency", "price");

						price = price_currency_matches["price"];
						currency = price_currency_matches["currency"];
					}

					lots_list.Add(new ChinaGuardianLot(lot_url, CrawlType.Details, lot_num, price, currency));

					lots_count += 1;
					// Zero means no limit. With a limit of 5, the fifth lot sets exit and leaves
					// the page, so no further page is requested.
					if (MaxLotsCount != 0 && lots_count >= MaxLotsCount)
					{
						exit = true;
						break;
					}
				}

				var end_div = htmlDoc.DocumentNode.SelectSingleNode("//div[@id='div_currpage']/a[last()]");

				if (end_div == null || !end_div.InnerText.HtmlDecode().ToLower().Contains("next"))
					exit = true;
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

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Details && ChinaGuardianHelper.IsChinaGuardianEventPage(crawlParam);
		}
		#endregion

		#region IKLIParser
		public override string ToolName
		{
			get
			{
				return "ChinaGuardian Event Crawling New Tool";
			}
		}
		#endregion

		public event Events.ErrorEventHandler OnCrawlError;
	}
}
