/*
 * Builds a results view of an event. It runs the details event parser with the same crawl
 * parameters and wraps each lot URL it returns in a results lot. The wrapped lots hold only their
 * URL, so each fetches its own page when initialized. The inner event's errors go through
 * copy_errors_of; when that returns true, parsing stops here.
 */
using CalleNix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleNix.Sites.DeVuyst
{
    public class DeVuystResultsEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }

        /// <summary>
        /// Stays this empty list when copy_errors_of returns true, so Lots never returns null.
        /// </summary>
        private IEnumerable<DeVuystResultsLot> lots = new List<DeVuystResultsLot>();
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            DeVuystEvent parsedEvent = new DeVuystEvent();
            // InternalInit is called directly; the inner event succeeds only when the lots it
            // collected match the total shown on the listing.
            parsedEvent.InternalInit(crawlParam);
            if (copy_errors_of(parsedEvent))
                return;

            var l = new List<DeVuystResultsLot>();
            // Each wrapper keeps only the URL, so lot number and prices are read later from the
            // lot page itself.
            foreach (var lot in parsedEvent.Lots)
                l.Add(new DeVuystResultsLot(lot.URL, CrawlType.Results));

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
            // Lots is empty until InternalInit has filled it.
            get { return Lots.Count() > 0; }
        }

        /// <summary>
        /// The number of lots expexted for the event.
        /// </summary>
        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results &&
                DeVuystHelper.IsDeVuystEventPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "DeVuyst Event Results Crawling New Tool";
            }
        }
    }
}
