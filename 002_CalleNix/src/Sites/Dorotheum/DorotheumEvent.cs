/*
 * Reads a Dorotheum online-catalogue event and turns its lot list into lot objects. DorotheumEvent
 * takes the event id from the URL, then pages through a JSON endpoint whose "result" field holds
 * an HTML fragment. From each lot block it reads the link, the lot number, and the realized price
 * and currency. DorotheumResultsEvent runs that same event parser and copies each lot into a
 * DorotheumResultsLot built by the event, so those lots skip their own page fetch. A
 * DorotheumResultsLot created on its own instead runs the details lot parser and takes over its
 * values and status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using CalleNix.Helpers;
using Newtonsoft.Json.Linq;
using CalleNix.Interfaces;
using Newtonsoft.Json;

namespace CalleNix.Sites.Dorotheum
{
	public class DorotheumResultsEvent : ParserBase, IEvent
	{
		private Uri event_url;
		private IEnumerable<DorotheumResultsLot> lots = new List<DorotheumResultsLot>();
		public Uri Url { get { return event_url; } }

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			this.event_url = crawlParam.Url;
			DorotheumEvent _event = new DorotheumEvent();
			// The limit is set before InternalInit, since the event parser checks it while it
			// collects lots.
			_event.MaxLotsCount = MaxLotsCount;
			_event.InternalInit(crawlParam);
			// If copy_errors_of returns true, parsing stops here and lots stays the empty list it
			// was given at construction.
			if (copy_errors_of(_event))
				return;

			var _lots = new List<DorotheumResultsLot>();
			foreach (var item in _event.Lots)
			{
				// The internal constructor marks each lot as initialized_by_event, so its
				// InternalInit returns at once instead of fetching the lot page.
				_lots.Add(new DorotheumResultsLot(item.URL, item.LotNum, item.Realized, item.Currency));
			}

			this.lots = _lots;

			SetStatus(ParseStatus.Success);
		}

		public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
		public bool HasLots { get { return this.Lots.Count() > 0; } }
		public int MaxLotsCount { get; set; }

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Results && DorotheumEvent.is_dorotheum_event_page(crawlParam);
		}

		public override string ToolName
		{
			get { return "Dorotheum Event Results Crawling New Tool"; }
		}
	}

	public class DorotheumResultsLot : ParserBase, ILot
	{
		private CrawlType type;
		private string html;

		/// <summary>
		/// Set only by the internal constructor, so that InternalInit knows the values were already
		/// filled in from the event list.
		/// </summary>
		private bool initialized_by_event = false;
		public DorotheumResultsLot() { }
		internal DorotheumResultsLot(Uri _url, string _lot_num, string _realized, string _currency)
		{
			initialized_by_event = true;

			this.URL = _url;
			this.LotNum = _lot_num;
			this.Currency = _currency;
			this.Realized = _realized;
		}
		
		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			if (initialized_by_event)
			{
				return;
			}

			DorotheumLot det = new DorotheumLot();
			// This changes Type on the caller's own params object before the details parser runs.
			crawlParam.Type = CrawlType.Details;
			det.InternalInit(crawlParam);

			this.URL = det.URL;
			this.LotNum = det.LotNum;
			this.Currency = det.Currency;
			this.Realized = det.Realized;
			// The details parser's status and messages are handed on, as this parser's own.
			SetStatus(det.Status);
			foreach (ParseExeption err in det.Errors) SetStatus(err);
		}

		public virtual string LotNum { get; private set; }
		public virtual Uri URL { get; private set; }
		public virtual string Currency { get; private set; }
		public virtual string Realized { get; private set; }
		public virtual bool IsWithdrawn { get; private set; }

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Results && DorotheumLot.is_dorotheum_lot_page(crawlParam);
		}

		public override string ToolName
		{
			get { return "Dorotheum Lot Results Crawling Tool"; }
		}
	}

	public class DorotheumEvent : ParserBase, IEvent
	{
		private Uri event_url;
		private CrawlType type;
		private IEnumerable<DorotheumLot> lots;
		private string lots_json_str;

		internal DorotheumEvent() { }

		public Uri Url { get { return event_url; } }

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			this.event_url = crawlParam.Url;

			// The id is a run of at least five digits that follows a slash and comes before a
			// hyphen, so ".../12345-some-sale" gives "12345".
			Match match = Regex.Match(event_url.ToString(), @"/(?<event_id>\d{5,})-");
			if (!match.Success)
			{
				SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not read the event id. Aborting."));
				return;
			}

			string event_id = match.Groups["event_id"].Value;

			var _lots = new List<DorotheumLot>();

			int page = 1;
			// Lots requested per page; a page that returns fewer lots than this is taken as the
			// last one.
			int count = 1000;

			while (true)
			{
				Uri lot_list_url =
					new Uri(
						String.Format(
							"https://www.dorotheum.com/index.php?eID=loadlots&listLotsEidParams=%26auctionID%3D{0}%26id%3D211&count={1}&mode=desktop&plugin=onlinekatalog&L=1&currentPage={2}",
							event_id,
							count,
							page)
						);

				CookieContainer cookies = new CookieContainer();
				lots_json_str = HTTPHelper.get_page_html(lot_list_url, null);

				JToken parsed = JsonConvert.DeserializeObject<JToken>(lots_json_str);
				string jhtml = (string)parsed["result"];

				HtmlDocument jdoc = new HtmlDocument();
				// The fragment is wrapped in a full document so that XPath queries from the root
				// find the lot blocks.
				jdoc.LoadHtml("<html><head></head><body>" + jhtml + "</body></html>" );
				var divs = jdoc.DocumentNode.SelectNodes("//div[@class='lot-list-item']");
				// An empty page ends the paging, for example after a previous page that held
				// exactly count lots.
				if (null == divs)
				{
					break;
				}

				int i = 0;
				for (; i < divs.Count; i++)
				{
					HtmlNode div = divs[i];
					var a_node = div.SelectSingleNode("./a[@class='linkToDetail']");
					var lot_url = a_node.Attributes["href"].Value;

					char[] trim_chars = new char[] { '#', ' ', '\u00A0' };
					var headline_node = div.SelectSingleNode(".//div[@class='headline h2']");
					// Takes all text after "Lot", decodes it and strips hashes, spaces and
					// non-breaking spaces, so "Lot #12" gives "12".
					var lot_num = Regex.Match(headline_node.InnerText, @"Lot\s+(?<lot_n>.*)$").Groups["lot_n"].Value.HtmlDecode().Trim(trim_chars);

					string _cur = null;
					string _price = null;

					// Only a price labelled as realized is read; lots without one keep a null
					// price and currency.
					HtmlNode price_node = div.SelectSingleNode(".//div[@class='price-label' and contains(text(), 'realized price')]/following-sibling::div[@class='price']");
					if (null != price_node)
					{
						HtmlNode cur_node = price_node.SelectSingleNode("./span[@class='price-currency']");
						_cur = cur_node.InnerText;
						_price = cur_node.SelectSingleNode("./following-sibling::text()").InnerText.Trim();
					}

					var _lot = new DorotheumLot(lot_url, lot_num, _price, _cur);
					_lots.Add(_lot);

					// A MaxLotsCount of 0 means no limit. When the limit is reached, i stays below
					// count, so the page check below also ends the outer loop.
					if (MaxLotsCount != 0 && _lots.Count >= MaxLotsCount)
					{
						break;
					}
				}


				if (i < count) //no more pages
				{
					break;
				}

				page++;
			}

			lots = _lots;
			SetStatus(ParseStatus.Success);
		}

		public IEnumerable<ILot> Lots
		{
			get { return lots.Cast<ILot>(); }
		}

		public bool HasLots
		{
			get { return this.Lots.Count() > 0; }
		}

		public int MaxLotsCount { get; set; }

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Details && is_dorotheum_event_page(crawlParam);
		}

		public static bool is_dorotheum_event_page(SiteCrawlParams crawlParam)
		{
			return crawlParam.Url.Host.ToLower() == "www.dorotheum.com" && crawlParam.Url.AbsolutePath.StartsWith("/en/") && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/kataloge/list-lots/");
		}

		public override string ToolName
		{
			get { return "Dorotheum Event Crawling Tool"; }
		}
	}
}
