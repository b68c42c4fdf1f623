/*
 * Represents one ArtAndObject lot in a results crawl, holding only lot number, realized price and
 * currency. An instance is built either by ArtAndObjectResultsEvent with those values already
 * filled in, or with just a URL, in which case InternalInit runs an ArtAndObjectLot details parse
 * and copies its values and errors across. Either way InternalInit ends by setting Success, so
 * errors copied from the details parse are recorded alongside a successful status rather than
 * stopping it.
 */
using System;
using HtmlAgilityPack;
using CalleNix;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System.Web;

namespace CalleNix.Sites.ArtAndObject
{
    public class ArtAndObjectResultsLot : ParserBase, ILot
    {
        /// <summary>
        /// True only when the event constructor supplied the values; it tells InternalInit to skip
        /// the details fetch.
        /// </summary>
        private Boolean initialized_by_event = false;

        public ArtAndObjectResultsLot() { }

        internal ArtAndObjectResultsLot(Uri lot_url)
        {
            this.URL = lot_url;
        }

        internal ArtAndObjectResultsLot(Uri lot_url, String lot_num, String realized, String currency)
        {
            // Marks the values as already known, so a later InternalInit keeps them and fetches
            // nothing.
            this.initialized_by_event = true;
            this.URL = lot_url;
            this.LotNum = lot_num;
            this.Realized = realized;
            this.Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // The URL is always replaced by the crawl URL, even for lots that the event built.
            this.URL = crawlParam.Url;

            if (!this.initialized_by_event)
            {
                // The details parser is run as a Details crawl on the same URL, and only three of
                // its fields are copied back.
                ArtAndObjectLot details = new ArtAndObjectLot(this.URL, CrawlType.Details);
                details.InternalInit(crawlParam);
                foreach (ParseExeption error in details.Errors)
                {
                    // Each error is rebuilt with its level and text and recorded on this parser,
                    // so callers see the details parse's problems here.
                    SetStatus(new ParseExeption(error.Level, error.ErrorDetails));
                }
                this.LotNum = details.LotNum;
                this.Realized = details.Realized;
                this.Currency = details.Currency;
            }

            // Reached on both paths, including after errors were copied above.
            SetStatus(ParseStatus.Success);
        }

        #region ILot Membres

        public virtual String LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual String Currency { get; private set; }
        public virtual String Realized { get; private set; }
        /// <summary>
        /// No shown code assigns this, so it keeps its default of false.
        /// </summary>
        public virtual Boolean IsWithdrawn { get; private set; }

        #endregion

        public override Boolean CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Accepts only Results crawls of a lot URL, one that carries the #large/N fragment.
            return crawlParam.Type == CrawlType.Results && ArtAndObjectHelper.IsArtAndObjectLotPage(crawlParam);
        }

        public override String ToolName
        {
            get { return "ArtAndObject Single Result Lot Crawling Tool"; }
        }
    }
}
