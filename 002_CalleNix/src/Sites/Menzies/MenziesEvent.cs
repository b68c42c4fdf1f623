/*
 * Reads a Menzies sale listing and builds MenziesLot objects straight from the grid cells, with no
 * request per lot. Page 1 is fetched with all=1. The last page number is read from the pager, and
 * each later page is fetched with all=1 plus page=i. Every cell gives a lot number, artist, title
 * link and prices. A cell missing any of the first three is skipped with a Warning. MaxLotsCount
 * caps the total, and 0 means no cap. get_prices is static and also parses a single lot's detail
 * block in MenziesLot, so both kinds of page go through one set of price patterns.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CalleNix.Interfaces;
using System.Collections.Specialized;
using System.Web;

namespace CalleNix.Sites.Menzies
{
    /// <summary>
    /// Parses a Menzies sale listing page by page. It builds one MenziesLot per grid cell from
    /// the listing alone, so lot pages are not fetched here.
    /// </summary>
    public class MenziesEvent : ParserBase, IEvent
    {
        /// <summary>
        /// This is the crawl URL as given. Every page request is built from it with a fresh query,
        /// and lot links borrow its scheme and host.
        /// </summary>
        private Uri url;
        private CrawlType type;

        private IEnumerable<MenziesLot> lots;

        internal MenziesEvent() { }

        

        public Uri Url
        {
            get
            {
                return url;
            }
        }


        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.url = crawlParam.Url;
            // ParseQueryString drops the leading "?", so this yields an empty editable collection.
            // The first request therefore carries only all=1.
            NameValueCollection qs = HttpUtility.ParseQueryString("?");
            qs["all"] = "1";

            Uri url = Helpers.HTTPHelper.set_URL_Query(this.url, qs);

            string html = url.CreateRequest().GetHttpResponse().Response;

            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            // The last page number comes from "page=N" in the pager-last link, or else from the
            // text of the last numbered pager item. A listing without either fits on one page. If
            // that number is 0 or less, no page is read and the event ends as Success with no lots.
            int pages = -1;
            var last_page_el = doc.DocumentNode.SelectSingleNode("//li[contains(@class,'pager-last')]/a");
            if (last_page_el != null)
            {
                // The first "page=" digits in the href give the count. For example,
                // "?all=1&page=7" yields 7.
                var match = Regex.Match(last_page_el.Attributes["href"].Value, @"page=(?<page>\d+)");
                if (!match.Success)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get Last page number. Aborting."));
                    return;
                }
                if (!int.TryParse(match.Groups["page"].Value, out pages))
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get Last page number. Aborting."));
                    return;
                }

            }
            else
            {
                // Here the count comes from the text of the last numbered pager item. For example,
                // "5" yields 5; int.TryParse tolerates surrounding whitespace but fails on
                // non-digits.
                last_page_el = doc.DocumentNode.SelectSingleNode("//li[contains(@class,'pager-item')][last()]");
                if (last_page_el == null)
                    pages = 1;
                else if (!int.TryParse(last_page_el.InnerText, out pages))
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get Last page number. Aborting."));
                    return;
                }
            }

            var _lots = new List<MenziesLot>();
            // Stops after the last page or once MaxLotsCount lots are held. With MaxLotsCount 30
            // and 24 cells per page, page 1 adds 24, page 2 stops at 30, and page 3 is never
            // requested.
            for (int i = 1; i <= pages && (MaxLotsCount == 0 || _lots.Count < MaxLotsCount); i++)
            {
                // Page 1 reuses the document already loaded for the page count. Only later pages
                // cause a new request.
                if (i > 1)
                {
                    qs = HttpUtility.ParseQueryString("?");
                    qs["all"] = "1";
                    qs["page"] = i.ToString();
                    
                    url = Helpers.HTTPHelper.set_URL_Query(this.url, qs);
                    html = url.CreateRequest().GetHttpResponse().Response;
                    doc.LoadHtml(html);
                }

                // Cells are matched by the "grid views-col col-" class prefix. A page with none
                // ends the event with an Error. Lots gathered from earlier pages are then not
                // stored, because the assignment after the loop is never reached.
                var lots_el_col = doc.DocumentNode.SelectNodes(@"//div[@class[starts-with(.,'grid views-col col-')]]");

                if( lots_el_col.IsNullOrEmpty() )
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lots_el_col on page = " + i));
                    return;
                }

                foreach (var lot_el in lots_el_col)
                {

                    #region lot_n
                    var lot_n_el = lot_el.SelectSingleNode(@"./div/div[@class[starts-with(.,'views-field views-field-field-external-lot-')]]/div[@class='field-content']");
                    if (lot_n_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get lot_n element. ignoring Lot."));
                        continue;
                    }
                    // The lot number is the last run of non-space characters after "LOT", matched
                    // without regard to case, and it must end the text. For example, "Lot 12A"
                    // gives "12A", while "Lot 12 withdrawn" fails and the lot is skipped.
                    var lot_n_match = Regex.Match(lot_n_el.InnerText, @"LOT\s+(?<lot_n>[^\s]+)$", RegexOptions.IgnoreCase);
                    if (!lot_n_match.Success)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpected Lot Number syntax. ignoring Lot."));
                        continue;
                    }
                    var lot_n = lot_n_match.Groups["lot_n"].Value;
                    #endregion


                    #region Artist
                    var _artist_el = lot_el.SelectSingleNode(@".//div[contains(@class, 'views-field-field-artistname')]//a");
                    string _artist = null;
                    if (_artist_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Artist element not found. ignoring Lot."));
                        continue;
                    }
                    else { _artist = _artist_el.InnerText.HtmlDecode(); }
                    #endregion


                    #region Name
                    var name_el = lot_el.SelectSingleNode(@"./div/div/div[@class='artwork-title']/a");
                    string name = null;
                    if (name_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Artwork Title element not found. ignoring Lot."));
                        continue;
                    }
                    else { name = name_el.InnerText.HtmlDecode(); }
                    #endregion


                    #region URL
                    var lot_url = new Uri(this.url.Scheme + "://" + this.url.Host + name_el.Attributes["href"].Value);
                    #endregion

                    #region Prices
                    string estimate, currency, realized;
                    get_prices(this, lot_el, out estimate, out currency, out realized);
                    #endregion

                    _lots.Add(new MenziesLot(lot_url, lot_n, _artist, name, estimate, currency, realized));
                    // This leaves the cell loop once the cap is reached. The outer loop condition
                    // then stops any further page requests.
                    if (MaxLotsCount != 0 && _lots.Count >= MaxLotsCount)
                        break;



                }

            }


            lots = _lots;



            
            SetStatus(ParseStatus.Success);
        }


        /// <summary>
        /// Parses the estimate and hammer price inside lot_el. Any price not found stays null.
        /// Estimate and realized price are each returned with their currency prefix, and the
        /// currency from the realized price, when present, replaces the one from the estimate.
        /// Problems are reported as Warnings on pb, the parser passed in, never as Errors.
        /// </summary>
        public static void get_prices(ParserBase pb, HtmlNode lot_el, out string estimate, out string currency, out string realized)
        {
            estimate = null;
            currency = null;
            realized = null;

            var est_el = lot_el.SelectSingleNode(@"./div/div/div[@class='views-field views-field-field-high-estimate']/div[@class='field-content']");
            // In XPath "and" binds tighter than "or". This matches a div carrying both views-field
            // and the hammer-bp class, or any div with the hammer class.
            var realized_el = lot_el.SelectSingleNode(@"./div/div/div[contains(@class, 'views-field') and contains(@class, 'views-field-field-hammer-bp') or contains(@class, 'views-field-field-hammer')]/div");

            int prices_parse_count = 0;

            HtmlNode most_outer_el = null;

            Match est_match;
            if (est_el != null)
            {
                // The estimate must be "Estimate", then a low and a high amount, each with a
                // non-digit prefix, at the end of the text. For example, "Estimate $1,000 -
                // $2,000" gives currency "$" and estimate "$1,000 - $2,000".
                est_match = Regex.Match(est_el.InnerText.Trim(), @"Estimate\s+(?<est_p>(?<cur>[^\d,]+)[\d,\.]+\s*-\s*[^\d,]+[\d,\.]+)$");
                if (!est_match.Success)
                {
                    pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Estimate Price might be missed."));
                }
                else
                {
                    currency = est_match.Groups["cur"].Value;
                    estimate = est_match.Groups["est_p"].Value;

                    prices_parse_count += 1;
                    most_outer_el = est_el.ParentNode.ParentNode;
                }

            }

            Match realized_match;
            if (realized_el != null)
            {
                // An optional "Hammer Price" or "Hammer Price + BP" label comes before a currency
                // prefix and an amount. For example, "Hammer Price + BP $5,500" gives currency "$"
                // and realized "$5,500".
                realized_match = Regex.Match(realized_el.InnerText.Trim(), @"^(Hammer Price(\s*\+\s*BP\s*)?)?\s*(?<realized_p>(?<cur>[^\d,\s]+)[\d,\.]+)$");
                if (!realized_match.Success)
                {
                    // A realized field with empty text is accepted without a warning, as for a lot
                    // with no result yet.
                    if (realized_el.InnerText != "")
                    {
                        pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized Price might be missed."));

                    }
                }
                else
                {
                    currency = realized_match.Groups["cur"].Value;
                    realized = realized_match.Groups["realized_p"].Value;

                    prices_parse_count += 1;
                    most_outer_el = realized_el.ParentNode.ParentNode;
                }

            }

            // most_outer_el is the grandparent of the last price that parsed. If it holds more
            // direct div children than prices parsed, one field was probably unread. For example,
            // two price divs with only the estimate parsed gives 1 < 2 and a Warning. When no
            // price parsed at all, this check is skipped.
            if (most_outer_el != null && prices_parse_count < 2 && most_outer_el.SelectNodes("./div").Count > prices_parse_count)
            {
                // The warning is suppressed when the realized field exists but is empty, matching
                // the quiet case above.
                if (realized_el == null || realized_el.InnerText != "")
                {
                    pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Price might be missed."));

                }
            }
        }



        



        public IEnumerable<ILot> Lots
        {
            get{ return lots.Cast<ILot>(); }
        }
        public bool HasLots { get { return Lots.Count() > 0; } }
        public int MaxLotsCount { get; set; }



        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Claims only Details crawls that MenziesHelper recognises as an event page.
            return crawlParam.Type == CrawlType.Details && MenziesHelper.IsMenziesEventPage(crawlParam);
        }
        public override string ToolName { get { return "Menzies Event Crawling New Tool"; } }

    }

}
