/*
 * Reads an auction's whole lot list from the site's catalogue JSON and turns each entry into an
 * ArtAndObjectLot. InternalInit derives the catalogue page from the given URL and fetches it to
 * find the numeric catalogue id. It then fetches the auction-service JSON for that id and passes
 * each "lot" entry to get_Lot_members, whose fields go to the lot's event constructor. The static
 * methods are shared with ArtAndObjectLot, and they report through the ParserBase passed to them:
 * failures as Errors that end the parse, doubtful data as Warnings.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CalleNix.Sites.ArtAndObject.DO;

namespace CalleNix.Sites.ArtAndObject
{
    public class ArtAndObjectEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Stays null until InternalInit has loaded the catalogue; Lots and HasLots read it.
        /// </summary>
        IEnumerable<ArtAndObjectLot> lots = null;
        private const string NZD = "NZD";

        internal ArtAndObjectEvent()
        {
        }
        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            LotDO[] json_ar; Uri catalog_url;
            // On failure the helper has already recorded an Error, so returning here leaves the
            // status at Error and lots null.
            if (!get_catalog_json_ar(this, Url, out json_ar, out catalog_url)) return;

            var tmp_lots = new List<ArtAndObjectLot>();
            foreach (var json_set in json_ar)
            {
                // The JSON array can hold entries of other types; only "lot" entries become lots.
                if (json_set.type != "lot") continue;

                // These start as null because get_Lot_members takes them by ref and sets each only
                // when it finds a matching line.
                string currency = null, estimate = null, realized = null, provenance = null, exhibitionHistory = null;
                Uri lot_url; string lot_no, artist, name, image_url, measure, medium; bool? signed;
                string created, edition;
                get_Lot_members(this, catalog_url, json_set, ref currency, ref estimate, ref realized, 
                    ref provenance, ref exhibitionHistory, 
                    out lot_url, out lot_no, out artist, out name, out image_url, out measure, out medium, out signed, out created, out edition);

                tmp_lots.Add(
                    new ArtAndObjectLot(lot_url,
                        lot_no, artist, name, image_url, measure, medium, signed, created, currency, estimate, realized,
                        provenance, exhibitionHistory, edition));
                // With MaxLotsCount 5, the loop stops right after the fifth lot is added; 0 means
                // no limit.
                if (this.MaxLotsCount != 0 && tmp_lots.Count >= this.MaxLotsCount)
                {
                    break;
                }
            }
            lots = tmp_lots;
            SetStatus(ParseStatus.Success);
        }

        #region Shared_Statics
        public static bool get_catalog_json_ar(ParserBase pb, Uri Url, out LotDO[] json_ar, out Uri catalog_url)
        {
            json_ar = null;

            // Keeps only the scheme, host and path, and turns an "/auction/" or
            // "/auction-history/summary/" segment into "/catalogue/". So
            // "/auction/123/spring-sale" becomes "/catalogue/123/spring-sale", and a query or a
            // fragment such as "#large/987" is dropped.
            catalog_url = new Uri(Url.Scheme + "://" + Url.Host + RegexHelper.Replace("/(auction-history/summary|auction)/", Url.AbsolutePath, "/catalogue/"));
            // A path that contains neither segment nor "/catalogue/" cannot be mapped and is
            // reported as an Error.
            if (!RegexHelper.IsMatch(catalog_url.AbsolutePath, "/catalogue/"))
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Error, "Unexpected crawlParam.Url."));
                return false;
            }
            string html;
            try { html = Extentions.GetHttpResponse(Extentions.CreateRequest(catalog_url)).Response; }
            catch (Exception) { pb.SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to load catalog Page.")); return false; }
            // The catalogue page holds a call such as "Catalogue(4521);", and its digits are the
            // id used for the JSON request.
            var catalog_json_id = RegexHelper.GetValue("Catalogue\\((?<id>\\d+)\\);", html, "id");
            if (catalog_json_id == null)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get catalog catalog_json_id."));
                return false;
            }
            // The handler's response is read as UTF-8 and deserialized into an array of LotDO
            // records.
            Uri auction_details_uri = new Uri(catalog_url.Scheme + "://" + catalog_url.Host + "/handlers/AuctionServices.ashx?auctionId=" + catalog_json_id);
            string history_json;
            try { history_json = HTTPHelper.get_page_html(auction_details_uri, System.Text.Encoding.UTF8); }
            catch (Exception) { pb.SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to load auction_json_details Page.")); return false; }
            json_ar = history_json.JsonToObject<LotDO[]>();
            return true;
        }

        /// <summary>
        /// Fills one lot's fields from a LotDO. The ref values keep what the caller passed when no
        /// matching price or provenance line is found. Warnings go to pb and never stop the lot.
        /// </summary>
        public static void get_Lot_members(ParserBase pb,
            Uri catalog_url,
            LotDO lot_do,
            ref string currency,
            ref string estimate,
            ref string realized,
            ref string provenance,
            ref string exhibitionHistory,
            out Uri lot_url,
            out string lot_no,
            out string artist,
            out string name,
            out string image_url,
            out string measure,
            out string medium,
            out bool? signed,
            out string created,
            out string edition
            )
        {
            lot_no = lot_do.order;
            // The lot link is the catalogue path cut to its first two segments, plus "#large/" and
            // the lot id. For example, "/catalogue/123/spring-sale/page2" with id 987 gives
            // "/catalogue/123/spring-sale#large/987", the form that ArtAndObjectLot.InternalInit
            // reads back.
            lot_url = new Uri(catalog_url.Scheme + "://" + catalog_url.Host + RegexHelper.GetValue("^(?<min_abs_path>/catalogue/[^/]+/[^/]+)", catalog_url.AbsolutePath, "min_abs_path") + "#large/" + lot_do.id);
            measure = lot_do.size;
            // The short description is split on commas with the medium expected first, so a medium
            // that contains a comma is cut at it.
            var description_lines = lot_do.description.Split(',').Select(s => s.Trim()).ToList();
            created = null;
            if (MediumHelper.is_medium_line(description_lines[0]))
            {
                var medium_line = description_lines[0];
                // A trailing parenthesis with two digits in a row is taken as the creation date.
                // "oil on canvas (1965)" gives medium "oil on canvas" and created "1965", while
                // "(detail)" has no digits and stays part of the medium.
                var _match = System.Text.RegularExpressions.Regex.Match(medium_line, @"^(?<medium>.+)\s+\((?<created>.*\d{2}.*)\)\s*$");

                if (_match.Success)
                {
                    medium = _match.Groups["medium"].Value;
                    created = _match.Groups["created"].Value;
                }
                else medium = medium_line;
            }
            else
            {
                medium = null;
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Medium is not recognized by MediumHelper.is_medium_line."));
            }
            edition = EditionHelper.get_Edition(pb, description_lines.ToArray());
            var signed_str = lot_do.signed;
            // Stays null for an empty signature text. Otherwise Signed is true or false depending
            // on whether the word "signed" appears.
            signed = null;
            if (signed_str != "")
            {
                signed = RegexHelper.IsMatch(signed_str, @"\bsigned\b") ? true : false;
                // Reads a year after "dated", either four digits or a curly quote with two digits,
                // so "signed and dated 1972" gives "1972". This year replaces a date taken from
                // the medium line, and a Warning is added when both exist.
                var created_tmp = RegexHelper.GetValue(@"dated\s+(?<year>(‘\d{2}|\d{4}))", signed_str, "year");
                if (created != null && created_tmp != null)
                {
                    pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Created could not implicitly be determined."));
                }
                if (created_tmp != null) created = created_tmp;
            }
            // The text is decoded before splitting, so the "<br/>" separators must be present in
            // the decoded text.
            var prices_details_str = Extentions.HtmlDecode(lot_do.price);
            get_estimate_and_realized_price(pb, prices_details_str, ref currency, ref estimate, ref realized);
            artist = lot_do.artist.Trim();
            // Runs after both date sources are settled, so whichever one won goes through fix_Year
            // together with the artist.
            created = CreatedHelper.fix_Year(created, artist);
            name = lot_do.title.Trim();
            image_url = catalog_url.Scheme + "://" + catalog_url.Host + lot_do.imageLarge;

            var longdescription_str = Extentions.ClearHTML(lot_do.longdescription);
            if (longdescription_str != "")
                get_provenance_and_exhibitionHistory_from_description(pb, longdescription_str, ref provenance, ref exhibitionHistory);
            // The technique text is scanned into its own pair so that its values can be compared
            // with those from the long description instead of overwriting them.
            string technique_provenance = null, technique_exhibitionHistory = null;
            var technique_str = lot_do.technique.Trim();
            if (technique_str != "")
            {
                get_provenance_and_exhibitionHistory_from_description(pb, technique_str, ref technique_provenance, ref technique_exhibitionHistory);

                // The long description has priority: technique values only fill fields that are
                // still null, and differing values add a Warning.
                if (provenance == null) provenance = technique_provenance;
                else
                    if (provenance != null && technique_provenance != null && provenance != technique_provenance)
                        pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "longdescription_provenance != technique_provenance."));
                if (exhibitionHistory == null) exhibitionHistory = technique_exhibitionHistory;
                else
                    if (exhibitionHistory != null && technique_exhibitionHistory != null && exhibitionHistory != technique_exhibitionHistory)
                    pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "exhibitionHistory != exhibitionHistory."));
            }
        }

        public static void get_provenance_and_exhibitionHistory_from_description(ParserBase pb,
            string description,
            ref string provenance,
            ref string exhibitionHistory)
        {
            // Entries are separated by " ." (space, then dot). "Provenance: Private collection .
            // Exhibited (touring): Main Gallery" gives provenance "Private collection" and
            // exhibition history "Main Gallery".
            var clear_description_ar = description.Split(new string[] { " ." }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => line.Trim() != "")
                .Select(line => line.Trim()).ToArray();
            foreach (var desc_line in clear_description_ar)
            {
                var _provenance = RegexHelper.GetValue(@"Provenance:\s*(?<prov>.*)", desc_line, "prov");
                // The first value found wins. A second Provenance line, or any line when the
                // caller already passed a value, only adds a Warning.
                if (_provenance != null)
                    if (provenance != null)
                        pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Provenance already detected."));
                    else provenance = _provenance;
                else
                {
                    // Accepts "Exhibited:" or "Exhibited" with a parenthesised note before the
                    // colon; a line that matches neither pattern gives a Warning.
                    var _exhibitionHistory = RegexHelper.GetValue(@"Exhibited\s*(\([^:]+\))?:\s*(?<exh>.*)", desc_line, "exh");
                    if (_exhibitionHistory != null)
                        if (exhibitionHistory != null)
                            pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "exhibitionHistory already detected."));
                        else exhibitionHistory = _exhibitionHistory;
                    else
                        pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Undetected Description Line."));
                }
            }
        }

        public static void get_estimate_and_realized_price(
            ParserBase pb,
            string prices_details_str,
            ref string currency,
            ref string estimate,
            ref string realized)
        {

            var _price_ar = prices_details_str.Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => line.Trim() != "")
                .Select(line => line.Trim()).ToArray();

            foreach (var price_line in _price_ar)
            {
                // A line counts as an estimate only when the collection holds all three requested
                // groups: currency text, lower bound and upper bound.
                var est_collection = RegexHelper.GetGroupCollection(@"Estimated price\s*(?<cur>[^\d]+)\s*(?<est_from>[\d,\s]+)\s*‑[^\d]+(?<est_to>[\d,\s]+)",
                    price_line, new[] { "cur", "est_from", "est_to" });
                if (est_collection.Count == 3)
                {
                    // Currency is set to NZD, whatever text the cur group captured.
                    currency = NZD;
                    // Spaces are removed but thousands commas are kept: "Estimated price $ 2,000 ‑
                    // $ 3,000" gives "2,000-3,000".
                    estimate = RegexHelper.Replace(@"\s", est_collection["est_from"].Trim(), "") + "-" + RegexHelper.Replace(@"\s", est_collection["est_to"].Trim(), "");
                    continue;
                }
                var realized_collection = RegexHelper.GetGroupCollection(@"Price realised\s*(?<cur>[^\d]+)\s*(?<realized_price>[\d,\s]+)",
                    price_line, new[] { "cur", "realized_price" });
                if (realized_collection.Count == 2)
                {
                    currency = NZD;
                    // For example, "Price realised $ 4 500" gives "4500".
                    realized = RegexHelper.Replace(@"\s", realized_collection["realized_price"].Trim(), "");
                    continue;
                }
                // A line that matches neither form is only reported and leaves estimate and
                // realized unchanged.
                pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Undetected Price Line."));
            }
        }

        #endregion Share

        public IEnumerable<ILot> Lots
        {
            get
            {
                return this.lots.Cast<ILot>();
            }
        }

        public bool HasLots
        {
            get
            {
                return this.Lots.Count() > 0;
            }
        }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Accepts only Details crawls of pages that ArtAndObjectHelper recognises as event
            // pages.
            return crawlParam.Type == CrawlType.Details && ArtAndObjectHelper.IsArtAndObjectEventPage(crawlParam);
        }

        public override string ToolName => "ArtAndObject Event Crawling New Tool";

        public event Events.ErrorEventHandler OnCrawlError;
    }
}
