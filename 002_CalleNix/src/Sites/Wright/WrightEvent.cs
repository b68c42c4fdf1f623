/*
 * Downloads one auction event page and turns its lot listing into WrightLot objects, exposed
 * through the IEvent interface. InternalInit reads the page URL from the crawl parameters, fetches
 * the HTML and tries three XPath layouts in turn to find the lot containers. The two newer layouts
 * share a parser that looks up each field by class name, while the oldest layout walks paragraph
 * children and picks the field from each paragraph's class. Problems are reported through
 * SetStatus as errors or warnings, and success is reported only after the lots field is replaced.
 * MaxLotsCount must be set before InternalInit runs to cap the number of lots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using CalleNix.Interfaces;
using CalleNix.Helpers;
using Newtonsoft.Json;

namespace CalleNix.Sites.Wright {
    /// <summary>
    /// Lots and HasLots reflect only what the last completed InternalInit stored; before that they
    /// are empty.
    /// </summary>
    public class WrightEvent : ParserBase, IEvent {

        /// <summary>
        /// Starts as an empty list so Lots and HasLots work before parsing and after an aborted
        /// parse.
        /// </summary>
        private IEnumerable<WrightLot> lots = new List<WrightLot>();      

        internal WrightEvent () {
        }
        public Uri Url { get; set; }

        /// <summary>
        /// Parses the whole event page in one pass; lots are kept in page order and may be cut
        /// short by MaxLotsCount.
        /// </summary>
        internal override void InternalInit (SiteCrawlParams crawlParam) {
            this.Url = crawlParam.Url;

            // A new cookie container per call, so no cookies carry over between events.
            var cookie = new System.Net.CookieContainer ();
            var html = HTTPHelper.get_html_Request_with_Cookie (Url, cookie, null);

            var doc = new HtmlDocument ();
            doc.LoadHtml (html);

            // Lots are collected locally and stored in the field only at the end. The abort path
            // returns before the field is set, leaving it empty, and before success is reported.
            var lots= new List<WrightLot>();

            // When this first selector matches, the else branch at the end (the old layout) runs;
            // the two newer layouts below are only tried when it finds nothing.
            var lots_col = doc.DocumentNode.SelectNodes ("//div[@class='items']/div[@class='item']");
            if (lots_col == null) {// 2016-08-07 : <div class=item> are not childs of <div class=items> 
                lots_col = doc.DocumentNode.SelectNodes ("//div[@class='inner-container']/div[contains(@class,'item') and @data-index-type='grid']");
                if (lots_col == null) {// 2018-01-04 : <div class=item> are not childs of <div class=inner-container> 
                    // Last fallback; if the mosaic layout is also absent, parsing stops with an
                    // error and the lot list stays empty.
                    lots_col = doc.DocumentNode.SelectNodes ("//div[@class='inner-container']/div[contains(@class,'item') and @data-index-type='mosaic']");
                    if (lots_col == null) {
                        SetStatus (new ParseExeption (ExeptionLevel.Error, "Could not retrieve lots_col. Aborting."));
                        return;
                    }
                }
                               
                // Only the link is required here; every other field is optional and stays null
                // when its element is missing.
                foreach (var lot_el in lots_col) {
                    Uri lot_uri = null;
                    string lot_num = null;
                    string artist_name = null;
                    string artist_living = null;
                    string lot_name = null;
                    string lot_estimate= null;
                    string lot_result = null;                   
                    // A lot without a link or href is skipped entirely and not added.
                    var link_el = lot_el.SelectSingleNode (".//a[contains(@class,'link')]");
                    if (link_el == null) {
                        SetStatus (new ParseExeption (ExeptionLevel.Error, "Could not retrieve Lot link_el. Skeeping Lot."));
                        continue;
                    }
                    var href_attr = link_el.Attributes ["href"];
                    if (href_attr == null) {
                        SetStatus (new ParseExeption (ExeptionLevel.Error, "Could not retrieve Lot link_href. Skeeping Lot."));
                        continue;
                    }
                    if (!Uri.TryCreate (Url.Scheme + "://" + Url.Host + href_attr.Value, UriKind.Absolute, out lot_uri)) {
                        SetStatus (new ParseExeption (ExeptionLevel.Error, "Failed to parse Lot link Uri. Skeeping Lot."));
                        continue;
                    }

                    // Without a text block the lot is still added, carrying only its URI.
                    var text_el = lot_el.SelectSingleNode (".//div[@class='text' or @class='inner']");
                    if (text_el == null) {
                        SetStatus (new ParseExeption (ExeptionLevel.Error, "Could not retrieve Lot text_el. Ignoring."));
                    } else {
                      
                        var lot_num_el = text_el.SelectSingleNode (".//*[@class='lot_no']");
                        if (lot_num_el == null)
                            SetStatus (new ParseExeption (ExeptionLevel.Error, "Could not retrieve Lot num_el. Ignoring."));
                        else 
                            lot_num = lot_num_el.InnerText.Trim();                   

                        // The union covers both artist markups; SelectSingleNode returns the first
                        // match in document order.
                        var artist_name_el = text_el.SelectSingleNode ("./div[@class='artist_name'] | ./div[@class='artist']//span[@class='name']");
                        if (artist_name_el != null) //Not mandatory 
                            artist_name = artist_name_el.InnerText.HtmlDecode().Trim();                  

                        var artist_reference_el = text_el.SelectSingleNode ("./div[@class='artist_date']");
                        if (artist_reference_el != null) //Not mandatory
                            artist_living = artist_reference_el.InnerText.HtmlDecode().Trim();

                        var lot_name_el = text_el.SelectSingleNode (".//div[@class='name' or @class='title']");
                        if (lot_name_el == null) {
                            SetStatus (new ParseExeption (ExeptionLevel.Error, "Could not retrieve Lot name. Ignoring."));
                        } else {
                            lot_name = lot_name_el.InnerText.HtmlDecode().Trim();
                        }

                        // remove_header drops the leading label, e.g. "Estimate: $1,000–2,000"
                        // becomes "$1,000–2,000".
                        var lot_estimate_el = text_el.SelectSingleNode ("./div[@class='estimate']");
                        if (lot_estimate_el != null) //Not mandatory
                            lot_estimate = remove_header (lot_estimate_el.InnerText.HtmlDecode()).Trim();

                        // Upcoming lots have no result block, so its absence is silent; a block
                        // without the value span only raises a warning.
                        var result_block_el = text_el.SelectSingleNode ("./div[@class='result']");
                        if (result_block_el != null) {//Not mandatory for current lots
                            var lot_result_el = result_block_el.SelectSingleNode (".//span[@class='caption_numberic_value']");
                            if (lot_result_el == null) {
                                SetStatus (new ParseExeption (ExeptionLevel.Warning, "expecting Realized element."));
                            } else {
                                lot_result = lot_result_el.InnerText.HtmlDecode().Trim();
                            }
                        }
                        
                    }
                    // Added even when some fields are null.
                    lots.Add (new WrightLot (lot_uri, lot_num, artist_name, artist_living, lot_name, lot_estimate, lot_result));
                 
                    //list is sorted so we can break here to limitate the lots count. 
                    if (MaxLotsCount != 0 && lots.Count >= MaxLotsCount)
                        break;
                }                      
            } else {// OLD CODE           
                foreach (var lot_el in lots_col) {
                    Uri lot_uri = null;
                    string lot_num = null;
                    string artist_name = null;
                    string artist_living = null;
                    string lot_name = null;
                    // Estimate and result default to empty strings here, unlike the null defaults
                    // in the newer parser.
                    string lot_estimate="";
                    string lot_result = "";

                    // Element order is checked against this array, which leaves out
                    // whitespace-only text nodes so indentation does not shift positions.
                    var lot_childs = get_childs_ar (lot_el);

                    /*******link_el********************************/
                    var link_el = lot_el.SelectSingleNode ("./a[@class='item_link']");
                    if (link_el == null) {
                        SetStatus (new ParseExeption (ExeptionLevel.Error, "Could not retrieve lot_link_el. Ignoring."));
                    } else {
                        if (link_el != lot_childs [0])
                            SetStatus (new ParseExeption (ExeptionLevel.Warning, "lot_link_el is expected to be First Child. Ignoring."));

                        var href_attr = link_el.Attributes ["href"];
                        if (href_attr == null) {
                            SetStatus (new ParseExeption (ExeptionLevel.Error, "Could not retrieve lot_href_attr. Ignoring."));
                        } else {
                            // new Uri throws on a malformed string instead of skipping the lot as
                            // TryCreate does above.
                            lot_uri = new Uri (Url.Scheme + "://" + Url.Host + href_attr.Value);
                        }
                    }

                    /*******text_el********************************/
                    var text_el = lot_el.SelectSingleNode ("./div[@class='text']");
                    // A misplaced text block is only a warning; parsing continues with whatever
                    // SelectSingleNode found.
                    if (lot_childs.Length < 2 || text_el != lot_childs [1])
                        SetStatus (new ParseExeption (ExeptionLevel.Warning, "text_el is expected to be Second Child. Ignoring."));

                    // Without a text block there are no details, so the lot is reported and skipped below.
                    var details_col = text_el == null ? null : text_el.SelectNodes (".//p|.//div");
                    if (details_col == null) {
                        SetStatus (new ParseExeption (ExeptionLevel.Error, "Could not retrieve details_col. Ignoring."));
                    } else {
                        for (int i = 0; i < details_col.Count; i++) {
                            var details_el = details_col [i];
                            var details_val = details_el.InnerText.HtmlDecode().Trim();
                            //gestion handmade
                            if (details_el.Name == "div") {
                                // A div holding living years becomes artist_living wrapped in
                                // parentheses with a leading space, e.g. "1900–1980" gives "
                                // (1900–1980)".
                                if (is_living_years (details_val)) {
                                    artist_living = " ("+details_val+")";
                                    continue;
                                }
                                if (details_val == "")
                                    continue;
                                // After this warning the div also fails the paragraph check below,
                                // which warns again and skips it.
                                SetStatus (new ParseExeption (ExeptionLevel.Warning, "Unexpected details line. Ignoring."));
                            }
                            //pending values
                            if (details_el.Name != "p") {
                                SetStatus (new ParseExeption (ExeptionLevel.Warning, string.Format("Unexpected details tag ({0}). Ignoring.", details_el.Name)));
                                continue;
                            }
                            //remove usefull headers from de text result
                            details_val = remove_header (details_val);

                            // A paragraph without a class falls to the default warning.
                            switch (details_el.GetAttributeValue ("class", "")) {
                            // Values here already have their label removed, so "Lot 12" style text
                            // with no colon is kept whole.
                            case "lot_no":
                                lot_num = details_val;
                                break;
                            case "artist_name":
                                artist_name = details_val;
                                break;
                            case "name":
                                lot_name = details_val;
                                break;
                            case "estimate":
                                lot_estimate = details_val;
                                break;
                            case "result":
                                lot_result = details_val;
                                break;
                            default:
                                SetStatus (new ParseExeption (ExeptionLevel.Warning, "Unhandled details_el. Ignoring."));
                                break;
                            }                             
                        }
                        // Only lots with a details collection are added; this break leaves the
                        // outer foreach, since the for loop has already closed.
                        lots.Add (new WrightLot (lot_uri, lot_num, artist_name, artist_living, lot_name, lot_estimate, lot_result));

                        //list is sorted so we can break here to limitate the lots count. 
                        if (MaxLotsCount != 0 && lots.Count >= MaxLotsCount) 
                            break;                     
                    }

                    // Anything beyond the link and text children is flagged but not parsed.
                    if (lot_childs.Length > 2)
                        SetStatus (new ParseExeption (ExeptionLevel.Warning, "Unhandled lot_el Childes. Ignoring."));

                }               
            }
            // The field is replaced only after a full pass, so an earlier abort leaves the
            // previous value in place.
            this.lots = lots;
            SetStatus (ParseStatus.Success);
        }
      
        static bool is_living_years(string val){
            // Matches anywhere in the string: four digits, an en dash, four digits, or "b."
            // followed by four digits such as "b.1950"; a plain hyphen as in "1900-1980" does not
            // match.
            return Regex.IsMatch(val, @"\d{4}–\d{4}|b\.\d{4}");
        }
        public static string remove_header(string val){
            // Removes everything up to the first colon plus the whitespace after it, e.g. "Result:
            // $5,000" gives "$5,000"; text without a colon, or starting with one, is returned
            // unchanged.
            return Regex.Replace(val, @"^[^:]+:\s*", "");
        }

        static HtmlNode[] get_childs_ar(HtmlNode lot_el){
            // Only whitespace-only text nodes are dropped; comments and non-empty text nodes stay
            // in the array.
            return lot_el.ChildNodes.Where (node => !(node.Name == "#text" && node.InnerText.Trim() == "")).ToArray ();
        }

        public IEnumerable<ILot> Lots { 
            // The cast is lazy and runs again on each enumeration.
            get { return lots.Cast<ILot>(); }
        }
        public bool HasLots { 
            // Count() enumerates the whole casted sequence each time it is read.
            get { return Lots.Count () > 0; }
        }
        /// <summary>
        /// Zero (the default) means all lots are parsed.
        /// </summary>
        public int MaxLotsCount { get; set; }      

        #region implemented abstract members of ParserBase
        public override bool CanParseThisURL (SiteCrawlParams crawlParam){
            // Accepts only Details crawls that the helper recognises as an event page.
            return crawlParam.Type == CrawlType.Details && WrightHelper.IsWrightEventPage (crawlParam);
        }

        public override string ToolName { get { return "Wright Event Crawling New Tool"; } }
        #endregion	
        #region IEvent implementation
        public event Events.ErrorEventHandler OnCrawlError;
        #endregion    
    }
}
