/*
 * Holds one Lesliehindman lot's URL, number, hammer price and currency for a results crawl. A lot
 * created by the results event arrives with these values and makes no request. A lot created any
 * other way runs a full LesliehindmanLot parse on the same crawl parameters, re-raises that
 * parser's errors at their original level and copies its fields.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using System;
using CalleNix.Interfaces;
using System.Web;

namespace CalleNix.Sites.Lesliehindman
{
    public class LesliehindmanResultsLot : ParserBase, ILot
    {
        private bool initialized_by_event = false;

        public LesliehindmanResultsLot() { }
        internal LesliehindmanResultsLot(Uri lot_url)
        {
            URL = lot_url;
        }

        internal LesliehindmanResultsLot(Uri lot_url, string lot_num, string realized, string currency)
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

            // Values passed to the event constructor are kept as given. Only a lot without them
            // delegates to LesliehindmanLot.
            if (!initialized_by_event)
            {
                var lot = new LesliehindmanLot(URL);
                lot.InternalInit(crawlParam);

                // Each of the inner parser's errors is re-raised here at the same level, so the
                // caller sees it on this lot.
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
            return crawlParam.Type == CrawlType.Results && LesliehindmanResultsLot._CanParseThisURL(crawlParam.Url, ".lesliehindman.com");
        }
        public static bool _CanParseThisURL(Uri URL, string site_end_url)
        {
            // The query is passed through HtmlDecode before parsing. Both salelot and refno must
            // be present, though an empty value such as "salelot=" still counts. The path check
            // ignores case.
            var qscoll = HttpUtility.ParseQueryString(URL.Query.HtmlDecode());
            return URL.Host.ToLower().EndsWith(site_end_url)
                && qscoll["salelot"] != null && qscoll["refno"] != null &&
                URL.AbsolutePath.ToLower().EndsWith("/asp/fullcatalogue.asp");
        }
        public override string ToolName { get { return "Lesliehindman Single Result Lot Crawling Tool"; } }
    }

}
