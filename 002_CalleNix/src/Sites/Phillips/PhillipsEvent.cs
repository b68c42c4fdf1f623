/*
 * Fetches a Phillips auction page and finds the JSON object passed to ReactDOM.render for the
 * AuctionPage component. It turns each entry of auction.lots into a PhillipsLot prefilled with
 * URL, lot number, price and currency. get_lots_react_json_ar is also called by PhillipsLot on lot
 * pages, and get_realized is a static helper that takes the parser to report warnings on. old_code
 * scrapes the listing HTML instead, using a "Showing N" count, per-lot list items and "Sold for"
 * text.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalleNix.Sites.Phillips
{
    public class PhillipsEvent : ParserBase, IEvent
    {
        Uri url;
        CrawlType type;
        private IEnumerable<PhillipsLot> lots;
        internal PhillipsEvent()
        {
        }
        public Uri Url {
            get { return url;}
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            url = crawlParam.Url;
            string html = url.CreateRequest().GetHttpResponse().Response;
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);


            // The greedy capture runs from "PhillipsReact.AuctionPage, " to the last "),
            // document.getElementById(\"react_" on the same line. '.' does not cross newlines,
            // even with Multiline set, so the JSON must sit on one line.
            Match m = Regex.Match(html, "ReactDOM.render\\(React.createElement\\(PhillipsReact.AuctionPage, (?<json>.+)\\), document.getElementById\\(\"react_", RegexOptions.Multiline);
            // A missing render call throws rather than setting an Error status, so lots is left
            // unassigned.
            if (!m.Success)
                throw new Exception("Couldn't get ReactDOM.render code. Aborting.");
            JArray lots_col = get_lots_react_json_ar(m);
            List<PhillipsLot> list = new List<PhillipsLot>();

            for (int i = 0; i < lots_col.Count; i++)
            {
                var json_lot = lots_col[i];
                // Entries flagged isNoLot are skipped, so the list can be shorter than
                // auction.lots.
                if ((bool)json_lot["isNoLot"])
                    continue;

                // detailLink must be an absolute URL, or the Uri constructor throws.
                Uri lot_url = new Uri(((string)json_lot["detailLink"]).Trim());
                // Lots carry URL, number, price and currency here, read as PhillipsLot reads them
                // (a hammerPlusBP of 0 is no price); the rest stays empty until InternalInit runs.
                string realized = json_lot["hammerPlusBP"].ToString();
                PhillipsLot l = new PhillipsLot(lot_url, ((string)json_lot["lotNumberFull"]).Trim(), realized == "0" ? null : realized, ((string)json_lot["currencySign"]).Trim());
                list.Add(l);
            }

            lots = list;
            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Expects the captured JSON to be an object whose auction.lots is an array, e.g.
        /// {"auction":{"lots":[...]}}, and returns that array.
        /// </summary>
        public static JArray get_lots_react_json_ar(Match m)
        {
            string json = m.Groups["json"].Value;
            JToken token = JsonConvert.DeserializeObject<JToken>(json);
            JArray lots_col = (JArray)token["auction"]["lots"];
            return lots_col;
        }


        /// <summary>
        /// Uses the "Showing N" number as the expected lot count and logs an Error when the number
        /// of li.lot items differs, but keeps going.
        /// </summary>
        private void old_code(HtmlDocument event_doc)
        {
            HtmlNode total_lots_el = event_doc.DocumentNode.SelectSingleNode("//div[contains(text(), 'Showing ')]/span");
            if (total_lots_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get total_lots"));
                return;
            }

            int total_lots = Convert.ToInt32(Regex.Match(total_lots_el.InnerText, "^\\d+").Groups[0].Value);
            string ev_id = RegexHelper.GetValue("(/lots/|/auctions/auction/)(?<event_id>\\w+)", url.AbsolutePath, "event_id");
            List<PhillipsLot> list = new List<PhillipsLot>();

            Hashtable lot_num_seen = new Hashtable();
            {
                HtmlNodeCollection lots_col = event_doc.DocumentNode.SelectNodes("//ul/li[contains(@class, 'lot')]");
                if (lots_col.Count != total_lots)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "lots_col.Count != tota_lots."));
                }
                foreach (HtmlNode lot in lots_col)
                {
                    HtmlNode lot_url_el = lot.SelectSingleNode("./div/div/div/a");
                    if (lot_url_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get lot_url_el. Ignoring Lot."));
                        total_lots--;
                        continue;
                    }

                    Uri lot_url = new Uri(url.Scheme +"://"+url.Host + lot_url_el.Attributes["href"].Value.HtmlDecode());
                    string lot_num = lot.SelectSingleNode(".//p[@class='number']").InnerText;
                    // The Hashtable is used as a set of seen lot numbers. The first lot with a
                    // number is kept, and later duplicates are logged as Error and skipped.
                    if (lot_num_seen.Contains(lot_num))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, string.Format("Duplicated Lot Number ({0}).", lot_num)));
                        total_lots--;
                        continue;
                    }
                    else
                        lot_num_seen.Add(lot_num, null);

                    HtmlNode realized_el = lot.SelectSingleNode(".//p[@class='sold']");
                    string realized = null;
                    string currency = null;
                    if (realized_el != null)
                    {
                        get_realized(realized_el, ref realized, ref currency, this);
                    }

                    list.Add(new PhillipsLot(lot_url, lot_num, realized, currency));
                    // A MaxLotsCount of 0 means no limit. With 10, the loop stops right after the
                    // tenth lot is added.
                    if (MaxLotsCount != 0 && list.Count >= MaxLotsCount)
                        break;

                }
                lots = list;
                SetStatus(ParseStatus.Success);
            }

        }


        /// <summary>
        /// Parses text such as "Sold for HK$ 1,250,000" into currency "HK$" and realized "1250000".
        /// When nothing matches, it adds a Warning to pb and leaves both ref values as they were.
        /// </summary>
        public static void get_realized(HtmlNode realized_el, ref string realized, ref string currency, ParserBase pb)
        {
            NameValueCollection gc = RegexHelper.GetGroupCollection(@"Sold for\s*(?<cur>[a-zA-Z$]+)\s*(?<pri>[\d,]+)", realized_el.InnerText.HtmlDecode(), new string[] { "cur", "pri" });
            if (gc.Count != 0)
            {
                realized = gc["pri"].Replace(",", "");
                currency = gc["cur"];
            }
            else
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized exist but not extracted"));
        }

        public IEnumerable<ILot> Lots
        {
            get
            {
                return lots.Cast<ILot>();
            }
        }

        public bool HasLots
        {
            get{return Lots.Count() > 0;}
        }

        public int MaxLotsCount
        {
            get; set;
        }

        /// <summary>
        /// Handles Details crawls only; PhillipsResultsEvent takes Results crawls of the same URLs.
        /// </summary>
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && PhillipsHelper.IsPhillipsEventPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Phillips Event Crawling New Tool";
            }
        }
    }
}
