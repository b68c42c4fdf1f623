/*
 * Parses a Wright event page in results mode by delegating to WrightEvent. It runs that parser
 * with the same crawl parameters and lot limit, stops if WrightEvent reported errors, and
 * otherwise wraps each lot found. Each wrapper is a WrightResultsLot that carries the lot URL, the
 * lot number and the realized text seen on the event page, so it can later try to resolve its
 * result without a full lot-page parse.
 */
using System;
using System.Linq;
using CalleNix.Interfaces;
using System.Collections.Generic;
using CalleNix.Helpers;

// http://www.wright20.com/auctions/2016/01/23rd-annual-american-sporting-collector-s-auction
// http://www.wright20.com/auctions/2015/08/gallery-auction-1-2015
// http://www.wright20.com/auctions/view/F00K6/F00K6
// http://www.wright20.com/auctions/view/33G00/33g00

namespace CalleNix.Sites.Wright
{
    public class WrightResultsEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }
        /// <summary>
        /// Starts empty, so Lots and HasLots are safe to read before or without a successful
        /// InternalInit.
        /// </summary>
        private IEnumerable<WrightResultsLot> lots = new List<WrightResultsLot> ();

        internal override void InternalInit (SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            WrightEvent eventPageInstance = new WrightEvent ();
            // Must be set before InternalInit so that the limit applies while WrightEvent collects
            // lots.
            eventPageInstance.MaxLotsCount = MaxLotsCount;
            eventPageInstance.InternalInit(crawlParam);
            // When WrightEvent reported errors, they are copied here and the method returns before
            // any lot is built or Success is set.
            if (copy_errors_of(eventPageInstance))
                return;
            List<WrightResultsLot> wright_results_lots = new List<WrightResultsLot> ();
            foreach (ILot ilot in eventPageInstance.Lots) {
                // Assumes that WrightEvent only yields WrightLot objects; any other ILot type
                // would throw InvalidCastException here.
                WrightLot page_lot = (WrightLot)ilot;
                // This constructor marks the lot as initialized by the event, so its InternalInit
                // tries the event's realized text first.
                wright_results_lots.Add (new WrightResultsLot (ilot.URL, page_lot.event_lot_num, page_lot.event_realized));
            }
            lots = wright_results_lots;
            SetStatus (ParseStatus.Success);
        }

        /// <summary>
        /// Empty until InternalInit has read the event page, and after it failed.
        /// </summary>
        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot> (); } }
        /// <summary>
        /// Count() enumerates the whole cast sequence on each call.
        /// </summary>
        public bool HasLots { get { return Lots.Count () > 0; } }
        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL (SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results
                && WrightHelper.IsWrightEventPage (crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Wright Event Results Crawling New Tool";
            }
        }
    }
}
