/*
 * Holds the URL, lot number, realized price and currency of one Dreweatts result lot. When
 * DreweattsResultsEvent builds it through the four-value constructor, it already has these values,
 * and InternalInit only resets URL. When it is built any other way, InternalInit runs a
 * DreweattsLot crawl on the same parameters. It then copies that lot's values, and its errors as
 * new ParseExeption objects, into this one.
 */
using System;
using CalleNix.Interfaces;
using CalleNix.Helpers;
using HtmlAgilityPack;
using System.Web;

namespace CalleNix.Sites.Dreweatts
{
    public class DreweattsResultsLot : ParserBase, ILot
    {
        private bool initialized_by_event = false;
        public DreweattsResultsLot() { }

        internal DreweattsResultsLot(Uri lot_url) { URL = lot_url; }
        internal DreweattsResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // URL comes from the crawl parameters even when the event supplied one.
            URL = crawlParam.Url;
            
            if (!initialized_by_event)
            {
                var dre_lot = new DreweattsLot(URL);
                dre_lot.InternalInit(crawlParam);
                foreach (var err in dre_lot.Errors)
                {
                    SetStatus(new ParseExeption(err.Level, err.ErrorDetails));
                }

                 LotNum = dre_lot.LotNum;
                 Realized  = dre_lot.Realized;
                 Currency  = dre_lot.Currency;
            }

            // Success is set even after errors were copied from the inner lot crawl.
            SetStatus(ParseStatus.Success);
        }



        #region ILot

        public virtual string LotNum { get; private set; }

        public virtual Uri URL { get; private set; }

        #endregion





        public virtual string Currency { get; private set; }

        public virtual string Realized { get; private set; }

        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && DreweattsHelper.IsDreweattsLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Dreweatts Single Result Lot Crawling Tool"; }
        }
    }
}
