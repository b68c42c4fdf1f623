/*
 * Holds the result fields of one lot: number, URL, currency and realized price. When built from a
 * URL alone, InternalInit parses the full lot page with the details lot parser. It then re-adds
 * that parser's errors here and copies the three values from it. When built with values by an
 * event, those values are kept and only URL is reset from the crawl parameters.
 */
using CalleNix.Interfaces;
using System;

namespace CalleNix.Sites.DeVuyst
{
    public class DeVuystResultsLot : ParserBase, ILot
    {
        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }

        private bool initialized_by_event = false;
        public DeVuystResultsLot(){}

        /// <summary>
        /// Leaves initialized_by_event false, so InternalInit fetches and parses the lot page.
        /// </summary>
        internal DeVuystResultsLot(Uri lot_url, CrawlType Type)
        {
            this.URL = lot_url;
        }

        /// <summary>
        /// The flag makes InternalInit keep these values and skip fetching the page.
        /// </summary>
        internal DeVuystResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            this.initialized_by_event = true;
            this.URL = lot_url;
            this.LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }
        
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // URL is taken from the crawl parameters on both paths, replacing the constructor's
            // value.
            this.URL = crawlParam.Url;
            if (!initialized_by_event)
            {
                DeVuystLot deVuystLot = new DeVuystLot(URL);
                deVuystLot.InternalInit(crawlParam);
                // Each inner error is re-created with the same level and details; an exception
                // thrown by the inner parse passes straight through this method.
                foreach (ParseExeption exp in deVuystLot.Errors)
                {
                    SetStatus(new ParseExeption(exp.Level, exp.ErrorDetails));
                }

                // The values are copied whether or not errors were recorded; an unmatched lot
                // label gives an empty LotNum and a missing price span a null Realized.
                LotNum = deVuystLot.LotNum;
                Realized = deVuystLot.Realized;
                Currency = deVuystLot.Currency;
            }

            SetStatus(ParseStatus.Success);
        }
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && 
                DeVuystHelper.IsDeVuystLotPage(crawlParam);
        }
        public override string ToolName
        {
            get
            {
                return "DeVuyst Single Result Lot Crawling Tool";
            }
        }
    }
}
