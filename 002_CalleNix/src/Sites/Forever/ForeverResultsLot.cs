/*
 * Holds the result of one Forever lot: lot number, sold price and currency. A results event builds
 * it through the four-argument constructor and flags it, so InternalInit only records the URL and
 * reports success. Otherwise it starts from a bare URL, and InternalInit runs a ForeverLot parse
 * on the page, turns each ForeverLot error into this lot's status and copies the three values
 * across.
 */
#region

using System;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

#endregion

namespace CalleNix.Sites.Forever
{
    public class ForeverResultsLot : ParserBase, ILot
    {
        #region ILot Members

        public ForeverResultsLot()
        {
        }

        internal ForeverResultsLot(Uri lot_url)
        {
            URL = lot_url;
        }

        internal ForeverResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        /// <summary>
        /// Set only by the four-argument constructor; it decides whether InternalInit fetches and
        /// parses the lot page.
        /// </summary>
        private bool initialized_by_event = false;

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;

            if (!initialized_by_event)
            {
                var fol = new ForeverLot(URL);
                fol.InternalInit(crawlParam);
                foreach (var er in fol.Errors)
                {
                    SetStatus(new ParseExeption(er.Level, er.ErrorDetails));
                }
                LotNum = fol.LotNum;
                Realized = fol.Realized;
                Currency = fol.Currency;
            }
            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum { get; private set; }

        public virtual Uri URL { get; private set; }

        public virtual string Currency { get; private set; }

        public virtual string Realized { get; private set; }

        public virtual bool IsWithdrawn { get; private set; }

        #endregion

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results
                   && ForeverHelper.IsForeverLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Forever Single Result Lot Crawling Tool"; }
        }
    }
}
