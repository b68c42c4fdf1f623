/*
 * Builds the results view of an event by running ArtAndObjectEvent on the same crawl parameters,
 * then copying each lot's URL, number, realized price and currency into ArtAndObjectResultsLot
 * objects. Those lots are made with the value-carrying constructor, so their own InternalInit does
 * no second fetch. If the inner parse reports errors, they are copied here and the method returns
 * before the lot list or the Success status is set.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using CalleNix;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System.Linq;
using Events = CalleNix.Events; using ErrorEventHandler = CalleNix.Events.ErrorEventHandler; using ErrorExceptionEventArgs = CalleNix.Events.ErrorExceptionEventArgs; using System.Web;

namespace CalleNix.Sites.ArtAndObject
{
    public class ArtAndObjectResultsEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Starts as an empty list, so Lots and HasLots still work when InternalInit stops early on
        /// inner errors.
        /// </summary>
        private IEnumerable<ArtAndObjectResultsLot> lots = new List<ArtAndObjectResultsLot>();

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.Url = crawlParam.Url;

            ArtAndObjectEvent event_details = new ArtAndObjectEvent();
            // Set before InternalInit, so the cap is already in place when the inner parse runs.
            event_details.MaxLotsCount = MaxLotsCount;
            event_details.InternalInit(crawlParam); 
            // When this returns true, this parser already carries the inner errors; stopping here
            // leaves the empty list in place.
            if (copy_errors_of(event_details))
                return;

            List<ArtAndObjectResultsLot> lots = new List<ArtAndObjectResultsLot>();

            foreach (ILot lot_res in event_details.Lots)
            {
                lots.Add(new ArtAndObjectResultsLot(lot_res.URL, lot_res.LotNum, lot_res.Realized, lot_res.Currency));
            }
            // The list is swapped in only after every lot has been converted.
            this.lots = lots;

            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<ILot> Lots
        {
            get
            {
                return lots.Cast<ILot>();
            }
        }

        public Boolean HasLots
        {
            get
            {
                // Enumerates the cast sequence on each read.
                return Lots.Count() > 0;
            }
        }

        public Int32 MaxLotsCount
        {
            get;
            set;
        }

        /// <summary>
        /// Handles event URLs only for Results crawls; detail crawls of the same pages are left to
        /// other parsers.
        /// </summary>
        public override Boolean CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && ArtAndObjectHelper.IsArtAndObjectEventPage(crawlParam);
        }

        public override String ToolName
        {
            get { return "ArtAndObject Event Results Crawling New Tool"; }
        }

    }
}
