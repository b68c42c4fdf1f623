using CalleNix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleNix.Sites.DeutscherAndHackett
{
    /// <summary>
    /// Results-crawl wrapper over DeutscherAndHackettEvent. Each listed lot is rewrapped as a
    /// DeutscherAndHackettResultsLot carrying the URL, lot number, realized price and currency read
    /// from the event.
    /// </summary>
    public class DeutscherAndHackettResultsEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }

        private IEnumerable<DeutscherAndHackettResultsLot> lots = new List<DeutscherAndHackettResultsLot>();
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            DeutscherAndHackettEvent parsedEvent = new DeutscherAndHackettEvent();
            // The inner event's InternalInit runs directly with the same crawl parameters and this
            // event's MaxLotsCount. Its errors are copied onto this event, and its failure ends
            // this parse.
            parsedEvent.MaxLotsCount = MaxLotsCount;
            parsedEvent.InternalInit(crawlParam);
            if (copy_errors_of(parsedEvent))
                return;

            var l = new List<DeutscherAndHackettResultsLot>();
            foreach (var lot in parsedEvent.Lots)
                l.Add(new DeutscherAndHackettResultsLot(lot.URL, lot.LotNum, lot.Realized, lot.Currency));


            this.lots = l;

            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Bidding lots
        /// </summary>
        public IEnumerable<ILot> Lots
        {
            get { return lots; }
        }


        /// <summary>
        /// True when event has bidding lots
        /// </summary>
        public bool HasLots
        {
            // Lots is empty until InternalInit has set it.
            get { return Lots.Count() > 0; }
        }

        /// <summary>
        /// The number of lots expexted for the event.
        /// </summary>
        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results &&
                DeutscherAndHackettHelper.IsDeutscherAndHackettEventPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "DeutscherAndHackett Event Results Crawling New Tool";
            }
        }
    }
}
