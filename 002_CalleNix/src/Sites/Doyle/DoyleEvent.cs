/*
 * Crawls an auction catalogue listing and turns each lot row into a DoyleLot. InternalInit first
 * fetches the given URL to read the total lot count from the header text and the query of the last
 * pager link. It then refetches the listing one page at a time, asking for 180 items per page.
 * Row-level failures are reported through SetStatus and skip that row, while page-level failures
 * abort. The collected lots are exposed through Lots only after every page is read, and
 * DoyleResultsEvent reuses this class to drive its own results crawl.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

using HtmlAgilityPack;

using CalleNix.Interfaces;
using CalleNix.Helpers;
using CalleNix.Events;

namespace CalleNix.Sites.Doyle
{
    public class DoyleEvent : ParserBase, IEvent
    {
        public event ErrorEventHandler OnCrawlError;
        
        /// <summary>
        /// Internal so that DoyleResultsEvent can construct this parser and call InternalInit on it
        /// directly.
        /// </summary>
        internal DoyleEvent() { }
        public Uri Url { get; set; }

        /// <summary>
        /// Assigned only at the end of a completed InternalInit; the early-abort paths leave it
        /// unassigned.
        /// </summary>
        private IEnumerable<DoyleLot> lots;
        /// <summary>
        /// Url is overwritten for every page fetched, so after this call it holds the URL of the
        /// last page requested rather than the one passed in.
        /// </summary>
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.Url = crawlParam.Url;

            #region results page
            // This first fetch is used only for the lot total and the pager link; its rows are not
            // parsed here.
            string html = HTTPHelper.get_page_html(this.Url);
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            // setup current lot_url value
            HtmlNode results_div_el = doc.DocumentNode.SelectSingleNode("//div[@class='view-header']");
            if (results_div_el == null)
            {
                this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't get total_el. Aborting."));
                return;
            }

            // get total count
            var results_count_matches = Regex.Match(results_div_el.InnerText, @"Displaying Results 1 - \d+ of (?<n_lots>\d+)");
            if (!results_count_matches.Success)
            {
                this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't parse last_pager_item_txt. Aborting."));
                return;
            }
            int total_lots = int.Parse(results_count_matches.Groups["n_lots"].Value);

            // try to get the "Last" page element
            NameValueCollection Params;
            int max_pages = 0;
            // The last pager item's link carries the full listing query, which is reused so that
            // filters survive on every page request.
            HtmlNode last_pager_item_el = doc.DocumentNode.SelectSingleNode("(//li[@class='pager__item'])[last()]/a");
            if (last_pager_item_el != null)
            {
                string last_pager_item_txt = Extentions.HtmlDecode(last_pager_item_el.Attributes["href"].Value);
                if (!last_pager_item_txt.StartsWith("?"))
                {
                    this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Expecting last_pager_item_txt to start with '?'. Aborting."));
                    return;
                }

                // The text is decoded a second time after the leading '?' is removed, so an entity
                // left over from the first decode is resolved before the query is parsed.
                last_pager_item_txt = Extentions.HtmlDecode(last_pager_item_txt.Substring(1));
                Params = HttpUtility.ParseQueryString(last_pager_item_txt);

                // Forcing 180 items per page makes the page count depend only on the total: 245
                // lots gives Ceiling(245 / 180.0) = 2 pages, numbered 0 and 1.
                Params["items_per_page"] = "180";
                max_pages = (int)Math.Ceiling(total_lots / 180.0);
            }
            else // only 1 page
            {
                // With no pager there is a single page, and the only query parameter added later
                // is "page".
                Params = HttpUtility.ParseQueryString("");
                max_pages = 1;
            }
            
            int n_lots = 0;
            bool hit_max_lots = false;

            List<DoyleLot> doyle_lots = new List<DoyleLot>();
            for (int page = 0; !hit_max_lots && (page < max_pages); page++) // loop on each page
            {
                #region lots page
                // Params keeps every other value from the pager link, so only "page" changes
                // between iterations.
                Params["page"] = page.ToString();
                this.Url = HTTPHelper.set_URL_Query(this.Url, Params);

                html = HTTPHelper.get_page_html(this.Url);
                doc = new HtmlDocument();
                doc.LoadHtml(html);

                HtmlNodeCollection lot_rows_el = doc.DocumentNode.SelectNodes("//div[@class='lot-row row']/article");
                // A page without lot rows adds none; the count check below reports the shortfall.
                if (lot_rows_el == null)
                    continue;
                for (int i = 0; i < lot_rows_el.Count(); ++i) // loop on each lot in a page
                {
                    #region lot in page
                    // The counter is incremented before the row is validated, so skipped rows
                    // still count toward MaxLotsCount and toward the total check at the end. With
                    // MaxLotsCount = 5, the sixth row sets hit_max_lots, which also ends the outer
                    // page loop.
                    n_lots++;
                    if (this.MaxLotsCount != 0 && n_lots > this.MaxLotsCount)
                    {
                        hit_max_lots = true;
                        break;
                    }

                    HtmlNode row_el = lot_rows_el.ElementAt(i);

                    #region lot in results
                    HtmlNode lot_n_el = row_el.SelectSingleNode(".//h4");
                    if (lot_n_el == null)
                    {
                        this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't get Lot Number Element. Skeeping."));
                        continue;
                    }

                    // The heading must end in a single word after "Lot"; for example, "Lot 12A"
                    // gives lot_num "12A".
                    var lot_n_matches = Regex.Match(lot_n_el.InnerText.Trim(), @"Lot\s+(?<lot_n>\w+)$");
                    if (!lot_n_matches.Success)
                    {
                        this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't parse Lot Number. Skeeping."));
                        continue;
                    }
                    string lot_num = lot_n_matches.Groups["lot_n"].Value;

                    #region lot_url_el
                    HtmlNode lot_url_a_el = row_el.SelectSingleNode(".//h3/a");
                    if (lot_url_a_el == null)
                    {
                        this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't get lot_url_el. Skeeping."));
                        continue;
                    }

                    var lot_url_el = lot_url_a_el.Attributes["href"];
                    if (lot_url_el == null)
                    {
                        this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't get lot_url_el href. Skeeping."));
                        continue;
                    }

                    Uri lot_url;
                    if (!Uri.TryCreate(Url.Scheme + "://" + Url.Host + lot_url_el.Value, UriKind.Absolute, out lot_url))
                    {
                        this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't create Url from lot_url_el href. Skeeping."));
                        continue;
                    }
                    #endregion

                    // These stay null when a lot is unsold or a price line is missing or
                    // unparsable, and the lot is still added.
                    string realized = null;
                    string currency = null;

                    string estimate = null;

                    #region get lot info
                    HtmlNode lot_info_el = row_el.SelectSingleNode(".//div[@class='col-sm-12']");
                    // Although it is reported as a warning, the row is skipped and not added to
                    // the list.
                    if (lot_info_el == null)
                    {
                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Couldn't get Lot info_el. Ignoring."));
                        continue;
                    }

                    Match price_match;
                    HtmlNode lot_unsold_el = lot_info_el.SelectSingleNode(".//span[text()='Unsold']");
                    // A sold price is only looked for when no "Unsold" marker is present.
                    if (lot_unsold_el == null)
                    {
                        HtmlNode lot_realized_price_el = lot_info_el.SelectSingleNode(".//div/span/strong[contains(text(), 'Sold for')]");
                        if (lot_realized_price_el != null)
                        {
                            // For example, "Sold for $1,250" gives cur "$" and price "1,250". A
                            // space between the symbol and the digits stays inside cur, because
                            // [^\d]+ is greedy.
                            price_match = Regex.Match(lot_realized_price_el.InnerText, @"Sold for\s+(?<cur>[^\d]+)\s*(?<price>[\d,.]+)");
                            if (!price_match.Success)
                            {
                                this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't parse Lot Realized Price. Ignoring."));
                            }
                            else
                            {
                                realized = price_match.Groups["price"].Value;
                                currency = price_match.Groups["cur"].Value;
                            }
                        }
                    }

                    HtmlNode lot_estimate_price_el = lot_info_el.SelectSingleNode(".//div/span[contains(text(), 'Estimate')]");
                    if (lot_estimate_price_el != null)
                    {
                        // Both currency groups share the name "cur", and .NET returns the last
                        // capture. For "Estimate: $800 - $1,200", est is "$800 - $1,200" and cur
                        // is "$". This currency replaces any currency taken from the sold line.
                        price_match = Regex.Match(lot_estimate_price_el.InnerText, @"Estimate:\s*(?<est>(?<cur>[^\d]+)(?<from>[\d,]+)\s*-\s*(?<cur>[^\d]+)(?<to>[\d,]+))");
                        if (!price_match.Success)
                        {
                            this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't parse Lot Estimate Price. Ignoring."));
                        }
                        else
                        {
                            estimate = price_match.Groups["est"].Value;
                            currency = price_match.Groups["cur"].Value;
                        }
                    }
                    #endregion

                    doyle_lots.Add(new DoyleLot(lot_url, lot_num, realized, estimate, currency));
                    #endregion
                    #endregion
                }
                #endregion
            }
            #endregion

            // The comparison is made only when no cap is set, because a capped crawl stops short
            // of the total by design.
            if ((this.MaxLotsCount == 0) && (n_lots != total_lots))
                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format("n_lots ({0}) != total_lots ({1})", n_lots, total_lots)));

            this.lots = doyle_lots;
            this.SetStatus(ParseStatus.Success);
        }


        public IEnumerable<ILot> Lots
        {
            // Lots is usable only after InternalInit has assigned the field.
            get { return lots.Cast<ILot>(); }
        }

        /// <summary>
        /// Enumerates Lots on every call.
        /// </summary>
        public bool HasLots { get { return Lots.Count() > 0; } }

        /// <summary>
        /// Zero means no limit; any positive value stops the crawl once that many rows have been
        /// counted.
        /// </summary>
        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && IsDoyleLotUrl(crawlParam);
        }

        public static bool IsDoyleLotUrl(SiteCrawlParams crawlParam) // eg: http://doyle.com/auctions/19582/catalogue
        {
            // Matches a path such as "/auctions/abc/catalogue" or the same path with a trailing
            // slash, in any letter case.
            return IsDoyleHost(crawlParam) && Regex.IsMatch(crawlParam.Url.AbsolutePath, @"/auctions/[^/]+/catalogue/?$", RegexOptions.IgnoreCase);
        }

        public static bool IsDoyleHost(SiteCrawlParams crawlParam) // eg: http://doyle.com/auctions/19582/catalogue
        {
            return Regex.IsMatch(crawlParam.Url.Host, @"^(www\.)?doyle\.com$", RegexOptions.IgnoreCase);
        }

        public override string ToolName
        {
            get { return "Doyle Event Crawling New Tool"; }
        }
    }
}
