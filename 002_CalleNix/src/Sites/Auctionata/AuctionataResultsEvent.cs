using CalleNix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleNix.Sites.Auctionata
{
    /// <summary>
    /// Builds result lots from one event page parse, without loading each lot page.
    /// </summary>
    public class AuctionataResultsEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            var source = new AuctionataEvent();
            source.MaxLotsCount = MaxLotsCount;
            // Its errors are copied here, and an Error ends this parse before its Lots are read.
            source.InternalInit(crawlParam);
            if (copy_errors_of(source))
                return;

            var results_lots = new List<AuctionataResultsLot>();

            // The typed foreach casts each element, so anything other than an AuctionataLot throws
            // InvalidCastException.
            foreach (AuctionataLot lot in source.Lots)
            {
                // Currency is passed only when there is a realized price, so unsold lots carry no
                // currency.
                results_lots.Add(new AuctionataResultsLot(lot.URL, lot.lot_num_by_event, lot.realized_by_event, lot.realized_by_event != null ? lot.cur_by_event : null));
            }

            lots = results_lots;

            SetStatus(ParseStatus.Success);
        }

        IEnumerable<AuctionataResultsLot> lots = new List<AuctionataResultsLot>();
        public IEnumerable<ILot> Lots
        {
            get { return lots.Cast<ILot>(); }
        }

        /// <summary>
        /// Lots stays empty until InternalInit has filled it, and when the inner event ends in Error.
        /// </summary>
        public bool HasLots { get { return Lots.Count() > 0; } }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && AuctionataHelper.IsAuctionataEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Auctionata Event Results Crawling New Tool"; }
        }
    }
}
