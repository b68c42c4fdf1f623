/*
 * Results-mode parsers for Skinner, plus the URL tests that route pages to them.
 * SkinnerResultsEvent runs a SkinnerEvent on the same crawl parameters and copies each lot's URL,
 * number, price and currency into a SkinnerResultsLot. Lots made that way are marked as
 * initialized by the event and are not fetched again. A lot crawled on its own delegates to
 * SkinnerLot, then copies its errors and the three price fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Web;
using HtmlAgilityPack;

using CalleNix.Helpers;
using CalleNix.Events;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Skinner
{
    internal static class SkinnerHelper
    {
        public const string site_end_url = "skinnerinc.com";

        /// <summary>
        /// Accepts paths like "/auctions/2701B", "/auctions/2701B/", "/auctions/2701B/lots" and
        /// "/auctions/auction.php".
        /// </summary>
        public static bool IsSkinnerEventPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) &&
                RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^/auctions/((\w+(/?$|/lots)|auction\.php)$)");
        }
        /// <summary>
        /// Accepts a single lot path such as "/auctions/2701B/lots/123".
        /// </summary>
        public static bool IsSkinnerLotPage(SiteCrawlParams crawlParam)
        {
            return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) &&
                RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"^/auctions/\w+/lots/\w+$");
        }
    }

    public class SkinnerResultsEvent : ParserBase, IEvent
    {
        public Uri Url { get; set; }
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            SkinnerEvent event_parser = new SkinnerEvent();
            // Must be copied before InternalInit, because the inner parser reads the limit while
            // it pages.
            event_parser.MaxLotsCount = MaxLotsCount;
            event_parser.InternalInit(crawlParam);
            // When copy_errors_of returns true this returns without Success and leaves lots as the
            // empty list.
            if (copy_errors_of(event_parser))
                return;
            List<SkinnerResultsLot> lots = new List<SkinnerResultsLot>();

            foreach (ILot lot_parser in event_parser.Lots)
                lots.Add(new SkinnerResultsLot(lot_parser.URL, lot_parser.LotNum, lot_parser.Realized, lot_parser.Currency));
            this.lots = lots;

            SetStatus(ParseStatus.Success);
        }
        public IEnumerable<ILot> Lots { get { return this.lots.Cast<ILot>(); } }
        /// <summary>
        /// Initialized to an empty list so Lots and HasLots work even when InternalInit returns
        /// early.
        /// </summary>
        private IEnumerable<SkinnerResultsLot> lots = new List<SkinnerResultsLot>();
        public bool HasLots { get { return Lots.Count() > 0; } }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Results) && SkinnerHelper.IsSkinnerEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Skinner Event Results Crawling New Tool"; }
        }
    }
    public class SkinnerResultsLot : ParserBase, ILot
    {
        /// <summary>
        /// Set only by the four-argument constructor; it tells InternalInit the price fields are
        /// already filled.
        /// </summary>
        private bool initialized_by_event = false;

        public SkinnerResultsLot() { }

        internal SkinnerResultsLot(Uri lot_url)
        {
            this.URL = lot_url;
        }
        internal SkinnerResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;

            this.URL = lot_url;
            this.LotNum = lot_num;
            this.Realized = realized;
            this.Currency = currency;
        }
        /// <summary>
        /// Takes the URL from the crawl parameters in every case. A lot that came from an event is
        /// not fetched. Otherwise a SkinnerLot fetches the page, each of its errors is copied as a
        /// new ParseExeption, and Success is still set afterwards.
        /// </summary>
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.URL = crawlParam.Url;

            if (!initialized_by_event)
            {
                SkinnerLot lot_parser = new SkinnerLot(this.URL);
                lot_parser.InternalInit(crawlParam);
                foreach (ParseExeption err in lot_parser.Errors)
                {
                    SetStatus(new ParseExeption(err.Level, err.ErrorDetails));
                }

                this.LotNum = lot_parser.LotNum;
                this.Realized = lot_parser.Realized;
                this.Currency = lot_parser.Currency;
            }

            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum
        {
            get;
            private set;
        }

        public virtual Uri URL
        {
            get;
            private set;
        }

        public virtual string Currency
        {
            get;
            private set;
        }

        public virtual string Realized
        {
            get;
            private set;
        }

        public virtual bool IsWithdrawn
        {
            get;
            private set;
        }

        /// <summary>
        /// Single lot pages are taken only for the Results crawl type.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return (crawlParam.Type == CrawlType.Results) && SkinnerHelper.IsSkinnerLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Skinner Single Result Lot Crawling Tool"; }
        }
    }
}
