using System;
using System.Linq;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Seoul
{
    /// <summary>
    /// Results-mode lot. Built by the event, its fields are already filled. Crawled on its own, it
    /// runs SeoulEvent on its sale's page (the lot URL up to the sale id) and takes its own row,
    /// since the site's lots are only ever read from the sale page.
    /// </summary>
    public class SeoulResultsLot : ParserBase, ILot
    {
        private bool initialized_by_event = false;

        public SeoulResultsLot() { }

        internal SeoulResultsLot(Uri lot_url, string lot_num, string realized, string currency)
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

            if (!initialized_by_event)
            {
                // "/sale/123/lot/7" gives the sale page "/sale/123".
                Uri event_url = new Uri(URL, RegexHelper.GetValue(@"^(?<sale>/sale/\d+)/", URL.AbsolutePath, "sale"));
                SeoulEvent event_parser = new SeoulEvent();
                event_parser.InternalInit(new SiteCrawlParams { Url = event_url, Type = crawlParam.Type });
                foreach (ParseExeption err in event_parser.Errors)
                    SetStatus(new ParseExeption(err.Level, err.ErrorDetails));

                ILot lot = event_parser.Lots.FirstOrDefault(l => l.URL.AbsolutePath.TrimEnd('/') == URL.AbsolutePath.TrimEnd('/'));
                if (lot == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to find the lot on its sale page"));
                    return;
                }
                LotNum = lot.LotNum;
                Realized = lot.Realized;
                Currency = lot.Currency;
            }

            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && SeoulHelper.IsSeoulLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Seoul Single Result Lot Crawling Tool"; }
        }
    }
}
