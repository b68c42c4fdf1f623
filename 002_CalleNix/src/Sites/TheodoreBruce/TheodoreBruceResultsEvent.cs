/*
 * Supplies the lot list for a Results crawl of a catalogue listing by running TheodoreBruceEvent
 * on the same crawl parameters. If copy_errors_of returns true for the inner parser, InternalInit
 * stops before Success. Otherwise, each inner lot's URL, number, sold price and currency are
 * copied into a TheodoreBruceResultsLot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;

namespace CalleNix.Sites.TheodoreBruce
{
    public class TheodoreBruceResultsEvent : ParserBase, IEvent
    {


        public Uri Url { get; set; }
        /// <summary>
        /// Starts as an empty list, so Lots and HasLots yield no lots rather than failing when
        /// InternalInit stops early.
        /// </summary>
        IEnumerable<TheodoreBruceResultsLot> lots = new List<TheodoreBruceResultsLot>();

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.Url = crawlParam.Url;
            var event_parser = new TheodoreBruceEvent();
            // This wrapper's MaxLotsCount is passed on; 0 means no limit, so the inner parser pages
            // through every lot.
            event_parser.MaxLotsCount = MaxLotsCount;
            event_parser.InternalInit(crawlParam);
            if (copy_errors_of(event_parser))
                return;
            List<TheodoreBruceResultsLot> lots = new List<TheodoreBruceResultsLot>();
            foreach (var lot in event_parser.Lots)
            {
                // The event-data constructor marks each result lot, so its own InternalInit does
                // not fetch the detail page.
                lots.Add(new TheodoreBruceResultsLot(lot.URL, lot.LotNum, lot.Realized, lot.Currency));
            }
            this.lots = lots;
            this.SetStatus(ParseStatus.Success);
        }

        public IEnumerable<ILot> Lots
        {
            get
            {
                return lots.Cast<ILot>();
            }
        }

        public bool HasLots
        {
            get
            {
                return Lots.Count() > 0;
            }
        }


        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results &&
                TheodoreBruceEvent._CanParseThisURL(crawlParam.Url);
        }

        public override string ToolName
        {
            get
            {
                return "TheodoreBruce Event Results Crawling New Tool";
            }
        }
    }
}
