/*
 * Holds one Auctionata result lot: its number, URL, realized price and currency. When the event
 * results parser builds it with the four-argument constructor, those values are already set, and
 * InternalInit only replaces URL and marks success. Otherwise InternalInit parses the lot page
 * with AuctionataLot, copies each of that parser's errors at the same level, then takes its lot
 * number, realized price and currency.
 */
using System;
using System.Linq;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Auctionata
{
    public class AuctionataResultsLot : ParserBase, ILot
    {
        bool initialized_by_event = false;

        public AuctionataResultsLot() { }
        internal AuctionataResultsLot(Uri lot_url) { this.URL = lot_url; }

        internal AuctionataResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            // This flag makes InternalInit skip the lot page, so the values passed in here are the
            // ones kept.
            initialized_by_event = true;

            URL = lot_url;
            LotNum = lot_num;

            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // The URL comes from the crawl parameters in both paths, so it replaces any URL given
            // to a constructor.
            URL = crawlParam.Url;

            // Extract Info from lot Level
            //-------------------------------
            if (!initialized_by_event)
            {
                var lot = new AuctionataLot(URL);
                lot.InternalInit(crawlParam);

                foreach(var err in lot.Errors)
                {
                    SetStatus(new ParseExeption(err.Level, err.ErrorDetails));
                }

                LotNum = lot.LotNum;

                Realized = lot.Realized;
                Currency = lot.Currency;
            }

            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        /// <summary>
        /// Nothing in this class assigns IsWithdrawn, so it keeps its default of false.
        /// </summary>
        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && AuctionataHelper.IsAuctionataLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Auctionata Single Result Lot Crawling Tool"; }
        }
    }
}
