/*
 * DoyleResultsEvent and DoyleResultsLot adapt the catalogue crawl for results crawls.
 * DoyleResultsEvent runs a DoyleEvent on the same parameters and copies any errors. It then maps
 * each lot to a DoyleResultsLot that keeps the URL, number, realized price and currency, leaving
 * out the estimate. A DoyleResultsLot built from event data reports success without any fetch.
 * Built any other way, it parses the page through DoyleLot and copies that parser's errors and
 * fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using HtmlAgilityPack;

using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Doyle
{
    public class DoyleResultsEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }

        /// <summary>
        /// Starts as an empty list, so Lots can be enumerated even when InternalInit returns early.
        /// </summary>
        private IEnumerable<DoyleResultsLot> lots = new List<DoyleResultsLot>();

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.Url = crawlParam.Url;

            DoyleEvent event_parser = new DoyleEvent();
            // The cap is passed through, so the inner crawl stops at the same number of rows.
            event_parser.MaxLotsCount = MaxLotsCount;
            event_parser.InternalInit(crawlParam);
            // When this returns true, the method exits before the field is replaced, and Lots
            // stays empty.
            if (copy_errors_of(event_parser))
                return;

            List<DoyleResultsLot> lots = new List<DoyleResultsLot>();
            // Each ILot from the inner parser is cast to DoyleLot by the typed foreach.
            foreach (DoyleLot event_lot in event_parser.Lots)
                lots.Add(new DoyleResultsLot(event_lot.URL, event_lot.event_LotNum, event_lot.event_Realized, event_lot.event_Currency));
            this.lots = lots;

            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<ILot> Lots
        {
            get { return lots.Cast<ILot>(); }
        }

        public bool HasLots { get { return Lots.Count() > 0; } }

        public int MaxLotsCount { get; set; }

        #region ParserBase Members

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Results) && DoyleEvent.IsDoyleHost(crawlParam) && DoyleEvent.IsDoyleLotUrl(crawlParam);
        }

        public override string ToolName
        {
            get { return "Doyle Event Results Crawling New Tool"; }
        }

        #endregion
    }

    public class DoyleResultsLot : ParserBase, ILot
    {
        /// <summary>
        /// Set only by the four-argument constructor; it decides whether InternalInit fetches the
        /// lot page.
        /// </summary>
        private bool initialized_by_event = false;

        public DoyleResultsLot() { }
        internal DoyleResultsLot(Uri lot_url)
        {
            this.URL = lot_url;
        }

        internal DoyleResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;

            this.URL = lot_url;
            this.LotNum = lot_num;
            this.Realized = realized;
            this.Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.URL = crawlParam.Url;

            // Only a lot created without event data fetches its own page.
            if (!initialized_by_event)
            {
                DoyleLot lot = new DoyleLot(this.URL);
                lot.InternalInit(crawlParam);

                // Errors are copied with their level and details, but the status is still set to
                // Success below.
                foreach (ParseExeption ex in lot.Errors)
                    this.SetStatus(new ParseExeption(ex.Level, ex.ErrorDetails));

                this.LotNum = lot.LotNum;
                this.Realized = lot.Realized;
                this.Currency = lot.Currency;
            }

            this.SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }
        #region ParserBase Members

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Results) && DoyleEvent.IsDoyleHost(crawlParam)
                && DoyleLot.IsDoyleLotUrl(crawlParam);
        }

        public override string ToolName
        {
            get { return "Doyle Single Result Lot Crawling Tool"; }
        }

        #endregion
    }
}
