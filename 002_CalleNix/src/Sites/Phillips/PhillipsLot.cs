/*
 * Parses one Phillips lot page into lot fields. PhillipsEvent can create a lot with only URL,
 * number, price and currency; on a Results crawl such a lot reports Success without fetching.
 * Otherwise the lot id is read from the URL and the page is fetched. The LotPage React JSON is
 * then searched, through PhillipsEvent.get_lots_react_json_ar, for the entry whose lotNumberFull
 * equals that id. handle_json_lot maps that entry onto the properties, and get_maker_id fetches
 * the page a second time to find the artist's MakerId.
 */
using System;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using CalleNix.Interfaces;
using System.Text.RegularExpressions;
using CalleNix.Helpers;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;



namespace CalleNix.Sites.Phillips
{
    public class PhillipsLot : ParserBase, ILotDetails
    {
        CrawlType type;

        public PhillipsLot() { }
        /// <summary>
        /// Set to true only by the four-argument constructor that PhillipsEvent uses.
        /// </summary>
        private bool initialized_by_event = false;

        internal PhillipsLot(Uri url, CrawlType Type)
        {
            URL = url;
            type = Type;
        }
        internal PhillipsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            URL = lot_url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            // A Details crawl of an event-built lot still goes through the full fetch below and
            // overwrites the prefilled values.
            if (initialized_by_event && crawlParam.Type == CrawlType.Results)
            {
                SetStatus(ParseStatus.Success);
                return;
            }
            URL = crawlParam.Url;
            type = crawlParam.Type;
            string sale_id, lot_id;
            // Only lot_id is used below. If the URL lacks the /detail/x/y/z shape, an Error is set
            // and nothing is fetched.
            if (!get_sale_and_lot_ids(crawlParam, out sale_id, out lot_id))
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get_sale_and_lot_ids. Aborting."));
                return;
            }

            string html = URL.CreateRequest().GetHttpResponse().Response;
            // Same single-line greedy capture as on event pages, but for the LotPage component.
            // The captured JSON must still hold auction.lots, since the shared helper reads that
            // path.
            Match m = Regex.Match(html, "ReactDOM.render\\(React.createElement\\(PhillipsReact.LotPage, (?<json>.+)\\), document.getElementById\\(\"react_", RegexOptions.Multiline);
            if (!m.Success)
                throw new Exception();
            JArray lots_react_ar = PhillipsEvent.get_lots_react_json_ar(m);
            JToken json_lot = null;
            for (int i = 0; i < lots_react_ar.Count; i++)
            {
                var json = lots_react_ar[i];
                // Compares against the untrimmed lotNumberFull. For example, a URL ending
                // "/NY010118/5" selects the entry whose lotNumberFull is "5".
                if (json["lotNumberFull"].ToString() == lot_id)
                {
                    json_lot = json;
                    break;
                }
            }

            if (json_lot == null)
                throw new Exception("Couldn't find Lot in react_json.");


            handle_json_lot(json_lot);

            SetStatus(ParseStatus.Success);


        }

        /// <summary>
        /// detailLink, lotNumberFull, description, currencySign and imagePath are trimmed directly,
        /// so they must be present. Optional keys go through get_json_str_if_exist and come out
        /// null when absent.
        /// </summary>
        private void handle_json_lot(JToken json_lot)
        {
            URL = new Uri(((string)json_lot["detailLink"]).Trim());
            LotNum = ((string)json_lot["lotNumberFull"]).Trim();
            Name = ((string)json_lot["description"]).Trim();

            const string medium_field_name = "medium";
            Medium = get_json_str_if_exist(json_lot, medium_field_name);

            Measure = get_json_str_if_exist(json_lot, "dimensions");

            string maker = get_json_str_if_exist(json_lot, "maker");
            Artist = new Artists(maker);
            // get_maker_id makes a second HTTP request for the same page, once per parsed lot.
            Artist.SourceUniqueID = new string[] { get_maker_id(LotNum) };

            string created = (string)json_lot["circa"];
            // For example, "ca. 1965" becomes "circa 1965".
            if (created != null)
                created = created.Replace("ca.", "circa");
           
            string sigEdtMan = get_json_str_if_exist(json_lot, "sigEdtMan");
            // Splits sigEdtMan at ", " or ". " so that each clause becomes one CRLF-separated line
            // for CreatedHelper. A null sigEdtMan is treated as an empty string.
            string[] sigEdt_lines = Regex.Split(sigEdtMan ?? "", @",\s|\.\s");
            Created = CreatedHelper.get_Created_form_Description_string(sigEdt_lines.JoinArray("\r\n"), this, true);
            // The circa text wins when no Created date was found or when it is longer. For
            // example, a found "1965" (4 characters) loses to "circa 1965" (10 characters), which
            // then goes through fix_Year with the maker.
            if (created != null && (Created == null || Created.Length < created.Trim().Length))
            {
                Created = CreatedHelper.fix_Year(created.Trim(), maker);
            }

          

            Match m;
            // Moves the last comma clause containing "printed" from Medium to Created. For
            // example, "screenprint in colours, printed by Studio X." leaves Medium "screenprint
            // in colours" and appends ", printed by Studio X" to Created, or makes it that clause
            // alone when Created is null.
            if (Medium != null && (m = Regex.Match(Medium, "^(?<m>.+)(?<p>,[^,]*printed[^,]+)")).Success)
            {
                Medium = m.Groups["m"].Value;
                Created += m.Groups["p"].Value.TrimEnd('.');
            }


            Currency = ((string)json_lot["currencySign"]).Trim();
            string low = json_lot["lowEstimate"].ToString();
            // A JSON null lowEstimate gives an empty string, so Estimate stays null. 1000 and 2000
            // give "1000-2000", and both zero gives "0-0", which is cleared to null.
            if (!String.IsNullOrEmpty(low))
            {
                Estimate = low + "-" + json_lot["highEstimate"].ToString();
                if (Estimate == "0-0") Estimate = null;

            }
            Realized = json_lot["hammerPlusBP"].ToString();
            if (Realized == "0") Realized = null;
            Image = ((string)json_lot["imagePath"]).Trim();
            if (Image.StartsWith("/"))
            {
                m = Regex.Match(URL.ToString(), @"/detail/(?<p>.+)$");
                if (m.Success)
                {
                    Image = "https://www.phillips.com/xigen/lotimg/" + m.Groups["p"].Value;
                }
                else
                {
                    Image = URL.Scheme +"://"+ URL.Host + Image;
                }
            }


            // True when the whole word "signed" appears, in any case, in sigEdtMan or
            // artistInscription. "Unsigned" does not match, because no word boundary precedes its
            // "signed".
            Signed = Regex.IsMatch(sigEdtMan + "\n" + (string)json_lot["artistInscription"], @"\bsigned\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Edition = EditionHelper._get_Edition(this, sigEdtMan ?? "");
            Condition = ((string)json_lot["condition"]).HtmlToText();
            Provenance = ((string)json_lot["provenance"]).HtmlToText();
            ExhibitionHistory = ((string)json_lot["exhibited"]).HtmlToText();
            CatalogueNotes = ((string)json_lot["essay"]).HtmlToText();
        }

        /// <summary>
        /// Returns null when the key is absent or holds a JSON null; otherwise the value is trimmed
        /// and converted from HTML to text.
        /// </summary>
        private static string get_json_str_if_exist(JToken json_lot, string field_name)
        {
            JToken token = json_lot[field_name];
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            return ((string)token).Trim().HtmlToText();
        }

        

        /// <summary>
        /// Fetches the page as UTF-8 and captures the array body of "var lotsData = [...];" from
        /// one line, up to its last "];". It wraps the body back in brackets and returns the
        /// MakerId of the entry whose LotNumber text equals lot_num. A missing script gives a
        /// Warning and null; a missing lot gives null without a Warning.
        /// </summary>
        private string get_maker_id(string lot_num)
        {
            string html = HTTPHelper.get_page_html(URL, Encoding.UTF8);
            Match m = Regex.Match(html, @"var lotsData = \[(?<json>.*)\];");
            if (!m.Success)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get Json data to extract MakerId."));
                return null;
            }

            string lots_ar_str = m.Groups["json"].Value;
            JToken[] lots = JsonConvert.DeserializeObject<JToken>("[" + lots_ar_str + "]").ToArray();
            foreach (JToken lot_object in lots)
            {
                if (lot_object["LotNumber"].ToString() == lot_num.ToString())
                {
                    return lot_object["MakerId"].ToString();
                }
            }
            return null;
        }

        
         

    
        /// <summary>
        /// For ".../detail/artist-name/NY010118/5", sale_id is "NY010118" and lot_id is "5". Both
        /// outputs are null when the pattern is absent.
        /// </summary>
        private static bool get_sale_and_lot_ids(SiteCrawlParams crawlParam, out string sale_id, out string lot_id)
        {
            sale_id = lot_id = null;
            Match m = Regex.Match(crawlParam.Url.ToString(), @"/detail/([^/]+)/(?<sale_id>[^/]+)/(?<lot_id>[^/]+)");
            if (!m.Success)
                return false;
            sale_id = m.Groups["sale_id"].Value;
            lot_id = m.Groups["lot_id"].Value;
            return true;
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

        public string Estimate
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public string FullDescription
        {
            get;
            private set;
        }

        public string Provenance
        {
            get;
            private set;
        }

        public Artists Artist
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public virtual string Currency
        {
            get;
            private set;
        }

        public string Measure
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

        public string CatalogueNotes
        {
            get;
            private set;
        }

        public string Image
        {
            get;
            private set;
        }

        public Stream ImageStream
        {
            get;
            private set;
        }

        public string Created
        {
            get;
            private set;
        }

        public string Edition
        {
            get;
            private set;
        }

        public string Medium
        {
            get;
            private set;
        }

        public string Condition
        {
            get;
            private set;
        }

        public string ExhibitionHistory
        {
            get;
            private set;
        }

        public bool? Signed
        {
            get;
            private set;
        }

        /// <summary>
        /// Recomputed from Measure on every access.
        /// </summary>
        public Dimensions Dimension
        {
            get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); }
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && PhillipsHelper.IsPhillipsLotPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Phillips Single Lot Crawling Tool";
            }
        }
    }

}
