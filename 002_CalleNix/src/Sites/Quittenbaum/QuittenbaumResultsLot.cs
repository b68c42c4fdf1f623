/*
 * Holds one lot's realized-price result. A lot built by QuittenbaumResultsEvent already carries
 * its values, so InternalInit only records the URL. Any other lot is filled by running
 * QuittenbaumLot on the page, copying its errors as new ParseExeptions and taking its lot number,
 * realized price and currency.
 */
using System;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Quittenbaum
{
    public class QuittenbaumResultsLot : ParserBase , ILot
    {
        /// <summary>
        /// Set only by the four-argument constructor, and it makes InternalInit skip the
        /// QuittenbaumLot pass.
        /// </summary>
        bool initialized_by_event = false;

        public QuittenbaumResultsLot() { }

        internal QuittenbaumResultsLot(Uri lot_url) {
            URL = lot_url;
        }

        internal QuittenbaumResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // The crawl URL replaces any URL that a constructor set, including one from the event
            // page.
            URL = crawlParam.Url;

            if (!initialized_by_event)
            {
                QuittenbaumLot l = new QuittenbaumLot(URL);
                l.InternalInit(crawlParam);
                // Each inner error is raised again with the same level and details, and Success is
                // still requested after the copy.
                foreach (ParseExeption p in l.Errors) {
                    SetStatus(new ParseExeption(p.Level, p.ErrorDetails));
                }

                LotNum = l.LotNum;
                Realized = l.Realized;
                Currency = l.Currency;
            }

            SetStatus(ParseStatus.Success);    
        }

        #region Public members

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }

        #endregion

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results
                && QuittenbaumHelper.IsQuittenbaumLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Quittenbaum Single Result Lot Crawling Tool"; }
        }
    }
}
