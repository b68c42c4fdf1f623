/*
 * Builds the results view of a Phillips event page. It runs a PhillipsEvent on the same crawl
 * parameters and wraps each of its lots in a PhillipsResultsLot built with the four-argument
 * constructor. As a result, those results lots carry the event's URL, number, price and currency
 * and do not fetch their own pages when initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Helpers;


namespace CalleNix.Sites.Phillips
{
    public class PhillipsResultsEvent : ParserBase, IEvent
    {
        public Uri Url
        {
            get; set;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            PhillipsEvent ev = new PhillipsEvent();
            // An exception from the inner parse, such as a missing React render call, propagates
            // out of this method and leaves lots empty.
            ev.InternalInit(crawlParam);
            // When copy_errors_of reports true, this returns with lots still empty and without
            // setting Success.
            if (copy_errors_of(ev))
                return;

            List<PhillipsResultsLot> list = new List<PhillipsResultsLot>();
            foreach(ILot l in ev.Lots)
                list.Add(new PhillipsResultsLot(l.URL, l.LotNum, l.Realized, l.Currency));
            lots = list;

            SetStatus(ParseStatus.Success);
        }

        private IEnumerable<PhillipsResultsLot> lots = new List<PhillipsResultsLot>();
        public IEnumerable<ILot> Lots
        {
            get
            {
                // lots is filled only by InternalInit, and stays empty when the inner event ends
                // in Error.
                return lots.Cast<ILot>();
            }
        }

        public bool HasLots
        {
            get
            {
                return Lots.Count() > 0;
            }
        }

        public int MaxLotsCount
        {
            get; set;
        }

        /// <summary>
        /// Takes Results crawls of the URLs that PhillipsEvent takes for Details crawls.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && PhillipsHelper.IsPhillipsEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Phillips Event Results Crawling New Tool"; }
        }

    }
}
