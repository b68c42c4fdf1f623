using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Koller
{
    /// <summary>
    /// Reuses the KollerEvent listing crawl (up to MaxLotsCount lots, its messages copied here) and
    /// copies each lot's number, result and currency, so the results lots it builds do not fetch
    /// their own pages.
    /// </summary>
    public class KollerResultsEvent : ParserBase, Interfaces.IEvent
    {
        public Uri Url { get; set; }
        private IEnumerable<KollerResultsLot> lots = new List<KollerResultsLot>();

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            KollerEvent event_parser = new KollerEvent();
            event_parser.MaxLotsCount = MaxLotsCount;
            event_parser.InternalInit(crawlParam);
            if (copy_errors_of(event_parser))
                return;

            List<KollerResultsLot> lots_tmp = new List<KollerResultsLot>();
            foreach(KollerLot lot_tmp in event_parser.Lots)
                lots_tmp.Add(new KollerResultsLot(lot_tmp.URL, lot_tmp.lot_num_by_event, lot_tmp.lot_realized_by_event, lot_tmp.lot_currency_by_event));

            lots = lots_tmp;

            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        public bool HasLots { get { return Lots.Count() > 0; } }
        public int MaxLotsCount { get; set; }
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Results) && KollerHelper.IsEventPage(crawlParam);
        }
        public override string ToolName
        {
            get
            {
                return "Koller Event Results Crawling New Tool";
            }
        }
    }
}
