/*
 * Holds one lot's result fields, including a withdrawn flag. When the five-argument constructor
 * built the lot, its values are kept, and InternalInit only records URL and Success. Otherwise
 * InternalInit parses the page through ChristiesLot and copies lot number, realized price,
 * currency and withdrawn state.
 */
using System;
using System.Linq.Expressions;
using System.Web;
using HtmlAgilityPack;
using Newtonsoft.Json;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Christies
{
	public class ChristiesResultsLot : ParserBase, ILot
	{
		public ChristiesResultsLot() { }
		internal ChristiesResultsLot(Uri lot_url) {
			URL = lot_url;
		}

		/// <summary>
		/// Only the data constructor sets this. The other two constructors leave it false, which
		/// makes InternalInit fetch the page.
		/// </summary>
		bool initialized_by_event = false;

		internal ChristiesResultsLot(Uri lot_url,  string lot_num, string realized, string currency, bool isWithdrawn) {

			initialized_by_event = true;

			URL = lot_url;
			LotNum = lot_num;
			Realized = realized;
			Currency = currency;
			IsWithdrawn = isWithdrawn;
		}

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			// Always taken from the crawl params, replacing any URL given to a constructor.
			URL = crawlParam.Url;

			if (!initialized_by_event)
			{
				var christiesLot = new ChristiesLot();
				christiesLot.InternalInit(crawlParam);

				//pass on errors
				foreach (var parseExeption in christiesLot.Errors)
				{
					SetStatus(new ParseExeption(parseExeption.Level, parseExeption.ErrorDetails));
				}

				// Copied whatever levels were forwarded above, so Success is set even after an
				// inner Error.
				LotNum = christiesLot.LotNum;
				Realized = christiesLot.Realized;
				Currency = christiesLot.Currency;
				IsWithdrawn = christiesLot.IsWithdrawn;
			}

			SetStatus(ParseStatus.Success);
		}

		#region ILot implementation
		public virtual string LotNum { get; private set; }
		public virtual Uri URL { get; private set; }
		public virtual string Currency { get; private set; }
		public virtual string Realized { get; private set; }
		public virtual bool IsWithdrawn { get; private set; }
		#endregion
		#region IParser implementation

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Results && ChristiesLot.IsChristiesLot(crawlParam);
		}
		#endregion

		#region IKLIParser
		public override string ToolName
		{
			get
			{
				return "Christies Single Result Lot Crawling Tool";
			}
		}
		#endregion
	}
}
