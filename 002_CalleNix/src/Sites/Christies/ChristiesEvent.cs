/*
 * Crawls one auction sale page and collects its lots into a list of lot objects. InternalInit
 * drives the whole run: it loads the sale page with every result on one page, reads the sale id
 * and title from it, and fetches a session id from the lot-list page. It then parses the printable
 * sale page into a table keyed by lot number, and reads lot data as JSON from the search API one
 * page at a time. handle_lots joins each JSON lot with its printable-page row and keeps only the
 * first lot for each lot number. Problems are reported through SetStatus, and the run ends with
 * Success only if the lot count agrees with the API's TotalRecords.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalleNix.Sites.Christies
{
    public class ChristiesEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Lot number to print_vals, built by parse_event_print_page before handle_lots runs,
        /// because handle_lots reads it for every lot.
        /// </summary>
        private Hashtable print_ht;
        private Uri url = null;
        private List<ILotDetails> lots = new List<ILotDetails>();
        public string sale_title = null;
        /// <summary>
        /// Used as a set of lot numbers already added (values are null), so a lot number that comes
        /// back twice, even across both API pages, is kept once.
        /// </summary>
        private Hashtable check_unique_lotnum_ht = new Hashtable();

        public Uri Url
        {
            get { return url; }
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // Forces pg=all whether or not the incoming URL already has pg, so a URL such as
            // ...?intsaleid=5&pg=3 becomes ...?intsaleid=5&pg=all.
            NameValueCollection query = HttpUtility.ParseQueryString(crawlParam.Url.Query);
            if (query["pg"] != null)
                query["pg"] = "all";
            else
                query.Add("pg", "all");
            url = HTTPHelper.set_URL_Query(crawlParam.Url, query);

            string event_html = null;
            // Up to five tries, with a 2 second pause after each failed request; the loop stops at
            // the first response that comes back without an exception.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    event_html = Extentions.GetHttpResponse(Extentions.CreateRequest(url)).Response;
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(2000);
                }
            }

            HtmlDocument event_doc = new HtmlDocument();
            event_doc.LoadHtml(event_html);
            HtmlNode no_lots_el = event_doc.DocumentNode.SelectSingleNode("//p[text()='There are no lots for your search']/../..");
            // Only gives up when the no-lots message is present and the result list has no items,
            // so the message on its own does not stop a sale that still lists lots.
            if (no_lots_el != null && event_doc.DocumentNode.SelectNodes("//ul[@id='ResultContainer']/li") == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "There are no lots for your search. Returning"));
                return;
            }

            string intsaleid = null;
            // Also fills the sale_title field by ref. On false the status has already been set to
            // an error, so the method just returns.
            if (!get_intsale_id_and_title(event_doc, ref intsaleid, ref sale_title))
                return;

            Uri lot_list_url = new Uri(string.Format("http://www.christies.com/AjaxPages/SaleLanding/DisplayLotList.aspx?intsaleid={0}&lid=1", intsaleid));
            string lot_list_html = Extentions.GetHttpResponse(Extentions.CreateRequest(lot_list_url)).Response;
            // The sid taken from this page is passed into every later API request as part of
            // StrUrl.
            string sid = get_sid_from_html(lot_list_html);

            // Must run before handle_lots, which looks up every lot number in print_ht.
            print_ht = parse_event_print_page(this, intsaleid);

            string selectedids = query["selectedids"];
            JToken json_data = get_json_data(sid, intsaleid, "1", selectedids);
            JToken json_lots_ar = get_json_lots_ar(json_data);
            handle_lots(json_lots_ar);

            // When page 1 holds every record (for example TotalRecords 25 and 25 lots), the second
            // request is skipped. Otherwise page 2 is fetched and the kept lots are checked
            // against the total. Duplicates that were dropped count as missing.
            int total_records = int.Parse((string)json_data["d"]["TotalRecords"]);
            int n_lots = json_lots_ar.Count();
            if (total_records != n_lots)
            {
                json_data = get_json_data(sid, intsaleid, "2", selectedids);
                json_lots_ar = get_json_lots_ar(json_data);
                handle_lots(json_lots_ar);
                if (lots.Count != total_records)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Total number of Lots is not as expected. Aborting."));
                    return;
                }
            }

            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Takes the sale id from the action of the main form. It first tries a
        /// "-&lt;digits&gt;.aspx" pattern, for example ".../sale-12345.aspx" gives "12345". If that
        /// fails it tries an intsaleid= or salenumber= query parameter, matched in any letter case.
        /// A missing form or a failed match ends with false. A missing title is only a warning and
        /// still returns true.
        /// </summary>
        private bool get_intsale_id_and_title(HtmlDocument event_doc, ref string intsaleid, ref string sale_title)
        {
            string form_action;
            try
            {
                form_action = Extentions.HtmlDecode(event_doc.DocumentNode.SelectSingleNode("//form[@id='mainform']").Attributes["action"].Value);
            }
            catch (Exception)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Could Not get intsaleid. Aborting"));
                return false;
            }

            Match intsaleid_match = Regex.Match(form_action, @"-(?<intsaleid>\d+)\.aspx");
            if (intsaleid_match.Success)
            {
                intsaleid = intsaleid_match.Groups["intsaleid"].Value;
            }
            else
            {
                intsaleid_match = Regex.Match(form_action, @"[\?&](intsaleid|salenumber)=(?<intsaleid>\d+)", RegexOptions.IgnoreCase);
                if (intsaleid_match.Success)
                {
                    intsaleid = intsaleid_match.Groups["intsaleid"].Value;
                }
                else
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Could Not get intsaleid. Aborting"));
                    return false;
                }
            }

            HtmlNode sale_title_el = event_doc.DocumentNode.SelectSingleNode("//h1[@class='sale-title']/span");
            if (sale_title_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could Not get Sale Title. Ignoring"));
            }
            else
            {
                sale_title = sale_title_el.InnerText.Trim();
                if (sale_title == "")
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Could Not get Sale Title. Ignoring"));
            }
            return true;
        }

        public static string get_sid_from_html(string html)
        {
            // Matches sid whether or not the ampersand is HTML-encoded, for example
            // "&amp;sid=ab-12" gives "ab-12". With no match the group value is an empty string,
            // not null.
            Match sid_match = Regex.Match(html, @"(&amp;|&)sid=(?<sid>[0-9a-z\-]+)");
            return sid_match.Groups["sid"].Value;
        }

        private static JToken get_json_lots_ar(JToken json_data)
        {
            return json_data["d"]["LotList"];
        }

        private static JToken get_json_data(string sid, string intsaleid, string page, string selectedids)
        {
            Uri api_url = new Uri("http://www.christies.com/interfaces/LotFinderAPI/SearchResults.asmx/GetSaleLandingLots");
            // The doubled braces are string.Format's escape for literal braces, so the body is a
            // single JSON-like object. The page number and selectedids are placed inside the
            // StrUrl value. A null selectedids is formatted as an empty string.
            string post_data = string.Format("{{ 'StrUrl' : 'http://www.christies.com/Salelanding/index.aspx?intSaleID={0}&sc_lang=en&sid={1}&action=paging&pg={2}&selectedids={3}', 'PageSize' :'30', 'ClientGuid' :'','GeoCountryCode' :'IL' ,'LanguageID' :'1', 'IsLoadAll' :'1' , 'SearchType' : 'salebrowse' }}", intsaleid, sid, page, selectedids);
            string json_str = HTTPHelper.get_json_with_post_data(api_url, null, post_data, Encoding.UTF8, null);
            return JsonConvert.DeserializeObject<JToken>(json_str);
        }

        private void handle_lots(JToken json_lots_ar)
        {
            // Each JSON lot is read property by property. Values are collected into locals and a
            // lot object is built once all of that lot's properties have been seen.
            for (int lot_i = 0; lot_i < json_lots_ar.Count(); lot_i++)
            {
                string lot_link = null;
                string lot_num = null;
                string lot_title = null;
                string lot_artist = null;
                bool withdrawn = false;
                string price = null;
                JToken json_lot = json_lots_ar[lot_i];

                foreach (JToken prop_token in json_lot)
                {
                    JProperty prop = (JProperty)prop_token;
                    string prop_name = prop.Name;
                    JToken prop_val = prop.Value;
                    switch (prop_name)
                    {
                        case "SaleType":
                        case "SpecialSaleTypeID":
                        case "IsDepthSale":
                        case "SpecialSaleAvailableLots":
                        case "SaleNumber":
                        case "SaleID":
                        case "ObjectID":
                        case "SaleLink":
                        case "FollowedLot":
                        case "FollowLotRedirection":
                        case "Location":
                        case "LotImages":
                        case "SaleDate":
                        case "IsBidPlaced":
                            break;
                        case "LotLink":
                            lot_link = Extentions.HtmlDecode((string)prop_val);
                            break;
                        case "LotNumber":
                            // Drops the first four characters, so a value such as "Lot 12" becomes
                            // "12". This must match the lot numbers used as keys in print_ht.
                            lot_num = ((string)prop_val).Substring(4);
                            break;
                        case "LotTitle":
                            string title1 = (string)prop_val["Title1"];
                            // The artist may already have been set from LotImagesAltText if that
                            // property came first. In that case it is compared with Title1 at a
                            // 0.9 threshold before Title1 replaces it.
                            if (!string.IsNullOrEmpty(lot_artist) && !CompareHelper.strings_are_close(lot_artist, title1, 0.9))
                                SetStatus(new ParseExeption(ExeptionLevel.Error, "lot_artist is not the same"));
                            lot_artist = title1;
                            lot_title = (string)prop_val["Title2"];
                            break;
                        case "WithDrawnInd":
                            switch ((string)prop_val)
                            {
                                case "Y":
                                    withdrawn = true;
                                    break;
                                case "N":
                                    break;
                                default:
                                    SetStatus(new ParseExeption(ExeptionLevel.Error, string.Format("Warning: Unrecognized WithDrawnInd prop_val ({0})", prop_val)));
                                    break;
                            }
                            break;
                        case "Pricevalues":
                            string price_type_str = ((string)prop_val["PriceLabel"]).Trim();
                            switch (price_type_str)
                            {
                                case "Price Realized:":
                                    // A secondary price such as "(USD 1,000)" loses its outer
                                    // brackets to become "USD 1,000". If the secondary price does
                                    // not start with "(USD", the primary price is used instead.
                                    price = (string)prop_val["SecondaryPrice"];
                                    if (price.StartsWith("(USD"))
                                        price = price.Trim('(', ')');
                                    else
                                        price = (string)prop_val["PrimaryPrice"];
                                    break;
                                case "Est.":
                                // Estimates and withdrawn labels leave price null. Only a realized
                                // price is recorded.
                                case "Withdrawn":
                                    break;
                                default:
                                    SetStatus(new ParseExeption(ExeptionLevel.Error, string.Format("Warning: Unrecognized price_type_str ({0})", price_type_str)));
                                    break;
                            }
                            break;
                        case "LotImagesAltText":
                            // Alt text fills the artist only when no title has supplied one yet.
                            // Otherwise it is only compared with the artist and never replaces it.
                            if (string.IsNullOrEmpty(lot_artist) && !string.IsNullOrEmpty((string)prop_val))
                                lot_artist = (string)prop_val;
                            else if (!string.IsNullOrEmpty(lot_artist) && !CompareHelper.strings_are_close(lot_artist, (string)prop_val, 0.9))
                                SetStatus(new ParseExeption(ExeptionLevel.Warning, "lot_artist != LotImagesAltText. Ignoring."));
                            break;
                        default:
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "LotImagesAltText != lot_artist. Ignoring."));
                            break;
                    }
                }

                print_vals lot_print_vals = null;
                // A lot that is missing from the printable page is still added, with null print
                // values.
                if (!print_ht.Contains(lot_num))
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format("print_ht doesn't contain lot_num ({0}).", lot_num)));
                else
                    lot_print_vals = (print_vals)print_ht[lot_num];

                if (check_unique_lotnum_ht.Contains(lot_num))
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format("already Contains(lot_num={0}). Ignoring.", lot_num)));
                }
                else
                {
                    check_unique_lotnum_ht.Add(lot_num, null);
                    lots.Add(new ChristiesLot(lot_link, lot_num, lot_title, lot_artist, withdrawn, price, lot_print_vals));
                }
            }
        }

        /// <summary>
        /// Builds the lot-number lookup from the printable sale page. Each table row is walked
        /// through its child cells, and lot-info cells are walked again through their own children,
        /// with the class attribute choosing the field. Rows that yield no lot number are skipped.
        /// A repeated lot number keeps its first row. If the table is missing, an empty table is
        /// returned, so every lot later gets the missing-lot warning.
        /// </summary>
        public static Hashtable parse_event_print_page(ParserBase pb, string intsaleid)
        {
            Uri print_url = new Uri(string.Format("http://www.christies.com/lotfinder/print_sale.aspx?saleid={0}&lid=1", intsaleid));
            string print_html = Extentions.GetHttpResponse(Extentions.CreateRequest(print_url)).Response;
            HtmlDocument print_doc = new HtmlDocument();
            print_doc.LoadHtml(print_html);

            int? n_total_lots = null;
            get_n_total_lots(pb, print_doc, ref n_total_lots);

            Hashtable print_ht = new Hashtable();
            HtmlNodeCollection lot_list_el_col = print_doc.DocumentNode.SelectNodes("//table[@id='lot-list']/tr");
            if (lot_list_el_col == null)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Print page: lot_list_el_col == null. Ignoring Print page."));
                return print_ht;
            }

            // n_total_lots is a nullable int. When the count could not be read it stays null, this
            // comparison is true, and the warning is raised as well.
            if (lot_list_el_col.Count != n_total_lots)
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Print page: lot_list_el_col.Count != n_total_lots. Ignoring."));

            foreach (HtmlNode lot_el in lot_list_el_col)
            {
                string print_lot_num = null;
                string description = null;
                string maker = null;
                string medium_and_measure = null;
                string estimate = null;

                foreach (HtmlNode lot_el_child in lot_el.ChildNodes)
                {
                    if (is_empty_text_el(lot_el_child))
                        continue;

                    string lot_el_child_text = lot_el_child.InnerText.Trim();
                    switch (lot_el_child.Attributes["class"].Value)
                    {
                        case "thumb":
                            break;
                        case "lot-info":
                            foreach (HtmlNode lot_info_child in lot_el_child.ChildNodes)
                            {
                                if (is_empty_text_el(lot_info_child))
                                    continue;

                                string lot_info_child_text = lot_info_child.InnerText.Trim();
                                switch (lot_info_child.Attributes["class"].Value)
                                {
                                    case "lot-number":
                                        // The text after "Lot" and whitespace is kept as it is, so
                                        // "Lot 12A" gives "12A". The result is used as the key in
                                        // print_ht.
                                        Match lot_n_match = Regex.Match(lot_info_child.InnerText.Trim(), @"Lot\s+(?<num>.+)");
                                        if (!lot_n_match.Success)
                                            pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Print page: unable to parse lot_n_el. Ignoring."));
                                        else
                                            print_lot_num = lot_n_match.Groups["num"].Value;
                                        break;
                                    case "lot-description":
                                        description = lot_info_child_text;
                                        break;
                                    case "lot-maker":
                                        maker = lot_info_child_text;
                                        break;
                                    case "medium-dimensions":
                                        medium_and_measure = lot_info_child_text;
                                        break;
                                    default:
                                        pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Print page: Unrecognized lot_info_child class_name. Ignoring."));
                                        break;
                                }
                            }
                            break;
                        case "estimate":
                            estimate = lot_el_child_text;
                            break;
                        default:
                            pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Print page: Unrecognized lot_el_child class_name. Ignoring."));
                            break;
                    }
                }

                if (print_lot_num == null)
                    continue;
                if (print_ht.Contains(print_lot_num))
                    pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Print page: print_ht already contains print_lot_num. Ignoring."));
                else
                    print_ht.Add(print_lot_num, new print_vals(maker, description, medium_and_measure, estimate));
            }

            return print_ht;
        }

        private static bool is_empty_text_el(HtmlNode lot_el_child)
        {
            // Line breaks and whitespace-only text nodes sit between the cells. Skipping them
            // means the class switch only sees the actual content nodes.
            return lot_el_child.Name == "br" || (lot_el_child.Name == "#text" && lot_el_child.InnerText.Trim() == "");
        }

        /// <summary>
        /// Leaves n_total_lots null when the element is missing, when the regex fails, or when the
        /// number does not parse. For example "250 Lots" or "1 Lot" parse to 250 or 1.
        /// </summary>
        private static void get_n_total_lots(ParserBase pb, HtmlDocument print_doc, ref int? n_total_lots)
        {
            HtmlNode n_total_lots_el = print_doc.DocumentNode.SelectSingleNode("//div[@id='lots_for_sale']/strong");
            if (n_total_lots_el == null)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unable to get Print page n_total_lots_el"));
                return;
            }

            Match n_total_lots_match = Regex.Match(n_total_lots_el.InnerText.Trim(), @"(?<num>[^\s]+)\s+Lots?");
            if (!n_total_lots_match.Success)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unable to parse Print page n_total_lots_el"));
                return;
            }

            int n;
            if (!int.TryParse(n_total_lots_match.Groups["num"].Value, out n))
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unable to parse Print page n_total_lots_el"));
            else
                n_total_lots = n;
        }

        public static Match match_price_val(string price_val)
        {
            // Splits a price into a currency part with no digits or spaces and the rest, for
            // example "USD 1,000" gives cur "USD" and price "1,000".
            return Regex.Match(price_val, @"(?<cur>[^\d\s]+)\s+(?<price>.+)");
        }

        private static string get_intsaleid_from_query(SiteCrawlParams crawlParam)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(crawlParam.Url.Query);
            return query["intsaleid"];
        }

        public IEnumerable<ILot> Lots
        {
            // Gives a casted view of the list, so lots added later are still seen by callers.
            get { return lots.Cast<ILot>(); }
        }

        public bool HasLots
        {
            get { return Lots.Count() > 0; }
        }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && _CanParseThisURL(crawlParam);
        }

        /// <summary>
        /// The host must be the domain itself or one of its subdomains. Any intsaleid query
        /// parameter is enough to accept the URL. Otherwise the path must end in a .aspx file name
        /// and must not be recognised as a lot URL.
        /// </summary>
        public static bool _CanParseThisURL(SiteCrawlParams crawlParam)
        {
            if (!RegexHelper.IsMatch(crawlParam.Url.Host, @"(^|\.)christies\.com$"))
                return false;
            if (get_intsaleid_from_query(crawlParam) != null)
                return true;

            string path = crawlParam.Url.AbsolutePath;
            if (Regex.IsMatch(path, @"/[^/]+\.aspx$") && !ChristiesLot.IsChristiesLot(crawlParam))
                return true;
            return false;
        }

        public override string ToolName
        {
            get { return "Christies Event Crawling New Tool"; }
        }

        public class print_vals
        {
            public string name;
            public string artist;
            public string medium_and_measure;
            public string prices;

            public print_vals(string name, string artist, string medium_and_measure, string prices)
            {
                this.name = name;
                this.artist = artist;
                this.medium_and_measure = medium_and_measure;
                this.prices = prices;
            }
        }
    }
}
