/*
 * Holds the Lempertz URL tests and the results-side parsers. LempertzHelper classifies a crawl URL
 * by host and path, and each parser's CanParseThisURL combines that with the crawl type.
 * LempertzResultsEvent runs a full LempertzEvent crawl with the same MaxLotsCount. It reduces each
 * lot to a LempertzResultsLot holding the URL, lot number and a parsed realized price. A
 * LempertzResultsLot built that way skips any fetch in InternalInit. One built from a URL alone
 * delegates to a LempertzLot and copies its results and errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;
using Newtonsoft.Json;
using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Lempertz
{
    internal static class LempertzHelper
    {
        public const string site_end_url = "www.lempertz.com";

        public static bool IsLempertzEventPage(SiteCrawlParams crawlParam)
        {
            // Both host and path must match; the path test is what separates catalogue pages from
            // lot pages on the same host.
            return
                RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) &&
                RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "/catalogues/detail/");
        }

        public static bool IsLempertzLotPage(SiteCrawlParams crawlParam)
        {
            return
                RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) &&
                RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "/catalogues/lot/");
        }
    }

    public class LempertzResultsEvent : ParserBase, IEvent
    {
        IEnumerable<LempertzResultsLot> lots = null;
        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            // The whole catalogue crawl is delegated. Only the lots are taken over, and the inner
            // event's status is not copied into this parser.
            LempertzEvent le = new LempertzEvent();
            le.MaxLotsCount = MaxLotsCount;
            le.InternalInit(crawlParam);

            var lots = new List<LempertzResultsLot>();
            foreach (ILot _l in le.Lots)
            {
                // LempertzEvent fills its list only with LempertzLot objects, so this cast holds
                // for every element.
                var l = (LempertzLot)_l;
                // Uses the values the lot carried from the catalogue listing, so no lot page is
                // fetched here.
                lots.Add(new LempertzResultsLot(l.URL, l.lot_num_from_event_page, l.realized_str_from_event_page));
            }
            this.lots = lots;
            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// lots is null until InternalInit runs, so reading Lots earlier throws.
        /// </summary>
        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        public bool HasLots { get { return Lots.Count() > 0; } }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && LempertzHelper.IsLempertzEventPage(crawlParam);
        }

        public override string ToolName { get { return "Lempertz Event Results Crawling New Tool"; } }
    }

    public class LempertzResultsLot : ParserBase, ILot
    {
        /// <summary>
        /// True only for the three-argument constructor; InternalInit then keeps the constructor's
        /// values instead of fetching the lot page.
        /// </summary>
        bool initialized_by_event = false;
        public LempertzResultsLot()
        {
            
        }

        internal LempertzResultsLot(Uri lot_url)
        {
            this.URL = lot_url;
        }

        internal LempertzResultsLot(Uri lot_url, string lot_num, string realized_str)
        {
            this.initialized_by_event = true;
            this.URL = lot_url;
            this.LotNum = lot_num;

            // If the price text doesn't match, Currency and Realized stay null.
            Match match = LempertzLot.get_price_match(realized_str);
            if (match.Success)
            {
                Currency = match.Groups["cur"].Value;
                // Dots become commas, so a "from" value of "1.500" is stored as "1,500".
                Realized = match.Groups["from"].Value.Replace(".", ",");
            }
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // Always replaced by the crawl URL, even when a constructor already set it.
            URL = crawlParam.Url;

            if (!initialized_by_event)
            {
                LempertzLot ll = new LempertzLot(this.URL);
                ll.InternalInit(crawlParam);

                // Each error from the inner lot parser is re-reported here with its original level
                // and details before success is set.
                foreach (ParseExeption error in ll.Errors)
                {
                    SetStatus(new ParseExeption(error.Level, error.ErrorDetails));
                }

                LotNum = ll.LotNum;
                Realized = ll.Realized;
                Currency = ll.Currency;
            }

            SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        /// <summary>
        /// Nothing in this class assigns IsWithdrawn, so it stays false.
        /// </summary>
        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && LempertzHelper.IsLempertzLotPage(crawlParam);
        }
     
        public override string ToolName { get { return "Lempertz Single Result Lot Crawling Tool"; } }
    }
}
