#region

using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

#endregion

namespace CalleNix.Sites.Forever
{
    public class ForeverResultsEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }

        #region ILot Members

        /// <summary>
        /// Parses the sale with ForeverEvent (up to MaxLotsCount lots, its messages copied here)
        /// and keeps only the URL, lot number, sold price and currency of each lot. Lots built this way are flagged, so their own InternalInit does
        /// not reload the lot page.
        /// </summary>
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            var event_parser = new ForeverEvent();
            event_parser.MaxLotsCount = MaxLotsCount;
            event_parser.InternalInit(crawlParam);
            if (copy_errors_of(event_parser))
                return;
            var relots = new List<ForeverResultsLot>();
            foreach (var lot in event_parser.Lots)
                relots.Add(new ForeverResultsLot(lot.URL, lot.LotNum, lot.Realized, lot.Currency));
            lots = relots;
            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<ILot> Lots
        {
            get { return lots.Cast<ILot>(); }
        }

        public bool HasLots
        {
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount { get; set; }

        private IEnumerable<ForeverResultsLot> lots = new List<ForeverResultsLot>();

        #endregion

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results
                   && ForeverHelper.IsForeverEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Forever Event Results Crawling New Tool"; }
        }
    }
}
