/*
 * Builds the results view of an event page. It runs the regular QuittenbaumEvent parser on the
 * same crawl parameters, then copies each lot's URL, lot number, realized price and currency into
 * a QuittenbaumResultsLot built through its event constructor. It is chosen only for Results
 * crawls on pages that QuittenbaumHelper accepts as event pages.
 */
using System;
using CalleNix.Interfaces;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Helpers;
using HtmlAgilityPack;

namespace CalleNix.Sites.Quittenbaum
{
    public class QuittenbaumResultsEvent : ParserBase, IEvent
    {
        private IEnumerable<QuittenbaumResultsLot> lots = new List<QuittenbaumResultsLot>();

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            QuittenbaumEvent event_parser = new QuittenbaumEvent();
            // The limit is set before InternalInit so that the inner parser already has it when it
            // runs.
            event_parser.MaxLotsCount = MaxLotsCount;
            event_parser.InternalInit(crawlParam);
            // When copy_errors_of returns true, initialization stops before Success is set and
            // lots keeps its earlier value.
            if (copy_errors_of(event_parser))
                return;
            var result_lots = new List<QuittenbaumResultsLot>();
            foreach (ILot l in event_parser.Lots)
                result_lots.Add(new QuittenbaumResultsLot(l.URL, l.LotNum, l.Realized, l.Currency));
            lots = result_lots;

            SetStatus(ParseStatus.Success);
        }

        #region IEvent Members

        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        /// <summary>
        /// Counts the lots through the Cast on each read, so nothing is cached.
        /// </summary>
        public bool HasLots { get { return Lots.Count() > 0; } }
        public int MaxLotsCount { get; set; }

        #endregion

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && QuittenbaumHelper.IsQuittenbaumEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Quittenbaum Event Results Crawling New Tool"; }
        }
    }
}
