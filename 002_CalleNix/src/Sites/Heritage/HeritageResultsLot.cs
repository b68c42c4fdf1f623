/*
 * Represents one results lot. A caller can prefill it with URL, number, price and currency, or it
 * can be filled by running the details lot parser. A prefilled lot makes no request in
 * InternalInit: only its URL is replaced by crawlParam.Url before success is set. Otherwise every
 * entry the details parser logged, warnings included, is copied before its three fields are taken
 * over.
 */
using System;

using CalleNix.Interfaces;

namespace CalleNix.Sites.Heritage
{
    public class HeritageResultsLot : ParserBase, ILot
    {
        private bool initialized_by_event = false;
        public HeritageResultsLot()
        { }

        internal HeritageResultsLot(Uri lot_url)
        {
            URL = lot_url;
        }

        internal HeritageResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;

            if (!initialized_by_event)
            {
                // The inner parser is built without event cookies, so it starts a fresh session
                // and signs in itself.
                HeritageLot lot = new HeritageLot(URL);
                lot.InternalInit(crawlParam);
                foreach (ParseExeption status in lot.Errors)
                    SetStatus(new ParseExeption(status.Level, status.ErrorDetails));

                LotNum = lot.LotNum;
                Realized = lot.Realized;
                Currency = lot.Currency;
            }
            SetStatus(ParseStatus.Success);
        }
        #region ILot Members
        public virtual string LotNum { get; private set; }

        public virtual Uri URL { get; private set; }

        public virtual string Currency { get; private set; }

        public virtual string Realized { get; private set; }

        public virtual bool IsWithdrawn { get; private set; } 
        #endregion


        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Results && HeritageHelper.IsHeritageLotPage(crawlParam));
        }

        public override string ToolName
        {
            get { return "Heritage Single Result Lot Crawling Tool"; }
        }
    }
}
