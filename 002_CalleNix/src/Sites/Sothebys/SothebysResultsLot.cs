/*
 * Parses the realized result of one Sotheby's lot by handing the crawl to a SothebysLot. The
 * GraphQL or page loader is chosen by the use_graphql flag. The lot's errors are re-raised here
 * before its lot number, realized price and currency are copied. SothebysResultsEvent builds one
 * instance per lot URL and lets the lot's own init fill it later.
 */
using HtmlAgilityPack;
using CalleNix.Interfaces;
using System;

namespace CalleNix.Sites.Sothebys
{
    public class SothebysResultsLot : ParserBase, ILot
    {
        public SothebysResultsLot()
        {
        }

        /// <summary>
        /// Used by SothebysResultsEvent, which knows only the lot URL, so LotNum, Realized and
        /// Currency stay null until InternalInit runs.
        /// </summary>
        internal SothebysResultsLot(Uri lot_url)
        {
            this.URL = lot_url;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.URL = crawlParam.Url;

            SothebysLot lot = new SothebysLot(URL);

            if (SothebysHelper.is_url_use_graphql_param(crawlParam))
            {
                lot.InternalInit_use_graphql(crawlParam);
            }
            else
            {
                lot.InternalInit(crawlParam);
            }

            // Each error of the inner lot is passed on at its own level, and Success is then set
            // after the copied fields.
            foreach (var error in lot.Errors) {
                SetStatus(new ParseExeption(error.Level, error.ErrorDetails));
            }

            LotNum = lot.LotNum;
            Realized = lot.Realized;
            Currency = lot.Currency;

            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            if (crawlParam.Type != CrawlType.Results)
                return false;

            // With the flag set, any Results URL is accepted whatever its host or path, and the
            // event parser turns lot pages with this flag over to this class.
            if (SothebysHelper.is_url_use_graphql_param(crawlParam))
            {
                return true;
            }

            return SothebysHelper.IsSothebysLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Sothebys Single Result Lot Crawling Tool"; }
        }
    }
}
