/*
 * Represents one lot's sale result: lot number, realized price and currency. A lot built by
 * PolyResultsEvent already carries these values, and its InternalInit only records the URL. A lot
 * crawled on its own delegates the page parse to PolyLot, copies that parser's errors and then
 * copies the three values.
 */
using System;
using HtmlAgilityPack;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Poly
{
    /*
    The events are accessible through the following url: http://www.polypm.com.cn/english/pre71.php?period=18&start=35&type_of=0&keyw=
    Then each lot can be access through: http://www.polypm.com.cn/english/pmwp71.php?auction=180021&pmnum=2236688
        Polypartprice: http://artprice.polypm.com.cn/english/pmwp71.php?keyw=&auction=180021&prec=18&typeart=0&material=Oil&sprice=&eprice=&anumero=&artist_name=
        Polyfineart: http://fineart.polypm.com.cn/english/pmwp71.php?pmnum=2119684

    */

    public class PolyResultsLot : ParserBase, ILot
    {
        public PolyResultsLot() { }
        internal PolyResultsLot(Uri lot_url) { URL = lot_url; }

        /// <summary>
        /// Set only by the four-argument constructor. It decides whether InternalInit reuses the
        /// event values or parses the lot page.
        /// </summary>
        bool initialized_by_event = false;

        internal PolyResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        #region ParserBase methods
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // URL is replaced by the crawl URL on both paths, including for lots created by the
            // event.
            URL = crawlParam.Url;

            if (!initialized_by_event)
            {

                var initedLot = new PolyLot(URL);
                initedLot.InternalInit(crawlParam);
                // Each inner error is re-raised with the same level and details. The fields are
                // copied and Success is set whatever those levels are.
                foreach (var item in initedLot.Errors) { SetStatus(new ParseExeption(item.Level, item.ErrorDetails)); }
                LotNum = initedLot.LotNum;
                Realized = initedLot.Realized;
                Currency = initedLot.Currency;
            }

            SetStatus(ParseStatus.Success);
        }
        #endregion

        #region public props
        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        /// <summary>
        /// IsWithdrawn is never assigned in this class, so it keeps its default of false.
        /// </summary>
        public virtual bool IsWithdrawn { get; private set; }
        #endregion

        #region general methods
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && PolyHelper.IsPolyLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Poly Single Result Lot Crawling Tool"; }
        }

        #endregion
    }
}
