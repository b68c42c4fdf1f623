/*
 * Holds a lot's number, sold price and currency for Results crawls. A lot built from event-page
 * values needs no request, and InternalInit just sets Success. Otherwise it runs a
 * TheodoreBruceLot on the same crawl parameters, copies that parser's errors into its own status
 * and takes the three values from it. CanParseThisURL requires CrawlType.Results and the
 * detail-page URL test of TheodoreBruceLot.
 */
using System;
using CalleNix.Interfaces;

namespace CalleNix.Sites.TheodoreBruce
{
    public class TheodoreBruceResultsLot : ParserBase, ILot
    {
        public TheodoreBruceResultsLot()
        {
        }

        internal TheodoreBruceResultsLot(Uri lot_url)
        {
            URL = lot_url;
        }
        bool initialized_by_event = false;
        internal TheodoreBruceResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            this.initialized_by_event = true;
            this.URL = lot_url;
            this.LotNum = lot_num;
            this.Realized = realized;
            this.Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // URL is replaced by the crawl URL in both branches, including a URL set from the
            // event page.
            this.URL = crawlParam.Url;
            if (!this.initialized_by_event)
            {
                var lot_parser = new TheodoreBruceLot(URL);
                lot_parser.InternalInit(crawlParam);
                // Each inner error is re-raised with its level and details. The values are copied
                // even if the inner parse stopped early, so they may be null.
                foreach (var err in lot_parser.Errors)
                {
                    SetStatus(new ParseExeption(err.Level, err.ErrorDetails));
                }
                LotNum = lot_parser.LotNum;
                Realized = lot_parser.Realized;
                Currency = lot_parser.Currency;
            }
            // Success is set after copied errors as well.
            SetStatus(ParseStatus.Success);
        }


        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }

        public virtual string Currency { get; private set; }

        public virtual string Realized { get; private set; }

        public virtual bool IsWithdrawn { get; private set; }



        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results &&
                TheodoreBruceLot._CanParseThisURL(crawlParam.Url);
        }

        public override string ToolName
        {
            get
            {
                return "TheodoreBruce Single Result Lot Crawling Tool";
            }
        }
    }
}
