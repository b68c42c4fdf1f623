using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Seoul
{
    /// <summary>
    /// Results crawl for a sale. It runs SeoulEvent on the same URL and keeps only the URL, lot
    /// number, realized price and currency of each lot.
    /// </summary>
    public class SeoulResultsEvent : ParserBase, IEvent
    {
        private IEnumerable<SeoulResultsLot> lots = new List<SeoulResultsLot>();

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            SeoulEvent event_parser = new SeoulEvent();
            event_parser.MaxLotsCount = MaxLotsCount;
            event_parser.InternalInit(crawlParam);
            if (copy_errors_of(event_parser))
                return;

            List<SeoulResultsLot> lots_list = new List<SeoulResultsLot>();
            foreach (ILot lot in event_parser.Lots)
                lots_list.Add(new SeoulResultsLot(lot.URL, lot.LotNum, lot.Realized, lot.Currency));
            lots = lots_list;

            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        public bool HasLots { get { return Lots.Count() > 0; } }
        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && SeoulHelper.IsSeoulEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Seoul Event Results Crawling New Tool"; }
        }
    }
}
