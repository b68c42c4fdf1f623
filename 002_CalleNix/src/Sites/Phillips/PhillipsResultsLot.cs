/*
 * Holds the lot number, URL, currency and realized price of one Phillips lot for results crawls. A
 * lot built by PhillipsResultsEvent keeps the values it was given. Otherwise InternalInit runs a
 * full PhillipsLot parse and copies those three values and any errors from it.
 */
using System;
using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Helpers;



namespace CalleNix.Sites.Phillips
{
    public class PhillipsResultsLot : ParserBase, ILot
    {
        public PhillipsResultsLot() { }
        /// <summary>
        /// Set to true only by the four-argument constructor.
        /// </summary>
        private bool initialized_by_event = false;

        internal PhillipsResultsLot(Uri lot_url)
        {
            URL = lot_url;
        }

        internal PhillipsResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // The crawl URL replaces the URL the event supplied, even for an event-built lot.
            URL = crawlParam.Url;

            if (!initialized_by_event)
            {

                // The new PhillipsLot is not event-built, so its InternalInit parses the page
                // fully even under a Results crawl. It reads the crawl type from crawlParam rather
                // than from this constructor argument.
                PhillipsLot pl = new PhillipsLot(URL, CrawlType.Details);
                pl.InternalInit(crawlParam);
                // Each inner error is re-reported here with its level and details. An exception
                // thrown by the inner parse propagates instead.
                foreach (ParseExeption err in pl.Errors)
                {
                    SetStatus(new ParseExeption(err.Level, err.ErrorDetails));
                }

                LotNum = pl.LotNum;
                Realized = pl.Realized;
                Currency = pl.Currency;
            }
            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum
        {
            get; private set;
        }

        public virtual Uri URL
        {
            get; private set;
        }

        public virtual string Currency
        {
            get; private set;
        }

        public virtual string Realized
        {
            get; private set;
        }

        public virtual bool IsWithdrawn
        {
            get; private set;
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && PhillipsHelper.IsPhillipsLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Phillips Single Result Lot Crawling Tool"; }
        }
    }
}
