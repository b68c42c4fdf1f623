/*  
    Example URLs:  http://www.kettererkunst.com/searchform.php?ano=346     http://www.kettererkunst.com/result.php?ano=346&shw=1  
        
    http://www.kettererkunst.com/result.php?ano=346&shw=1&seite=2
        
    For selecting lots, there is a checkbox and the link  http://www.kettererkunst.com/result.php#
*/

using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.KettererKunst
{
    /// <summary>
    /// Builds result lots from the event listing alone (up to MaxLotsCount lots, the event's
    /// messages copied here), taking each lot's sale price from the listing text. Lot pages are not
    /// fetched.
    /// </summary>
    public class KettererKunstResultsEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }
        private IEnumerable<KettererKunstResultsLot> lots = new List<KettererKunstResultsLot>();

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            var init_event = new KettererKunstEvent();
            init_event.MaxLotsCount = MaxLotsCount;
            init_event.InternalInit(crawlParam);
            if (copy_errors_of(init_event))
                return;

            var tmp = new List<KettererKunstResultsLot>();

            foreach (ILot l in init_event.Lots)
            {
                KettererKunstLot lot = (KettererKunstLot)l;

                // When the listing text does not match, realized and currency stay null.
                var match = KettererKunstLot.match_realized(lot.realized_txt_by_event ?? "", "");
                string currency = null;
                string realized = null;
                if (match.Success)
                {
                    KettererKunstLot.set_realized(match, out currency, out realized);
                }
                tmp.Add(new KettererKunstResultsLot(l.URL, lot.lot_num_by_event, currency, realized));
            }

            lots = tmp;
            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<ILot> Lots
        {
            get { return lots.Cast<ILot>(); }
        }

        /// <summary>
        /// False until InternalInit has filled lots.
        /// </summary>
        public bool HasLots { get { return Lots.Count() > 0; } }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && KettererKunstHelper.IsKettererKunstEventPage(crawlParam);
        }

        public override string ToolName { get { return "KettererKunst Event Results Crawling New Tool"; } }
    }
}
