/*
 * Adapts the site's catalogue crawlers for results crawls. The event tool runs the site's event
 * crawler and turns each lot it found into a results lot. Each such lot holds only its URL, lot
 * number, and the realized price and currency split from the event listing. A results lot built
 * that way fetches nothing when initialized. One built for a direct lot URL runs the site's lot
 * crawler instead and copies that crawler's fields and errors. Each CanParseThisURL accepts only
 * Results crawls of the page kind the helper recognises.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CalleNix.Sites.LeonardJoel
{
    public class LeonardJoelResultsEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Starts as an empty list, so Lots and HasLots return nothing rather than fail when the
        /// inner crawl ends with an error.
        /// </summary>
        private IEnumerable<LeonardJoelResultsLot> lots = new List<LeonardJoelResultsLot>();
        public Uri Url { get; set; }
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            LeonardJoelEvent event_crawler = new LeonardJoelEvent();
            {
                // The inner crawl's errors are copied, and its Error status ends this event.
                event_crawler.MaxLotsCount = MaxLotsCount;
                // The lot limit is handed over before this call so the inner crawl runs with it.
                event_crawler.InternalInit(crawlParam);
                if (copy_errors_of(event_crawler))
                    return;
                {
                    var lots_ = new List<LeonardJoelResultsLot>();
                    foreach (LeonardJoelLot lot_ in event_crawler.Lots)
                    {
                        string realized, currency;
                        // Splits the realized text captured from the event listing into currency
                        // and amount through the out parameters.
                        LeonardJoelLot.get_realized(lot_.realized_from_event, out currency, out realized, false);
                        lots_.Add(new LeonardJoelResultsLot(lot_.URL, lot_.lot_num_from_event, realized, currency));
                    }
                    lots = lots_;
                    SetStatus(ParseStatus.Success);
                }
            }
        }

        public IEnumerable<ILot> Lots => lots.Cast<ILot>();

        public bool HasLots => Lots.Count() != 0;

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && LeonardJoelHelper.IsLeonardJoelEventPage(crawlParam);
        }

        public override string ToolName => "LeonardJoel Event Results Crawling New Tool";
    }

    public class LeonardJoelResultsLot : ParserBase, ILot
    {
        public LeonardJoelResultsLot() { }
        internal LeonardJoelResultsLot(Uri lot_url) => URL = lot_url;
        /// <summary>
        /// Sets initialized_by_event so InternalInit fetches nothing and only reports Success with
        /// these values.
        /// </summary>
        internal LeonardJoelResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }
        private bool initialized_by_event = false;
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // The URL from the crawl parameters replaces any URL given to a constructor.
            URL = crawlParam.Url;
            if (!initialized_by_event)
            {
                var lot = new LeonardJoelLot(URL);
                lot.InternalInit(crawlParam);
                // Each inner error is raised again here with its own level and details.
                foreach (var currError in lot.Errors)
                {
                    SetStatus(new ParseExeption(currError.Level, currError.ErrorDetails));
                }
                LotNum = lot.LotNum;
                Realized = lot.Realized;
                Currency = lot.Currency;
                // An inner Error stays this lot's status.
                if (lot.Status == ParseStatus.Error)
                    return;
            }
            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && LeonardJoelHelper.IsLeonardJoelLotPage(crawlParam);
        }

        public override string ToolName => "LeonardJoel Single Result Lot Crawling Tool";
    }
}
