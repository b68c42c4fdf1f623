/*
 * Holds one lot's result fields. Lots built by the four-argument constructor already carry number,
 * price and currency, and their InternalInit only records URL and Success. For any other lot,
 * InternalInit parses the page through ChinaGuardianLot and copies those fields.
 */
using System;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Interfaces;

namespace CalleNix.Sites.ChinaGuardian
{
	public class ChinaGuardianResultsLot : ParserBase, ILot
	{
		public ChinaGuardianResultsLot() { }
		internal ChinaGuardianResultsLot(Uri lot_url) {
			URL = lot_url;
		}

		/// <summary>
		/// True only after the data constructor, and it decides whether InternalInit fetches the
		/// page.
		/// </summary>
		bool initialized_by_event = false;

		internal ChinaGuardianResultsLot(Uri lot_url,  string lot_num, string realized, string currency) {

			initialized_by_event = true;

			URL = lot_url;
			LotNum = lot_num;
			Realized = realized;
			Currency = currency;
		}

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			// Always replaced by the crawl URL, whichever constructor ran.
			URL = crawlParam.Url;

			if (!initialized_by_event)
			{
				var cguardianLot = new ChinaGuardianLot(URL, CrawlType.Details);
				cguardianLot.InternalInit(crawlParam);

				//pass on errors
				foreach (var parseExeption in cguardianLot.Errors)
				{
					SetStatus(new ParseExeption(parseExeption.Level, parseExeption.ErrorDetails));
				}

				// Copied whatever levels were forwarded above, so Success follows even when the
				// inner parse reported an Error.
				LotNum = cguardianLot.LotNum;
				Realized = cguardianLot.Realized;
				Currency = cguardianLot.Currency;
			}

			SetStatus(ParseStatus.Success);
		}

		#region ILot implementation
		public virtual string LotNum { get; private set; }
		public virtual Uri URL { get; private set; }
		public virtual string Currency { get; private set; }
		public virtual string Realized { get; private set; }
		/// <summary>
		/// Never assigned in this class, so it stays false.
		/// </summary>
		public virtual bool IsWithdrawn { get; private set; }
		#endregion
		#region IParser implementation

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Results && ChinaGuardianHelper.IsChinaGuardianLotPage(crawlParam);
		}
		#endregion

		#region IKLIParser
		public override string ToolName
		{
			get
			{
				return "ChinaGuardian Single Result Lot Crawling Tool";
			}
		}
		#endregion
	}
}
