/*
 * Builds the results view of a Bonhams auction. It reuses BonhamsEvent to fetch the lot list, then
 * reads each lot's first hammer price from the lot JSON that the event kept. Each BonhamsLot
 * becomes a BonhamsResultsLot holding only the URL, lot number, realized price and currency.
 * BonhamsResultsLot can also be crawled alone for a single lot URL; it then runs a BonhamsLot
 * crawl and copies its fields and errors. Lots built by the event skip that crawl, because their
 * values were set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Interfaces;
using System.Collections;
using CalleNix.Sites.Bonhams.DO;
using Newtonsoft.Json.Linq;
using CalleNix.Helpers;
using Newtonsoft.Json;
using CalleNix.Events;

namespace CalleNix.Sites.Bonhams
{
    public class BonhamsResultsEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Starts as an empty list, so Lots still enumerates if InternalInit returns early.
        /// </summary>
        IEnumerable<BonhamsResultsLot> lots = new List<BonhamsResultsLot>();

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            BonhamsEvent bonhamsEvent = new BonhamsEvent();
            // Passes the cap through, so the inner crawl stops at the same count.
            bonhamsEvent.MaxLotsCount = MaxLotsCount;
            bonhamsEvent.InternalInit(crawlParam);
            // When copy_errors_of returns true, the method stops here, leaving lots empty and
            // setting no Success.
            if (copy_errors_of(bonhamsEvent))
                return;

            List<BonhamsResultsLot> resultLots = new List<BonhamsResultsLot>();

            foreach (BonhamsLot lot in bonhamsEvent.Lots)
            {
                // Lots built by the event still carry their token in lot_jt, which is parsed again
                // here for the lot number and hammer data.
                if (lot.initialized_by_event)
                {
                    LotDO lotDo = JsonConvert.DeserializeObject<LotDO>(lot.lot_jt.ToString());
                    lot.LotNum = lotDo.iSaleLotNo.ToString();
                    if (lotDo.hammer_prices != null)
                    {
                        // Only the first entry of hammer_prices["prices"] is used. An empty array
                        // leaves Realized and Currency as the lot already had them.
                        JToken hammer_prices = lotDo.hammer_prices["prices"];
                        if (hammer_prices.First != null)
                        {
                            JObject jObj = (JObject)hammer_prices[0];
                            lot.Realized = ((string)jObj["value"]).Trim();
                            lot.Currency = Extentions.HtmlDecode((string)jObj["currency"]).Trim();

                            // The price is kept even when sLotStatus is not "SOLD"; the mismatch
                            // is reported as a warning on the event.
                            if (lotDo.sLotStatus != "SOLD") {
                                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Lot is detected as Realized. Expecting LotStatus to be 'SOLD'."));
                            }
                        }
                    }
                }
                else
                {
                    lot.InternalInit(null);
                }

                // The internal constructor marks the result lot as already initialised.
                resultLots.Add(new BonhamsResultsLot(lot.URL, lot.LotNum, lot.Realized, lot.Currency));
            }

            lots = resultLots;
            SetStatus(ParseStatus.Success);
        }

        public IEnumerable<CalleNix.Interfaces.ILot> Lots
        {
            get { return lots.Cast<ILot>(); }
        }

        public bool HasLots
        {
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results
                && BonhamsEvent._CanParseThisURL(crawlParam.Url);
        }

        public override string ToolName
        {
            get { return "Bonhams Event Results Crawling New Tool"; }
        }
    }

    public class BonhamsResultsLot : ParserBase, ILot
    {
        /// <summary>
        /// Set by the four-value constructor. InternalInit then keeps those values, records the URL
        /// and reports Success.
        /// </summary>
        bool initialized_by_event = false;

        public BonhamsResultsLot() { }

        internal BonhamsResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;

            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(CalleNix.Interfaces.SiteCrawlParams crawlParam)
        {
            // URL is taken from the crawl parameters in both cases.
            URL = crawlParam.Url;
            bool hasError = false;
            if (! initialized_by_event)
            {
                BonhamsLot lot = new BonhamsLot();
                lot.InternalInit(crawlParam);
                // Every error of the inner lot is re-reported at its own level. Only Error-level
                // ones stop Success from being set; warnings do not.
                foreach (var error in lot.Errors)
                {
                    SetStatus(new ParseExeption(error.Level, error.ErrorDetails));
                    if (error.Level == ExeptionLevel.Error) hasError = true;
                }
                LotNum = lot.LotNum;
                Realized = lot.Realized;
                Currency = lot.Currency;
                IsWithdrawn = lot.IsWithdrawn;
            }
            if (!hasError)
                SetStatus(ParseStatus.Success);
        }

        public virtual string LotNum { get; private set; }

        public virtual System.Uri URL { get; private set; }

        public virtual string Currency { get; private set; }

        public virtual string Realized { get; private set; }

        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Results
                && BonhamsLot._CanParseThisURL(crawlParam.Url);
        }

        public override string ToolName
        {
            get { return "Bonhams Single Result Lot Crawling Tool"; }
        }
    }
}
