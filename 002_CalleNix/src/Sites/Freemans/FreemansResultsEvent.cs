/*
 * Builds a results-type event by running the details event parser over the same crawl parameters
 * and wrapping each lot URL it finds in a results lot. The wrapped lots carry only their URL; each
 * one loads its lot page later through its own InternalInit. MaxLotsCount is handed to the inner
 * parser before it runs, so the same limit caps the lots here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Sites.Christies;


namespace CalleNix.Sites.Freemans
{
    public class FreemansResultsEvent : ParserBase, IEvent
    {
        private IEnumerable<FreemansResultsLot> lots = new List<FreemansResultsLot>();

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            FreemansEvent ev = new FreemansEvent();
            ev.MaxLotsCount = MaxLotsCount;
            // The inner event's errors are carried over, and an Error ends this parse.
            ev.InternalInit(crawlParam);
            if (copy_errors_of(ev))
                return;

            var event_lots = new List<FreemansResultsLot>();
            foreach (var li in ev.Lots)
                event_lots.Add(new FreemansResultsLot(li.URL));
            lots = event_lots;

            SetStatus(ParseStatus.Success);
        }

        #region IEvent Members
        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        public bool HasLots { get { return Lots.Count() > 0; } }
        public int MaxLotsCount { get; set; } 
        #endregion

        #region IParser Members
        /// <summary>
        /// Claims only results crawls whose URL passes the event-page test.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Results && FreemansHelper.IsFreemansEventPage(crawlParam));
        }

        public override string ToolName
        {
            get { return "Freemans Event Results Crawling New Tool"; }
        } 
        #endregion 
    }
}
