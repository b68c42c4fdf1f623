/*
 * Recognises Huachen auction URLs and supplies the results-crawl parsers for them.
 * HuachenResultsEvent runs a HuachenEvent in process with the same crawl params and MaxLotsCount.
 * It copies that event's messages and reduces each lot to URL, lot number, realized price and
 * currency, stored as HuachenResultsLot. A HuachenResultsLot built from those four values only
 * records its URL when initialised. One built without them crawls the lot page through HuachenLot
 * and takes its values and errors from there.
 */
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleNix.Sites.Huachen
{
	// http://huachenauctions.com/auction_detail_en.php?artifact_id=383&fid=326081

	static class HuachenHelper
	{
		public const string site_end_url = ".huachenauctions.com";

		public static bool IsHuachenEventPage(SiteCrawlParams crawlParam)
		{
			// Event (listing) pages use auction_list_en.php; lot pages, tested below, use
			// auction_detail_en.php.
			return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "/auction_list_en.php");
		}

		public static bool IsHuachenLotPage(SiteCrawlParams crawlParam)
		{
			return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "/auction_detail_en.php");
		}
	}

	/// <summary>
	/// Results-crawl counterpart of HuachenEvent, selected only for CrawlType.Results on a listing
	/// URL.
	/// </summary>
	public class HuachenResultsEvent : ParserBase, IEvent
	{
		private IEnumerable<HuachenResultsLot> lots = new List<HuachenResultsLot>();
		public Uri Url { get; set; }

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			Url = crawlParam.Url;

			var huachen_details_event = new HuachenEvent();
			// The inner event's warnings and errors are copied into this status; an Error status
			// there ends this parse with no lots.
			huachen_details_event.MaxLotsCount = MaxLotsCount;
			huachen_details_event.InternalInit(crawlParam);
			// Returning here skips Success, and lots keeps the empty list from its initializer.
			if (copy_errors_of(huachen_details_event))
				return;
			var lots_list = new List<HuachenResultsLot>();
			// Each listing lot is read through ILot, and only its four result values are carried
			// over.
			foreach (var l in huachen_details_event.Lots)
				lots_list.Add(new HuachenResultsLot(l.URL, l.LotNum, l.Realized, l.Currency));
			lots = lots_list;

			SetStatus(ParseStatus.Success);
		}

		public IEnumerable<ILot> Lots { get { return lots; } }

		public bool HasLots { get { return Lots.Count() > 0; } }

		public int MaxLotsCount { get; set; }

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Results && HuachenHelper.IsHuachenEventPage(crawlParam);
		}

		public override string ToolName
		{
			get
			{
				return "Huachen Event Results Crawling New Tool";
			}
		}
	}

	public class HuachenResultsLot : ParserBase, ILot
	{
		/// <summary>
		/// Set only by the four-argument constructor; it decides whether InternalInit has to fetch
		/// the lot page itself.
		/// </summary>
		bool initialized_by_event = false;

		// For the results crawl we create this type for sure (we pass lot_num_by + num realized to it).
		public HuachenResultsLot() { }
		// just an url, but presumably from results?
		internal HuachenResultsLot(Uri lot_url)
		{
			URL = lot_url;
		}
		internal HuachenResultsLot(Uri lot_url, string lot_num, string realized, string currency)
		{
			initialized_by_event = true;
			URL = lot_url;
			LotNum = lot_num;
			Realized = realized;
			Currency = currency;
		}

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			// URL is overwritten by the crawl URL even for lots that came from an event.
			URL = crawlParam.Url;

			if (!initialized_by_event)
			{
				// we can get to this page directly...
				var huachen_details_lot = new HuachenLot(URL);
				// The one-argument HuachenLot leaves its LotNum null, so it raises no lot-number
				// mismatch warning.
				huachen_details_lot.InternalInit(crawlParam);
				// Each message is reissued at its own level, but the parse does not stop; the
				// three values are copied whatever the lot page produced.
				foreach(var e in huachen_details_lot.Errors)
				{
					SetStatus(new ParseExeption(e.Level, e.ErrorDetails));
				}
				LotNum = huachen_details_lot.LotNum;
				Realized = huachen_details_lot.Realized;
				Currency = huachen_details_lot.Currency;
			}

			SetStatus(ParseStatus.Success);
		}

		public virtual string LotNum { get; private set; }

		public virtual Uri URL { get; private set; }

		public virtual string Currency { get; private set; }


		public virtual string Realized { get; private set; }

		public virtual bool IsWithdrawn { get; private set; }


		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			// Matches lot pages only for results crawls; HuachenLot takes the same URLs for
			// details crawls.
			return crawlParam.Type == CrawlType.Results && HuachenHelper.IsHuachenLotPage(crawlParam);
		}

		public override string ToolName
		{
			get
			{
				return "Huachen Single Result Lot Crawling Tool";
			}
		}


	}

}
