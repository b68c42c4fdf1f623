/*
 * Koller result lot that is filled in one of two ways. KollerResultsEvent passes the lot number,
 * realized price and currency through the four-argument constructor, and InternalInit then only
 * sets URL and reports success. Otherwise InternalInit crawls the page with a KollerLot, carries
 * over its errors and copies its number, result, currency and withdrawn flag.
 */
using CalleNix.Interfaces;
using System;
namespace CalleNix.Sites.Koller
{
    public class KollerResultsLot : ParserBase, ILot
    {
        /// <summary>
        /// Set only by the four-argument constructor; it decides whether InternalInit fetches the
        /// lot page.
        /// </summary>
        private bool initialized_by_event = false;

        #region Interface ILot

        /// <summary>
        /// Number of Lot
        /// <para>May be empty string. Lot number string format can be: ('29'|'002'|'24-44')</para>
        /// <para>Required: YES</para>
        /// </summary>
        public virtual string LotNum { get; private set; }

        /// <summary>
        /// URL of Lot on the parsed site.
        /// <para>Required: YES</para>
        /// </summary>
        public virtual Uri URL { get; private set; }

        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }

        #endregion

        #region Object Methods

        public KollerResultsLot()
        { }

        internal KollerResultsLot(Uri lot_url)
        {
            URL = lot_url;
        }
        internal KollerResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            // Listing values count as final, so InternalInit skips the page fetch; IsWithdrawn
            // stays false on this path.
            initialized_by_event = true;

            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // Overwrites the constructor URL on both paths.
            URL = crawlParam.Url;

            if (!initialized_by_event)
            {
                KollerLot lot = new KollerLot(URL);
                lot.InternalInit(crawlParam);

                // Each error is re-created with the same level and text, so it appears in this
                // parser's own status before Success is set.
                foreach (ParseExeption pe in lot.Errors)
                    SetStatus(new ParseExeption(pe.Level, pe.ErrorDetails));

                LotNum = lot.LotNum;
                Realized = lot.Realized;
                Currency = lot.Currency;
                IsWithdrawn = lot.IsWithdrawn;
            }

            SetStatus(ParseStatus.Success);
        }

        #endregion

        #region Overriden Methods

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && KollerHelper.IsLotPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Koller Single Result Lot Crawling Tool";
            }
        }

        #endregion
    }
}
