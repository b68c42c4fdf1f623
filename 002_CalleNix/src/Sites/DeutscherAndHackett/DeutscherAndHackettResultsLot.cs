/*
 * Supplies a lot's result data, its number, realized price and currency, for results crawls. When
 * built through the four-argument constructor it already holds these and InternalInit only resets
 * the URL; otherwise InternalInit runs a full DeutscherAndHackettLot parse and copies that
 * parser's errors and three values.
 */
#region

using System;

using CalleNix.Helpers;
using CalleNix.Interfaces;

#endregion

namespace CalleNix.Sites.DeutscherAndHackett {
    public class DeutscherAndHackettResultsLot : ParserBase, ILot {

        /// <summary>
        /// Set only by the four-argument constructor; tells InternalInit no page fetch is needed.
        /// </summary>
        bool initialized_by_event = false;

        public DeutscherAndHackettResultsLot() {
        }

        /// <summary>
        /// Constructor for objects with only Url
        /// </summary>
        /// <param name="lot_url"></param>
        internal DeutscherAndHackettResultsLot(Uri lot_url) {

            URL = lot_url;
        }

        internal DeutscherAndHackettResultsLot(Uri lot_url, string lot_num, string realized, string currency) {

            initialized_by_event = true;

            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam) {

            URL = crawlParam.Url;

            if (!initialized_by_event) {
                var d_and_h_lot = new DeutscherAndHackettLot(URL, LotNum);


                d_and_h_lot.InternalInit(crawlParam);

                // Each error is re-created with its level and details so it shows on this object's
                // status.
                foreach (var ex in d_and_h_lot.Errors)
                    SetStatus(new ParseExeption(ex.Level, ex.ErrorDetails));

                LotNum = d_and_h_lot.LotNum;
                Realized = d_and_h_lot.Realized;
                // With no sold price on the page this is the estimate's currency, or null when
                // neither is present.
                Currency = d_and_h_lot.Currency;

            }

            // Recorded even when the detail parse stopped early for a missing lot number.
            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum {
            get; private set;
        }

        public virtual Uri URL {
            get; private set;
        }

        public virtual string Currency {
            get; private set;
        }

        public virtual string Realized {
            get; private set;
        }

        public virtual bool IsWithdrawn {
            get; private set;
        }

        #region ICrawler Members

        public override bool CanParseThisURL(SiteCrawlParams crawlParam) {
            return crawlParam.Type == CrawlType.Results && DeutscherAndHackettHelper.IsDeutscherAndHackettLotPage(crawlParam);
        }

        #endregion

        public override string ToolName {
            get { return "DeutscherAndHackett Single Result Lot Crawling Tool"; }
        }
    }
}
