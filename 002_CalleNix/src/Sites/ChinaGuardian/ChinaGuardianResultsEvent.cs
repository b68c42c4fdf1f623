/*
 * Builds a results-mode event by running a ChinaGuardianEvent on the same crawl params with the
 * same lot limit. It then copies each listed lot's URL, number, realized price and currency into a
 * ChinaGuardianResultsLot. Because those lots come from the data constructor, their own
 * InternalInit needs no page fetch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.ChinaGuardian
{
	public class ChinaGuardianResultsEvent : ParserBase, IEvent
	{
		#region IEvent implementation

		public Uri Url { get; set; }


		/// <summary>
		/// Empty by default, so Lots gives an empty sequence when copy_errors_of ends init early.
		/// </summary>
		IEnumerable<ChinaGuardianResultsLot> lots = new List<ChinaGuardianResultsLot>();

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			Url = crawlParam.Url;

			var event_page = new ChinaGuardianEvent();
			// Copied before InternalInit, because the listing checks the limit while it pages.
			event_page.MaxLotsCount = MaxLotsCount;
			event_page.InternalInit(crawlParam);
			if (copy_errors_of(event_page))
				return;

			var lots_list = new List<ChinaGuardianResultsLot>();

			foreach (var lot in event_page.Lots)
				lots_list.Add(new ChinaGuardianResultsLot(lot.URL, lot.LotNum, lot.Realized, lot.Currency));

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
			return crawlParam.Type == CrawlType.Results && ChinaGuardianHelper.IsChinaGuardianEventPage (crawlParam);
		}
		#endregion

		#region IKLIParser
		public override string ToolName
		{
			get
			{
				return "ChinaGuardian Event Results Crawling New Tool";
			}
		}
		#endregion
	}
}
