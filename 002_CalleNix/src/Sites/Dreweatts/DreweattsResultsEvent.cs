using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;
using CalleNix.Helpers;
using System.Web;

namespace CalleNix.Sites.Dreweatts
{
    /// <summary>
    /// Runs a DreweattsEvent crawl (up to MaxLotsCount lots, its messages copied here) and copies
    /// each lot's URL, number, realized price and currency into DreweattsResultsLot objects. Those count as initialized by the event and fetch
    /// no page of their own.
    /// </summary>
    public class DreweattsResultsEvent : ParserBase, IEvent
    {
        public DreweattsResultsEvent() { }

        IEnumerable<DreweattsResultsLot> lots = new List<DreweattsResultsLot>();

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            var lots = new List<DreweattsResultsLot>();

            var dre_event = new DreweattsEvent();
            dre_event.MaxLotsCount = MaxLotsCount;
            dre_event.InternalInit(crawlParam);
            if (copy_errors_of(dre_event))
                return;

            foreach (var lot in dre_event.Lots)
                lots.Add(new DreweattsResultsLot(lot.URL, lot.LotNum, lot.Realized, lot.Currency));

            this.lots = lots;

            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<ILot> Lots
        {
            get { return lots.Cast<ILot>(); }
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && DreweattsHelper.IsDreweattsEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Dreweatts Event Results Crawling New Tool"; }
        }


        public bool HasLots
        {
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount { get; set; }
    }
}
