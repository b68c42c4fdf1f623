/*
 * Turns an event list into result lots by running PolyEvent on the same crawl parameters and
 * copying each lot's URL, lot number, realized price and currency into a PolyResultsLot. Errors
 * from the inner parse are carried over as described below, and the copied lots are published
 * through Lots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Poly
{
    public class PolyResultsEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Starts as an empty list, so Lots and HasLots can be read before a parse or after an
        /// early return.
        /// </summary>
        IEnumerable<PolyResultsLot> lots = new List<PolyResultsLot>();

        #region ParserBase methods
        public Uri Url { get; set; }
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {


            Url = crawlParam.Url;

            var event_parser = new PolyEvent();
            // Passing the limit on means the inner parser stops fetching pages once MaxLotsCount
            // lots are read.
            event_parser.MaxLotsCount = MaxLotsCount;
            // The inner parser's errors are copied, and an Error ends this parse.
            event_parser.InternalInit(crawlParam);
            if (copy_errors_of(event_parser))
                return;
            var _lots = new List<PolyResultsLot>();
            foreach (var item in event_parser.Lots)
            {
                // The four-argument constructor marks each lot as filled by the event, so its own
                // InternalInit later only records the URL and does not fetch the lot page.
                _lots.Add(new PolyResultsLot(item.URL, item.LotNum, item.Realized, item.Currency));
            }
            lots = _lots;
            SetStatus(ParseStatus.Success);
        }
        #endregion

        #region public props
        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        public bool HasLots { get { return Lots.Count() > 0; } }
        public int MaxLotsCount { get; set; }
        #endregion

        #region general methods
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && PolyHelper.IsPolyEventPage(crawlParam);
        }
        public override string ToolName
        {
            get { return "Poly Event Results Crawling New Tool"; }
        }
        #endregion
    }
}
