/*
 * Holds one Artcurial result lot: URL, lot number, realized price and currency. A lot made from a
 * URL alone fills these in InternalInit by running ArtcurialLot over the same crawl parameters. A
 * lot made with all four values skips that parse and keeps them.
 */
using System;
using System.Linq;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Artcurial
{
    public class ArtcurialResultsLot : ParserBase, ILot
    {
        //if true, houses has the full search results in one page, so most info has already been grabbed from Event
        bool initialized_by_event = false;

        public ArtcurialResultsLot() { }

        internal ArtcurialResultsLot(Uri lot_url)
        {
            URL = lot_url;
        }

        internal ArtcurialResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            this.initialized_by_event = true;

            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;            
            Currency = currency;
        }




        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // The crawl URL replaces whatever URL the constructor stored, in both cases.
            this.URL = crawlParam.Url;

            if (!initialized_by_event)
            {
                var original_lot = new ArtcurialLot(this.URL);
                original_lot.InternalInit(crawlParam);

                // Each error of the lot parser is raised again here with its level and details.
                // The values are still copied and the parse still ends in Success, since nothing
                // here returns early.
                foreach (var e in original_lot.Errors)
                    SetStatus(new ParseExeption(e.Level, e.ErrorDetails));
                LotNum = original_lot.LotNum;
                Realized = original_lot.Realized;
                Currency = original_lot.Currency;
            }

            SetStatus(ParseStatus.Success);
        }





        
#region ILot properties
        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }
        #endregion ILot properties

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && ArtcurialHelper.IsArtcurialLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Artcurial Single Result Lot Crawling Tool"; }
        }
    }
}
