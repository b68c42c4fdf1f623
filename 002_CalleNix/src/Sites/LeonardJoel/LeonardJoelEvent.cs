/*
 * Crawls a Leonard Joel auction listing by walking its numbered pages. Page URLs come from
 * get_link_for_page_number, which sets a pg query parameter on Url. Page 1 is fetched once; its
 * "Page 1 of N" label gives the page count, and that same HTML is reused for the first iteration.
 * Each article.lot element yields a lot number, link, estimate and sold text, which become
 * LeonardJoelLot objects flagged as built by the event. Lot crawls can later compare against these
 * values. If the page count is missing, the crawl aborts with an error status and lots left null.
 * A lot missing a piece is skipped on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.LeonardJoel
{
    public class LeonardJoelEvent : ParserBase, IEvent 
    {
        /// <summary>
        /// Null until the loop completes; the two early returns in InternalInit leave it null, so
        /// Lots then throws.
        /// </summary>
        IEnumerable<LeonardJoelLot> lots = null;
        
        internal LeonardJoelEvent()
        {

        }

        public Uri Url { get; set; }

        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        public bool HasLots { get { return Lots.Count() > 0; } }

        public int MaxLotsCount { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;
            // Url must already be assigned, since get_link_for_page_number builds every page link
            // from it.
            Uri url = get_link_for_page_number(1);
            
            string html = HTTPHelper.get_page_html(url);

            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);

            HtmlNode nPages_el = htmlDoc.DocumentNode.SelectSingleNode("//td[@class='pageNumberTitle']");
            if (nPages_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Total Number of Pages Not Found. Aborting."));
                return;
            }

            // The trimmed label must contain "Page 1 of N"; for example "Page 1 of 7" gives seven
            // pages to walk.
            Match match = Regex.Match(nPages_el.InnerText.Trim(), @"Page 1 of (?<n_pages>\d+)", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to Parse Total Number of Pages. Aborting."));
                return;
            }
            int nPages = int.Parse(match.Groups["n_pages"].Value);

            List<LeonardJoelLot> lots = new List<LeonardJoelLot>();
            int n_processed_lots = 0;
            bool max_lot_reached = false;
            // Checking max_lot_reached here lets the inner break end the paging as well as the
            // current page.
            for (int pageIdx = 1; pageIdx <= nPages && !max_lot_reached; pageIdx++)
            {
                string page_html;
                // Page 1 reuses the first download, so each page is requested exactly once.
                if (pageIdx == 1)
                {
                    page_html = html;
                }
                else
                {
                    url = get_link_for_page_number(pageIdx);
                    page_html = HTTPHelper.get_page_html(url);
                }

                HtmlDocument pageDoc = new HtmlDocument();
                pageDoc.LoadHtml(page_html);

                HtmlNodeCollection lot_els = pageDoc.DocumentNode.SelectNodes("//article[@class='lot']");
                // A page without lots is skipped; the lots already gathered are kept.
                if (lot_els == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get lot elements on page " + pageIdx + "."));
                    continue;
                }

                foreach (HtmlNode lot_el in lot_els)
                {
                    HtmlNode lot_num_el = lot_el.SelectSingleNode(".//span[@class='lot-no']");
                    if (lot_num_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get lot_num element. Skeeping Lot." ));
                        continue;
                    }

                    // The lot number runs up to the first whitespace or comma, so "Lot 12A, Two
                    // works" gives "12A".
                    match = Regex.Match(lot_num_el.InnerText, @"Lot\s+(?<lot_n>[^\s,]+)", RegexOptions.IgnoreCase);
                    if (!match.Success)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "could not Get Lot Number. Skeeping Lot." ));
                        continue;
                    }
                    string lot_num = match.Groups["lot_n"].Value;

                    // The lot link is the parent of the lot image. Its href is passed on
                    // unchanged, and the lot constructor builds a Uri from it, which requires an
                    // absolute URL.
                    HtmlNode link_el = lot_el.SelectSingleNode(".//img[@class='lot_img']/..");
                    if (link_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "could not Get Lot Url. Skeeping Lot." ));
                        continue;
                    }

                    HtmlAttribute href_attr = link_el.Attributes["href"];
                    if (href_attr == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "could not Get Lot Url. Skeeping Lot." ));
                        continue;
                    }

                    string lot_url = href_attr.Value;

                    string estimate = null;
                    // Stays null without an Estimate element. If the element exists but the
                    // pattern fails, the group value is an empty string. Decoded text "Estimate:
                    // $2,000 - 3,000" gives "$2,000 - 3,000".
                    HtmlNode estimate_el = lot_el.SelectSingleNode(".//i[contains(text(), 'Estimate:')]");
                    if(estimate_el != null)
                    {
                        match = Regex.Match(estimate_el.InnerText.HtmlDecode().Trim(), @"Estimate:\s*(?<est>.*)", RegexOptions.IgnoreCase);
                        estimate = match.Groups["est"].Value;
                    }

                    string realized = null;
                    // Same handling as the estimate: null without the element. Text "Sold for
                    // $4,500" gives "$4,500".
                    HtmlNode realized_el = lot_el.SelectSingleNode(".//b[contains(text(), 'Sold for')]");
                    if(realized_el != null)
                    {
                        match = Regex.Match(realized_el.InnerText.HtmlDecode().Trim(), @"Sold for\s*(?<realized>.*)", RegexOptions.IgnoreCase);
                        realized = match.Groups["realized"].Value;
                    }

                    lots.Add(new LeonardJoelLot(lot_url, lot_num, estimate, realized));

                    
                    // Only lots actually added count toward MaxLotsCount; skipped lots don't.
                    n_processed_lots++;
                    if (MaxLotsCount != 0 && n_processed_lots >= MaxLotsCount)
                    {
                        max_lot_reached = true;
                        break;
                    }
                }
            }

            this.lots = lots;
            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Parses Url's query, sets or replaces pg, and rebuilds the URL, so a start URL already
        /// carrying pg=3 still begins at page 1.
        /// </summary>
        Uri get_link_for_page_number(int page_n)
        {
            var query_params = HttpUtility.ParseQueryString(Url.Query);
            query_params["pg"] = page_n.ToString();
            Uri page_url = HTTPHelper.set_URL_Query(Url, query_params);    
            return page_url;
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && LeonardJoelHelper.IsLeonardJoelEventPage(crawlParam);
        }
     
        public override string ToolName { get { return "LeonardJoel Event Crawling New Tool"; } }
        public event Events.ErrorEventHandler OnCrawlError;
    }
}
