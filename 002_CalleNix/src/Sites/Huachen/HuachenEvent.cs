/*
 * Crawls a Huachen auction listing page by page and builds one HuachenLot per entry. Each lot gets
 * its URL, lot number, price and currency from the listing alone, so no lot page is fetched here.
 * Paging is driven by the PB_page query parameter. Crawling stops when the page links give no
 * "Next" or when MaxLotsCount is reached. The collected lots are exposed through ILot.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CalleNix.Sites.Huachen
{
	public class HuachenEvent : ParserBase, IEvent
	{
		public event Events.ErrorEventHandler OnCrawlError;

		private IEnumerable<HuachenLot> lots;

		internal HuachenEvent() { }
		public Uri Url { get; set; }

		/// <summary>
		/// Page 1 is the URL without PB_page, and any other page sets it; for example page 3 gives
		/// PB_page=3 while the other query parameters are kept.
		/// </summary>
		private static Uri get_url_for_page_number(Uri URL, int page_num = 1)
		{
			var queryParams = HttpUtility.ParseQueryString(URL.Query);
			if (page_num == 1)
				queryParams.Remove("PB_page");
			else
				queryParams["PB_page"] = page_num.ToString();
			URL = HTTPHelper.set_URL_Query(URL, queryParams);
			return URL;
		}

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			// Normalising to page 1 means a crawl started from a later page still begins at the
			// first page.
			Url = get_url_for_page_number(crawlParam.Url);

			var lot_list = new List<HuachenLot>();

			var processed_all = false;
			// Pages are fetched in order until there is no pageNum anchor, the last one no longer
			// says "Next", or MaxLotsCount is reached.
			for (int page_num = 1; !processed_all; ++page_num)
			{
				var url = get_url_for_page_number(Url, page_num);

				// according to page_num change page.
				var html_resp = url.CreateRequest().GetHttpResponse().Response;
				var doc = new HtmlDocument();
				doc.LoadHtml(html_resp);

				// Each dl inside the sideBar div is one lot entry.
				var lots_divs = doc.DocumentNode.SelectNodes("//div[@class='sideBar']/dl");
				foreach (var lot_div in lots_divs)
				{
					// Takes the anchor that wraps the lot image; entries without one get an Error
					// and are skipped.
					var lot_url_node = lot_div.SelectSingleNode("./dt/a/img/..");
					if (lot_url_node == null)
					{
						SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get lot_url."));
						continue;
					}
					// The relative href is appended to the crawl URL's scheme and host with a "/",
					// for example auction_detail_en.php?artifact_id=383&fid=326081.
					var lot_url = new Uri(crawlParam.Url.Scheme + "://" + crawlParam.Url.Host + "/" + lot_url_node.Attributes["href"].Value); // trusting the structure of the site.

					string lot_num = null;
					var Title_node = lot_div.SelectSingleNode("./dd/h5/a");
					if (Title_node == null)
						SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get lot_num."));
					else
					{
						// Takes the word after "Lot", so "Lot 1023 ..." gives "1023".
						lot_num = "Lot\\s+(?<lot_n>\\w+)".GetValue(Title_node.InnerText, "lot_n");
					}

					var price_node = lot_div.SelectSingleNode("./dd/p[@class='cj']"); // might not be there.
					string price = null;
					string currency = null;
					if (price_node != null)
					{
						// "Selling Price (RMB): 1,150,000" gives currency "RMB" and price
						// "1,150,000", with the commas kept.
						var grps = "Selling Price\\s+\\((?<currency>[^\\)]+)\\):\\s+(?<price>[\\d,]+)".GetGroupCollection(price_node.InnerText, "currency", "price");
						price = grps["price"];
						currency = grps["currency"];
					}
					lot_list.Add(new HuachenLot(lot_url, CrawlType.Details, lot_num, price, currency));
					// Zero means no limit. With 5, the fifth lot ends both the current page and
					// the crawl.
					if (MaxLotsCount != 0 && (lot_list.Count >= MaxLotsCount))
					{
						processed_all = true;
						break;
					}
				}

				// check if need to continue processing Pages...
				var next_page_anchor = doc.DocumentNode.SelectSingleNode("//ul[@class='pageNum']/a[last()]");
				// Only the last link of the pageNum list is checked; if it is missing or lacks
				// "Next", this page is the last.
				if (next_page_anchor == null || !next_page_anchor.InnerText.Contains("Next"))
				{
					processed_all = true;
				}
			}

			lots = lot_list;
			SetStatus(ParseStatus.Success);
		}

		public IEnumerable<ILot> Lots { get { return lots; } }

		public bool HasLots { get { return Lots.Count() > 0; } }

		public int MaxLotsCount { get; set; }

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Details && HuachenHelper.IsHuachenEventPage(crawlParam);
		}

		public override string ToolName
		{
			get
			{
				return "Huachen Event Crawling New Tool";
			}
		}
	}
}
