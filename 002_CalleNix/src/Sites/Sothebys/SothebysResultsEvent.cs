using CalleNix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleNix.Sites.Sothebys
{
    public class SothebysResultsEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            // Loads the event through SothebysEvent, by GraphQL or by page according to the URL
            // flag, up to MaxLotsCount lots (0 means all). Only each lot's URL is kept; number,
            // price and currency are read later by each SothebysResultsLot. The event's errors are
            // copied here, and its failure ends this parse.
            SothebysEvent sothebys_lots_event = new SothebysEvent();
            sothebys_lots_event.MaxLotsCount = MaxLotsCount;

            if (SothebysHelper.is_url_use_graphql_param(crawlParam))
            {
                sothebys_lots_event.InternalInit_use_graphql(crawlParam);
            }
            else
            {
                sothebys_lots_event.InternalInit(crawlParam);
            }
            if (copy_errors_of(sothebys_lots_event))
                return;

            List<SothebysResultsLot> results = new List<SothebysResultsLot>();
            foreach (var lot in sothebys_lots_event.Lots) results.Add(new SothebysResultsLot(lot.URL));

            lots = results;

            SetStatus(ParseStatus.Success);
        }

        IEnumerable<SothebysResultsLot> lots = new List<SothebysResultsLot>();

        public IEnumerable<ILot> Lots
        {
            get { return lots.Cast<ILot>(); }
        }

        public bool HasLots
        {
            // Counts by enumerating the list built in InternalInit.
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            //http://www.sothebys.com/en/auctions/2014/impressionist-modern-art-day-sale-n09105/session.html
            //http://www.sothebys.com/en/auctions/ecatalogue/2014/fine-elegant-wines-n09067/lot.2.html
            if (crawlParam.Type != CrawlType.Results)
                return false;

            // A use_graphql=true flag accepts the URL whatever its host or path, save a lot page,
            // which the lot parser listed after this one takes.
            if (SothebysHelper.is_url_use_graphql_param(crawlParam))
            {
                return !SothebysHelper.IsSothebysLotPage(crawlParam);
            }

            return SothebysHelper.IsSothebysEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Sothebys Event Results Crawling New Tool"; }
        }
    }
}
