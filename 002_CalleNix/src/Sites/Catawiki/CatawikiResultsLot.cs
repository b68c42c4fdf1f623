/*
 * Fills one lot's result fields by running a CatawikiLot parse for the same URL and copying its
 * lot number, realized price and currency. Every error or warning from that inner parse is
 * reported again on this object.
 */
using System;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Newtonsoft.Json;

namespace CalleNix.Sites.Catawiki
{
	public class CatawikiResultsLot : ParserBase, ILot
	{
		public CatawikiResultsLot() { }
		internal CatawikiResultsLot(Uri lot_url) {
			URL = lot_url;
		}

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			URL = crawlParam.Url;

			var catawiki_lot = new CatawikiLot(URL);
			catawiki_lot.InternalInit(crawlParam);

			//pass on errors
			bool has_error = false;
			// Each inner problem is forwarded whatever its level, but only an Error level stops
			// the copy, so a lot with only warnings still ends in Success.
			foreach (var parseExeption in catawiki_lot.Errors) {
				if (parseExeption.Level == ExeptionLevel.Error) {
					has_error = true;
				}
				SetStatus(new ParseExeption(parseExeption.Level, parseExeption.ErrorDetails));
			}
			if (has_error)
				return;

			LotNum = catawiki_lot.LotNum;
			Realized = catawiki_lot.Realized;
			Currency = catawiki_lot.Currency;

			SetStatus(ParseStatus.Success);
		}

		#region ILot implementation
		public virtual string LotNum { get; private set; }
		public virtual Uri URL { get; private set; }
		public virtual string Currency { get; private set; }
		public virtual string Realized { get; private set; }
		/// <summary>
		/// Never assigned in this class, so it keeps its default of false.
		/// </summary>
		public virtual bool IsWithdrawn { get; private set; }
		#endregion
		#region IParser implementation

		public override bool CanParseThisURL (SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Results && CatawikiLot.IsCatawikiLotPage (crawlParam);
		}
		#endregion

		#region IKLIParser
		public override string ToolName
		{
			get
			{
				return "Catawiki Single Result Lot Crawling Tool";
			}
		}
		#endregion
	}
}
