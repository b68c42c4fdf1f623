/*
 * Results-mode parsers for Sothebys Australia. SothebysAustraliaResultsEvent runs a
 * SothebysAustraliaEvent on the same crawl parameters and copies each lot's URL, number, price and
 * currency into a SothebysAustraliaResultsLot. Lots made that way are not fetched again. A lot
 * crawled on its own runs a full SothebysAustraliaLot parse, then copies its errors and the three
 * price fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using System.Web;
using CalleNix.Helpers;
using CalleNix.Events;
using CalleNix.Interfaces;

namespace CalleNix.Sites.SothebysAustralia
{
    public class SothebysAustraliaResultsEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            SothebysAustraliaEvent event_parser = new SothebysAustraliaEvent();
            // Copied before InternalInit so the inner parser can size its per_page request from
            // it.
            event_parser.MaxLotsCount = MaxLotsCount;
            event_parser.InternalInit(crawlParam);
            // When copy_errors_of returns true this returns without Success and leaves lots as the
            // empty list.
            if (copy_errors_of(event_parser))
                return;
            List<SothebysAustraliaResultsLot> lots = new List<SothebysAustraliaResultsLot>();

            foreach (ILot lot_parser in event_parser.Lots)
                lots.Add(new SothebysAustraliaResultsLot(lot_parser.URL, lot_parser.LotNum, lot_parser.Realized, lot_parser.Currency));
            this.lots = lots;

            SetStatus(ParseStatus.Success);
        }
        public IEnumerable<ILot> Lots { get { return this.lots.Cast<ILot>(); } }
        /// <summary>
        /// Starts empty so Lots and HasLots work after an early return.
        /// </summary>
        private IEnumerable<SothebysAustraliaResultsLot> lots = new List<SothebysAustraliaResultsLot>();
        public bool HasLots { get { return Lots.Count() > 0; } }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Results) && SothebysAustraliaHelper.IsSothebysAustraliaEventPage(crawlParam);
        }
        public override string ToolName
        {
            get { return "SothebysAustralia Event Results Crawling New Tool"; }
        }
    }
    public class SothebysAustraliaResultsLot : ParserBase, ILot
    {
        /// <summary>
        /// Set only by the four-argument constructor; it tells InternalInit to skip fetching.
        /// </summary>
        private bool initialized_by_event = false;

        public SothebysAustraliaResultsLot() { }

        internal SothebysAustraliaResultsLot(Uri lot_url)
        {
            this.URL = lot_url;
        }
        internal SothebysAustraliaResultsLot(Uri lot_url, string lot_num, string realized, string currency)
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

            // The URL-only lot parser is not marked as event-built, so it fetches and parses the
            // whole page even for a Results crawl, and only number, price and currency are kept
            // from it.
            if (!initialized_by_event)
            {
                SothebysAustraliaLot lot_parser = new SothebysAustraliaLot(this.URL);
                lot_parser.InternalInit(crawlParam);
                foreach (ParseExeption err in lot_parser.Errors)
                {
                    // Each error is re-created on this parser with the same level and details.
                    SetStatus(new ParseExeption(err.Level, err.ErrorDetails));
                }

                this.LotNum = lot_parser.LotNum;
                this.Realized = lot_parser.Realized;
                this.Currency = lot_parser.Currency;
            }

            // Success is set even when the inner lot parse recorded errors.
            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum
        {
            get;
            private set;
        }

        public virtual System.Uri URL
        {
            get;
            private set;
        }

        public virtual string Currency
        {
            get;
            private set;
        }

        public virtual string Realized
        {
            get;
            private set;
        }

        public virtual bool IsWithdrawn
        {
            get;
            private set;
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Single lot pages are taken only for the Results crawl type.
            return (crawlParam.Type == CrawlType.Results) && SothebysAustraliaHelper.IsSothebysAustraliaLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "SothebysAustralia Single Result Lot Crawling Tool"; }
        }
    }
}
