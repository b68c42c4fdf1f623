/*
 * Crawls one Bonhams auction's lot list through the site's JSON lots API, page by page, and wraps
 * each lot token in a BonhamsLot. InternalInit takes the numeric event id from the URL path and
 * asks for pages of 50 lots sorted by lot number, retrying each page fetch. It stops when a page
 * comes back empty, when the MaxLotsCount cap is reached, or when the count reaches the API's
 * total_lots. Repeated lot numbers are skipped with a warning. The list is published to Lots, and
 * Success is set, only after the final count check passes; every error path returns before lots is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;
using System.Collections;
using CalleNix.Sites.Bonhams.DO;
using Newtonsoft.Json.Linq;
using CalleNix.Helpers;
using Newtonsoft.Json;
using System.Threading;
using CalleNix.Events;

namespace CalleNix.Sites.Bonhams
{
    public class BonhamsEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Assigned only at the end of a successful InternalInit; Lots and HasLots read it.
        /// </summary>
        IEnumerable<BonhamsLot> lots;

        internal BonhamsEvent() { }

        public Uri Url { get; set; }

        internal override void InternalInit(CalleNix.Interfaces.SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            // For example, the path "/auctions/12345/" gives "12345". The digits must be followed
            // by a slash or the end of the path.
            var eventId = RegexHelper.GetValue(@"\/auctions\/(?<event_id>\d+)(\/|$)", Url.AbsolutePath, "event_id");

            if (eventId == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to retrieve event_id."));
                return;
            }

            // Holds the total_lots reported by the first page; null means it has not been read
            // yet.
            int? nLots = null;

            List<BonhamsLot> lot_list = new List<BonhamsLot>();
            bool abort_flag = false;
            // Lot numbers seen so far on any page, used as keys only, so a number that repeats
            // across pages is caught.
            Hashtable lot_found = new Hashtable();

            // Counts every lot token processed, ignored duplicates included; both the cap and the
            // total_lots check compare against it.
            int n_lots = 0;
            // The loop has no page limit; it ends only through abort_flag or an early return on
            // error.
            for (int page = 1; !abort_flag; page++)
            {
                var url = new Uri(string.Format("http://www.bonhams.com/api/v1/lots/{0}/?category=list&length={1}&minimal=false&page={2}&sort_type=lot_number_asc", eventId, 50, page));
                string eventJsonStr = null;
                // Makes up to five attempts. Any exception waits two seconds and tries again, and
                // a response breaks out. If all five fail, eventJsonStr stays null.
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        eventJsonStr = Extentions.GetHttpResponse(Extentions.CreateRequest(url)).Response;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(2000);
                        continue;
                    }
                    break;
                }

                if (eventJsonStr == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "failed to load Json (after 4 retries)."));
                    return;
                }

                EventDO eventContent = Extentions.JsonToObject<EventDO>(eventJsonStr);

                // total_lots is read once, from page 1, and a value below 1 aborts the crawl.
                if (nLots == null)
                {
                    nLots = Convert.ToInt32(eventContent.total_lots);
                    if (nLots < 1)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "invalid total_lots value. Aborting."));
                        return;
                    }
                }

                // An empty page means the API has no more lots.
                if (eventContent.lots.Length == 0)
                {
                    abort_flag = true;
                    break;
                }

                foreach (JToken lot in eventContent.lots)
                {
                    LotDO lotContent = JsonConvert.DeserializeObject<LotDO>(lot.ToString());

                    n_lots++;
                    var lot_num = lotContent.iSaleLotNo;
                    bool ignore_lot = false;
                    // A repeated number still counts in n_lots but is not added to the list.
                    if (lot_found.Contains(lot_num))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("Multiple lot_num ({0}), Ignoring reoccurrence.", lot_num)));
                        ignore_lot = true;
                    }
                    else
                        lot_found.Add(lot_num, null);

                    if( ! ignore_lot )
                        lot_list.Add(new BonhamsLot(crawlParam, lot));
                    // && binds tighter than ||. With a cap, the loop stops once n_lots reaches it.
                    // Without one (0), it stops once n_lots equals total_lots. Example: cap 0 and
                    // total 120 gives pages of 50 and 50, then the 20th lot of page 3 makes 120,
                    // so page 4 is never requested.
                    if (MaxLotsCount != 0 && n_lots >= MaxLotsCount || MaxLotsCount == 0 && nLots == n_lots) { abort_flag = true; break; }
                }
            }

            // Applies only when uncapped. It catches an empty page arriving early, for example
            // after 100 lots of a promised 120.
            if (MaxLotsCount == 0 && nLots != n_lots)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "total_lots != n_lots"));
                return;
            }

            lots = lot_list;
            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<CalleNix.Interfaces.ILot> Lots
        {
            get { return lots.Cast<ILot>(); }
        }

        public bool HasLots
        {
            // Enumerates the whole Lots sequence to test for any element.
            get { return Lots.Count() > 0; }
        }

        /// <summary>
        /// 0 means no cap.
        /// </summary>
        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details
                && _CanParseThisURL(crawlParam.Url);
        }

        /// <summary>
        /// The host match ignores case. The path must be "/auctions/" plus digits, with an optional
        /// trailing slash. BonhamsResultsEvent uses the same test.
        /// </summary>
        public static bool _CanParseThisURL(Uri URL)
        {
            return URL.Host.ToLower() == "www.bonhams.com"
                    && RegexHelper.IsMatch(URL.AbsolutePath, @"/auctions/\d+[/]?$");
        }

        public override string ToolName
        {
            get { return "Bonhams Event Crawling New Tool"; }
        }
    }
}
