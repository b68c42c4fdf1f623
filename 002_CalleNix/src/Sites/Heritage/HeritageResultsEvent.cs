using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CalleNix.Sites.Heritage
{
	/// <summary>
	/// Parses the listing with the details event and reduces each lot to URL, lot number, realized
	/// and currency. The details event's messages are copied here, and its Error ends the crawl.
	/// </summary>
	public class HeritageResultsEvent : ParserBase, IEvent
	{
		private IEnumerable<HeritageResultsLot> lots = new List<HeritageResultsLot>();
		public Uri Url { get; set; }

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			Url = crawlParam.Url;

			var heritage_details_event = new HeritageEvent();
			heritage_details_event.MaxLotsCount = MaxLotsCount;
			heritage_details_event.InternalInit(crawlParam);
			if (copy_errors_of(heritage_details_event))
				return;
			var lots_list = new List<HeritageResultsLot>();
			foreach (var l in heritage_details_event.Lots)
				lots_list.Add(new HeritageResultsLot(l.URL, l.LotNum, l.Realized, l.Currency));
			lots = lots_list;

			SetStatus(ParseStatus.Success);
		}

		public IEnumerable<ILot> Lots { get { return lots; } }

		public bool HasLots { get { return Lots.Count() > 0; } }

		public int MaxLotsCount { get; set; }

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Results && HeritageHelper.IsHeritageEventPage(crawlParam);
		}

		public override string ToolName
		{
			get
			{
				return "Heritage Event Results Crawling New Tool";
			}
		}
	}
}
