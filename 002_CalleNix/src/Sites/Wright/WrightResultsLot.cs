/*
 * Produces the realized price of one Wright lot in results mode. When WrightResultsEvent builds
 * it, it carries the lot number and realized text already read from the event page, and first
 * tries to turn that text into currency and amount through WrightLot.get_realized; on success it
 * returns without a WrightLot parse. Otherwise, including when it was created through the
 * parameterless constructor, it runs a full WrightLot parse of the lot page and takes that lot's
 * fields and errors.
 */
using System;
using CalleNix.Interfaces;
using CalleNix.Helpers;

// Вордбокс: KOEE0
// FOOK4
// Заметка:
// Есть тест на lot_realized начальный, можно сразу сделать результат.

namespace CalleNix.Sites.Wright
{
	public class WrightResultsLot : ParserBase, ILot
	{
        /// <summary>
        /// Realized text captured from the event page; it is only read when initialized_by_event is
        /// true.
        /// </summary>
        private string event_realized;
        /// <summary>
        /// True only when the three-argument constructor was used; it selects the shortcut in
        /// InternalInit.
        /// </summary>
        private bool initialized_by_event = false;

        /// <summary>
        /// Used when the factory creates the parser by reflection. Such instances always take the
        /// lot-page fallback path.
        /// </summary>
        public WrightResultsLot () {}
        internal WrightResultsLot (Uri lot_url)
        {
            URL = lot_url;
        }
        /// <summary>
        /// Called by WrightResultsEvent. LotNum set here is kept only if the shortcut succeeds; the
        /// fallback path overwrites it.
        /// </summary>
        internal WrightResultsLot (Uri lot_url, string event_lot_num, string event_realized)
        {
            initialized_by_event = true;
            URL = lot_url;
            LotNum = event_lot_num;
            this.event_realized = event_realized;
        }

        internal override void InternalInit (SiteCrawlParams crawlParam )
        {
            // Replaces any URL passed to a constructor with the one being crawled.
            URL = crawlParam.Url;

            if (initialized_by_event) {
                // Попытка получить результат из inital lot result
                string tmp_currency = null;
                string tmp_realized = null;
                // The empty third argument and the two ref locals are filled or read by
                // WrightLot.get_realized. The locals are used only when it returns true.
                bool success = WrightLot.get_realized (this, event_realized, "", ref tmp_currency, ref tmp_realized);
                // On failure nothing is assigned, and control falls through to a full lot-page
                // parse.
                if (success) {
                    Realized = tmp_realized;
                    Currency = tmp_currency;
                    SetStatus (ParseStatus.Success);
                    return;
                }
            }

            // Fallback path. Errors from the lot page parse are copied here with their level and
            // details, and LotNum, Realized, Currency and IsWithdrawn are all overwritten from
            // that page.
            WrightLot result_lot = new WrightLot (URL);
            result_lot.InternalInit (crawlParam);
            foreach (ParseExeption e in result_lot.Errors) {
                // Each error is re-created with the same level and details, so this parser reports
                // what the lot page parse reported.
                SetStatus (new ParseExeption (e.Level, e.ErrorDetails));
            }

            LotNum = result_lot.LotNum;
            Realized = result_lot.Realized;
            Currency = result_lot.Currency;
            IsWithdrawn = result_lot.IsWithdrawn;

            // Reached after the fallback whether or not errors were copied above.
            SetStatus (ParseStatus.Success);
        }

        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public virtual string Currency { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }

        public override bool CanParseThisURL (SiteCrawlParams crawlParam)
		{
            return crawlParam.Type == CrawlType.Results
                && WrightHelper.IsWrightLotPage (crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Wright Single Result Lot Crawling Tool";
            }
        }
	}
}
