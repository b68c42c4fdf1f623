/*
 * Parses one results lot by running the details lot parser on its URL and copying out the lot
 * number, realized price and currency. Only Error-level entries from the inner parser are carried
 * over, and its warnings are dropped. The three fields are copied whether or not an error was
 * carried over.
 */
using System;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Freemans
{
    public class FreemansResultsLot : ParserBase, ILot
    {
        public FreemansResultsLot()
        { }

        /// <summary>
        /// Used by the results event. InternalInit builds the inner parser from this URL rather
        /// than from crawlParam.Url, so this value decides which page is read.
        /// </summary>
        internal FreemansResultsLot(Uri lot_url)
        {
            URL = lot_url;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            FreemansLot lot = new FreemansLot(URL);
            lot.InternalInit(crawlParam);
            foreach (ParseExeption status in lot.Errors)
            {
                if (status.Level == ExeptionLevel.Error)
                {
                    SetStatus(new ParseExeption(status.Level, status.ErrorDetails));
                }
            }
            LotNum = lot.LotNum;
            Realized = lot.Realized;
            Currency = lot.Currency;
            
            SetStatus(ParseStatus.Success);
        }

        #region ILot Members
        public virtual string LotNum { get; private set; }

        public virtual Uri URL { get; private set; }

        public virtual string Currency { get; private set; }

        public virtual string Realized { get; private set; }

        public virtual bool IsWithdrawn { get; private set; }
        #endregion

        #region IParser Members
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Results && FreemansHelper.IsFreemansLotPage(crawlParam));
        }

        public override string ToolName
        {
            get { return "Freemans Single Result Lot Crawling Tool"; }
        } 
        #endregion
    }
}
