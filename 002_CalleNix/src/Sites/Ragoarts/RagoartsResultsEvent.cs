using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Ragoarts
{
    /// <summary>
    /// Builds result lots from the event listing. Each lot's price is read from the listing,
    /// falling back to that lot's own page.
    /// </summary>
    public class RagoartsResultsEvent : ParserBase, IEvent
    {
        private IEnumerable<RagoartsResultsLot> lots = new List<RagoartsResultsLot>();

        #region IEvent members

        public Uri Url { get; set; }

        #endregion

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // Step 1. Store the url.
            Url = crawlParam.Url;

            // Step 2. Create the event
            RagoartsEvent crawledEvent = new RagoartsEvent();
            // The inner event rewrites crawlParam.Url to page=1. Url was stored first, so it keeps
            // the caller's query.
            crawledEvent.MaxLotsCount = MaxLotsCount;
            crawledEvent.InternalInit( crawlParam );
            foreach ( ParseExeption err in crawledEvent.Errors )
                SetStatus( new ParseExeption( err.Level, err.ErrorDetails ) );
            if ( crawledEvent.Status == ParseStatus.Error )
                return;
            
            // Step 3. Parse the results
            List<RagoartsResultsLot> results_lots 
                = new List<RagoartsResultsLot>();

            foreach ( RagoartsLot lot in crawledEvent.Lots )
            {
                // try to parse the price and the currency from the event page.
                // see if the lot is unsold first.
                HtmlDocument result_doc = new HtmlDocument();
                // The realized text is an HTML fragment. Loaded alone, its spans sit at the
                // document root, which the absolute XPaths below rely on. A lot listed without a
                // Sale Price line has none, and goes to its lot page below.
                result_doc.LoadHtml( lot.realized_str_from_event ?? "" );

                // Is Unsold?
                HtmlNode unsold_el = result_doc.DocumentNode.SelectSingleNode( "/span[text()='Unsold']" );
                // An Unsold lot gets null price and currency and never triggers a page crawl.
                if ( unsold_el != null )
                {
                    results_lots.Add(
                        new RagoartsResultsLot(
                            lot.URL,
                            lot.lot_num_from_event,
                            null,
                            null
                        )
                    );
                    continue;
                }

                // The price is taken from the last nested span only.
                HtmlNode realizednode = result_doc.DocumentNode.SelectSingleNode( "/span/span[last()]" );
                if ( realizednode != null )
                {
                    // "USD 12,500" gives currency "USD" and price "12,500". The currency group is
                    // greedy and swallows the spaces before the digits, hence the Trim. Commas are
                    // kept.
                    Match real_m = Regex.Match(
                        realizednode.InnerText,
                        @"(?<currency>[^\d]+)\s*(?<price>[\d,]+)\s*$"
                    );
                    if ( real_m.Success )
                    {

                        results_lots.Add(
                            new RagoartsResultsLot(
                                lot.URL,
                                lot.lot_num_from_event,
                                real_m.Groups["price"].Value.Trim(),
                                real_m.Groups["currency"].Value.Trim()
                            )
                        );
                        continue;
                    }
                }

                // One warning is recorded per lot that needs its own page. The event still ends as
                // Success.
                SetStatus(
                    new ParseExeption(
                        ExeptionLevel.Warning,
                        "Failed to parse realized_str_from_event. Crawling the Lot Page."
                    )
                );

                // if the price string is not cool, crawl the lot page.
                SiteCrawlParams lot_crawlParams = new SiteCrawlParams();
                // Only the URL is set; the crawl type keeps its default.
                lot_crawlParams.Url = lot.URL;

                // crawl the lot from page.
                lot.InternalInit( lot_crawlParams );

                // Here LotNum comes from the lot page, not the listing.
                results_lots.Add(
                    new RagoartsResultsLot(
                        lot.URL,
                        lot.LotNum,
                        lot.Realized,
                        lot.Currency
                    )
                );
            }

            // Holds every listed lot: unsold, priced from the listing, or priced from its page.
            lots = results_lots;
            SetStatus( ParseStatus.Success );
        }

        /// <summary>
        /// Empty before InternalInit and after an Error.
        /// </summary>
        public IEnumerable<ILot> Lots
        { 
            get
            {
                return from lot in lots select (ILot)lot; 
            }
        }

        public bool HasLots
        {
            get
            {
                return Lots.Count() > 0;
            }
        }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && RagoartsHelper.IsRagoartsEventPage( crawlParam );
        }

        public override string ToolName
        {
            get { return "Ragoarts Event Results Crawling New Tool"; }
        }
    }
}
