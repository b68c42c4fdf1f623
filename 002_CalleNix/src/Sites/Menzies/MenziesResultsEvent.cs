/*
 * Builds the results-crawl view of a Menzies event. It runs a MenziesEvent on the same crawl
 * parameters and passes on this object's MaxLotsCount. It then copies each lot's URL, number,
 * realized price and currency into a MenziesResultsLot, so results lots come from the single event
 * parse.
 */
using HtmlAgilityPack;
using CalleNix.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Helpers;

namespace CalleNix.Sites.Menzies
{
    public class MenziesResultsEvent : ParserBase, IEvent
    {
        public Uri Url
        {
            get; set;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            MenziesEvent ev = new MenziesEvent();
            // Exceptions from the event parse propagate; lots then stays empty, as it does when the
            // event ends in Error.
            ev.MaxLotsCount = MaxLotsCount;
            ev.InternalInit(crawlParam);
            // When copy_errors_of reports true, this returns before lots is replaced and before
            // Success is set, so Lots is still the empty list.
            if (copy_errors_of(ev))
                return;

            List<MenziesResultsLot> list = new List<MenziesResultsLot>();
            foreach (ILot l in ev.Lots)
                list.Add(new MenziesResultsLot(l.URL, l.LotNum, l.Realized, l.Currency));
            lots = list;

            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Starts as an empty list so that Lots and HasLots work before InternalInit runs or when
        /// it returns early.
        /// </summary>
        private IEnumerable<MenziesResultsLot> lots = new List<MenziesResultsLot>();
        public IEnumerable<ILot> Lots
        {
            get
            {
                return lots.Cast<ILot>();
            }
        }

        public bool HasLots
        {
            get
            {
                // Walks the whole cast sequence on every call.
                return Lots.Count() > 0;
            }
        }

        public int MaxLotsCount
        {
            get; set;
        }

        /// <summary>
        /// Matches the same URLs as the Menzies event page check, but only for Results crawls.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results && MenziesHelper.IsMenziesEventPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Menzies Event Results Crawling New Tool";
            }
        }
    }
}
