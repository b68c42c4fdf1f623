/*
 * Holds one Ragoarts sale result (lot number, URL, realized price, currency and withdrawn flag)
 * and fills it in one of two ways. The four-argument constructor takes values already read from an
 * event page, so InternalInit only reports success. Otherwise InternalInit crawls the lot page
 * through a RagoartsLot and copies its fields, errors and status.
 */
using System;
using HtmlAgilityPack;

using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Ragoarts
{
    public class RagoartsResultsLot : ParserBase, ILot
    {
        /// <summary>
        /// Set only by the four-argument constructor; it decides whether InternalInit must fetch
        /// the lot page.
        /// </summary>
        private bool initialized_by_event = false;

        public RagoartsResultsLot()
            : base()
        {
        }

        internal RagoartsResultsLot(
            Uri lot_url
            )
        {
            this.URL = lot_url;
        }

        internal RagoartsResultsLot(
            Uri lot_url,
            string lot_num,
            string realized,
            string currency
            )
        {
            this.initialized_by_event = true;
            this.URL = lot_url;
            this.LotNum = lot_num;
            this.Realized = realized;
            this.Currency = currency;
        }

        internal override void InternalInit( SiteCrawlParams crawlParam )
        {
            // The URL from crawlParam replaces any URL given to a constructor, in both branches.
            this.URL = crawlParam.Url;

            if ( !this.initialized_by_event )
            {
                RagoartsLot lot = new RagoartsLot( this.URL);
                lot.InternalInit( crawlParam );

                // Each child error is copied as a new ParseExeption with the same level and
                // details, so callers see them on this object.
                foreach ( ParseExeption e in lot.Errors )
                {
                    SetStatus( new ParseExeption( e.Level, e.ErrorDetails ) );
                }

                this.LotNum = lot.LotNum;
                this.Realized = lot.Realized;
                this.Currency = lot.Currency;
                this.IsWithdrawn = lot.IsWithdrawn;

                SetStatus(lot.Status);
            }
            else
                SetStatus( ParseStatus.Success );
        }

        #region ILot members

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }

        #endregion


        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && RagoartsHelper.IsRagoartsLotPage( crawlParam );
        }

        public override string ToolName
        {
            get { return "Ragoarts Single Result Lot Crawling Tool"; }
        }
    }
}
