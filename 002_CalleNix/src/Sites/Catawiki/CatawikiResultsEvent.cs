/*
 * Builds a results-mode event by running a CatawikiEvent parse on the same crawl params. It then
 * wraps each lot URL found there in a bare CatawikiResultsLot. The wrapped lots hold only their
 * URL, so their number, price and currency come later from each lot's own InternalInit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Catawiki
{
	public class CatawikiResultsEvent : ParserBase, IEvent
	{
		#region IEvent implementation

		public Uri Url { get; set; }


		/// <summary>
		/// Starts as an empty list, so Lots and HasLots give an empty sequence, not an exception,
		/// when copy_errors_of ends InternalInit early.
		/// </summary>
		IEnumerable<CatawikiResultsLot> lots = new List<CatawikiResultsLot>();

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			Url = crawlParam.Url;

			var event_page = new CatawikiEvent();
			event_page.InternalInit(crawlParam);
			// A true result ends init before any lot is built and before Success is set.
			if (copy_errors_of(event_page))
				return;

			var lots_list = new List<CatawikiResultsLot>();

			foreach (var lot in event_page.Lots) {
				var catawiki_lot = (CatawikiLot)lot;

				lots_list.Add(new CatawikiResultsLot(lot.URL));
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
			return crawlParam.Type == CrawlType.Results && CatawikiEvent.IsCatawikiEventPage (crawlParam);
		}
		#endregion

		#region IKLIParser
		public override string ToolName
		{
			get
			{
				return "Catawiki Event Results Crawling New Tool";
			}
		}
		#endregion
	}
}
