/*
 * Holds a Menzies lot's URL, number, hammer price and currency for a results crawl. A lot built
 * with these values skips any request. Otherwise a full MenziesLot parse runs on the same crawl
 * parameters, its errors are re-raised at their original level and its number, realized price and
 * currency are copied.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using System;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Menzies
{
    public class MenziesResultsLot : ParserBase, ILot
    {
        private bool initialized_by_event = false;

        public MenziesResultsLot() { }
        internal MenziesResultsLot(Uri lot_url)
        {
            URL = lot_url;
        }

        internal MenziesResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;

            URL = lot_url;

            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;

            // Only a lot without event values delegates, and that parse fetches the lot page.
            if (!initialized_by_event)
            {
                var lot = new MenziesLot(URL);
                lot.InternalInit(crawlParam);

                // This re-raises each of the inner parser's errors here so the caller sees them on
                // this lot.
                foreach (var error in lot.Errors)
                    SetStatus(new ParseExeption(error.Level, error.ErrorDetails));

                LotNum = lot.LotNum;

                Realized = lot.Realized;
                Currency = lot.Currency;
            }

            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum{ get; private set; }
        public virtual Uri URL{ get; private set; }

        public virtual string Currency{ get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // The same lot-page test as MenziesLot decides, and the crawl type separates the two.
            // Results crawls come here; Details crawls go to MenziesLot.
            return crawlParam.Type == CrawlType.Results && MenziesHelper.IsMenziesLotPage(crawlParam);
        }
        public override string ToolName { get { return "Menzies Single Result Lot Crawling Tool"; } }


    }

}
