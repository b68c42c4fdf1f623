/*
 * Holds a KettererKunst result lot's number, currency and sale price. When built from an event
 * listing it already has those values, and InternalInit only records the URL and success.
 * Otherwise InternalInit runs a KettererKunstLot parse of the lot page, copies its errors as new
 * ParseExeptions and takes its values.
 */
using System;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.KettererKunst
{
    public class KettererKunstResultsLot : ParserBase, ILot
    {
        /// <summary>
        /// Set only by the four-value constructor; it makes InternalInit skip the page fetch.
        /// </summary>
        private bool initialized_by_event = false;

        public KettererKunstResultsLot()
        {
            // only for inheritcance
        }

        internal KettererKunstResultsLot(Uri lot_url)
        {
            URL = lot_url;
        }

        internal KettererKunstResultsLot(Uri lot_url, string lot_num, string currency, string realized)
        {
            initialized_by_event = true;
            URL = lot_url;
            LotNum = lot_num;
            Currency = currency;
            Realized = realized;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // Overwrites the URL given by the event listing with the crawl URL, even when no fetch
            // follows.
            URL = crawlParam.Url;

            if (!initialized_by_event)
            {
                KettererKunstLot init_lot = new KettererKunstLot(URL);
                init_lot.InternalInit(crawlParam);

                foreach (var error in init_lot.Errors)
                {
                    SetStatus(new ParseExeption(error.Level, error.ErrorDetails));
                }

                LotNum = init_lot.LotNum;
                Realized = init_lot.Realized;
                Currency = init_lot.Currency;
            }

            // Reached in both paths, after any copied errors.
            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum { get; private set; }

        public virtual Uri URL { get; private set; }

        public virtual string Currency { get; private set; }

        public virtual string Realized { get; private set; }

        /// <summary>
        /// Not assigned in this class, so it stays false.
        /// </summary>
        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Handles Results crawls of lot pages, whose query has both "anr" and "obnr".
            return crawlParam.Type == CrawlType.Results && KettererKunstHelper.IsKettererKunstLotPage(crawlParam);
        }

        public override string ToolName { get { return "KettererKunst Single Result Lot Crawling Tool"; } }
    }
}
