/*
 * Builds Christies sale results by running ChristiesEvent over the same URL. Each of its lots then
 * becomes a ChristiesResultsLot carrying the URL, the lot number, the withdrawn flag and the
 * realized text split into currency and amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;
using CalleNix.Sites.Christies;

namespace CalleNix.Sites.Auctionata
{
    public class ChristiesResultsEvent : ParserBase, IEvent
    {
        //from_event variable
        IEnumerable<ChristiesResultsLot> lots = new List<ChristiesResultsLot>();







        #region IEvent Members

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
                        
            var original_event = new ChristiesEvent();
            // The sale is parsed fully first. Its errors are copied to this parser, and an Error
            // ends this parse.
            original_event.InternalInit(crawlParam);
            if (copy_errors_of(original_event))
                return;

            var lots_list = new List<ChristiesResultsLot>();
            // The foreach casts every lot to ChristiesLot, so a lot of any other type would throw
            // InvalidCastException.
            foreach (ChristiesLot l in original_event.Lots)
            {
                string cur = null;
                string realized = null;
                // A missing realized text, or one that ChristiesEvent.match_price_val does not
                // match, leaves currency and realized null; the lot is still added.
                if (l.from_event_lot_realized != null)
                {
                    var match = ChristiesEvent.match_price_val(l.from_event_lot_realized);
                    if (match.Success)
                    {
                        cur = match.Groups["cur"].Value;
                        realized = match.Groups["price"].Value.Trim();
                    }
                }
                var res = new ChristiesResultsLot(l.URL, l.LotNum, realized, cur, l.from_event_lot_isWithdrawn);
                lots_list.Add(res);
            }
            lots = lots_list;
            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<ILot> Lots
        {
            get { return from l in lots select (ILot)l; }
        }

        public bool HasLots
        {
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Accepts the URLs that ChristiesEvent accepts, but only for Results crawls.
            return crawlParam.Type == CrawlType.Results && ChristiesEvent._CanParseThisURL(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Christies Event Results Crawling New Tool";
            }
        }
        #endregion
    }
}
