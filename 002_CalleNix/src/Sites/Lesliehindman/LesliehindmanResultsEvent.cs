using HtmlAgilityPack;
using CalleNix.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;


namespace CalleNix.Sites.Lesliehindman
{
    /// <summary>
    /// Results view of a sale. It runs the full LesliehindmanEvent parse (up to MaxLotsCount lots,
    /// its messages copied here) and keeps only each lot's URL, number, hammer price and currency. The lots are built through the event constructor, so
    /// their own init makes no request.
    /// </summary>
    public class LesliehindmanResultsEvent : ParserBase, IEvent
    {

        public Uri Url { get; set; }



        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            var evt = new LesliehindmanEvent();
            evt.MaxLotsCount = MaxLotsCount;
            evt.InternalInit(crawlParam);
            if (copy_errors_of(evt))
                return;

            var _lots = new List<LesliehindmanResultsLot>();
            foreach (var lot in evt.Lots)
                _lots.Add(new LesliehindmanResultsLot(lot.URL, lot.LotNum, lot.Realized, lot.Currency));

            lots = _lots;


            SetStatus(ParseStatus.Success);
        }


        private IEnumerable<LesliehindmanResultsLot> lots = new List<LesliehindmanResultsLot>();
        public IEnumerable<ILot> Lots
        {
            get{ return lots.Cast<ILot>(); }
        }
        public bool HasLots { get { return Lots.Count() > 0; } }
        public int MaxLotsCount { get; set; }


        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && LesliehindmanHelper.IsLesliehindmanEventResultPage(crawlParam);
        }
        public override string ToolName { get { return "Lesliehindman Event Results Crawling New Tool"; } }
    }
}
