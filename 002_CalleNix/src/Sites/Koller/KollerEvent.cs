/*
 * Crawls a Koller auction listing: it reads the total lot count from the first page, then walks
 * the listing in pages of twelve tiles, turning each tile into a KollerLot that carries its page
 * URL, its lot number and, when shown, the sold price and currency. Page one is the HTML fetched
 * for Url itself; later pages are fetched from the same URL with ppos and pagelayout query values.
 * All requests share one cookie container and send an X-Requested-With header. The crawl stops
 * early once MaxLotsCount lots are collected, where 0 means no limit, or when a page has no tiles.
 * A count mismatch is reported as a warning, and the lots are stored and Success is set only when
 * the run reaches the end.
 */
using CalleNix.Helpers;
using CalleNix.Interfaces;
using HtmlAgilityPack;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace CalleNix.Sites.Koller
{
    /// <summary>
    /// Koller is a source parser for the Koller site.
    /// <para>Current supported URLs: *kollerauktionen.ch</para>
    /// </summary>

    public class KollerEvent : ParserBase, Interfaces.IEvent
    {
        #region Variables
        private static string tokenID_equals = null;

        /// <summary>
        /// Assigned only at the end of InternalInit; it stays unassigned when the count element is
        /// missing or unparseable.
        /// </summary>
        private IEnumerable<KollerLot> lots;
        private string archive_sale_value;
        #endregion

        #region Constructors

        internal KollerEvent() : base() { }
        #endregion

        #region Object Methods

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            // One container serves the whole crawl, so cookies set by the first response are sent
            // with every later page request.
            CookieContainer cookies = new CookieContainer();

            // 1. Request the page's html:
            string html_first_page_str = Koller_get_html_Request_with_Cookie(Url, cookies);

            // 2. Validate the Lots exist:
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html_first_page_str);

            HtmlNode lots_count_el = doc.DocumentNode.SelectSingleNode("//div[contains(text(), 'Treffer')]");
            if (lots_count_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not find total Lots element. Aborting."));
                return;
            }

            int n_lots_on_all_pages;
            // The first whitespace-free token of the count div is read as the total, e.g. text
            // starting with '245 ' gives 245; a non-numeric token aborts with an error.
            Match n_lots_tmp = Regex.Match(lots_count_el.InnerText, "^(?<total>[^\\s]+)");
            if (!n_lots_tmp.Success || !int.TryParse(n_lots_tmp.Groups["total"].Value, out n_lots_on_all_pages))
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Unable to parse total Lots element. Aborting."));
                return;
            }

            // Integer division by the 12 tiles per page, and the loop runs one page beyond it: 30
            // lots give 2 here and pages 1 to 3, while 24 lots also reach a third page, which ends
            // the loop if it has no tiles.
            int n_tile_pages = n_lots_on_all_pages/12;

            List<KollerLot> lots_tmp = new List<KollerLot>();

            bool break_out = false;
            // 3. Parse the lots' info on all tile page(s):
            for(int page_n = 1; page_n <= n_tile_pages + 1 && !break_out; page_n ++)
            {
                HtmlNodeCollection lots_el_all;
                // Page 1 reuses the document already loaded; page n asks for the tile at position
                // (n-1)*12+1, e.g. ppos 13 for page 2 and 25 for page 3.
                if (page_n > 1)
                {
                    System.Collections.Specialized.NameValueCollection nextPage_query = System.Web.HttpUtility.ParseQueryString("");
                    nextPage_query["ppos"] = (((page_n - 1) * 12) + 1).ToString();
                    nextPage_query["pagelayout"] = "asyn";
                    Uri nextPage_uri = HTTPHelper.set_URL_Query(Url, nextPage_query);

                    string html_other_page_str = Koller_get_html_Request_with_Cookie(nextPage_uri, cookies);

                    doc.LoadHtml(html_other_page_str);
                }

                // A page with no tile divs ends the crawl; the warning is only raised when this
                // happens before the last planned page.
                lots_el_all = doc.DocumentNode.SelectNodes("//div[@class='divBody']/div");
                if (lots_el_all == null)
                {
                    if (page_n < n_tile_pages + 1)
                    { 
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Should the loop end condition be: page_n <= n_pages?")); 
                    }
                    break;
                }
                
                foreach (HtmlNode lot_el in lots_el_all)
                {
                    HtmlNode link_el = lot_el.SelectSingleNode(".//div[@class='tr1 row  row1'] | .//div[@class='tr2 row  row1']");
                    HtmlNode url_el = link_el.SelectSingleNode(".//a");

                    HtmlAttribute href_attr = url_el.Attributes["href"];
                    // The href is appended to the listing's scheme and host, so it is taken as a
                    // root-relative path.
                    Uri lot_page_url = new Uri(Url.Scheme + "://" + Url.Host + href_attr.Value);

                    HtmlNode lot_number_el = link_el.SelectSingleNode(".//span");
                    // The lot number is the last whitespace-separated token of the span, e.g. 'Lot
                    // 1234' gives '1234'; with no match it is an empty string.
                    string lot_number = Regex.Match(lot_number_el.InnerText, "\\s(?<lot_num>[^\\s]+)$").Groups["lot_num"].Value;

                    string realizedCurrency = null;
                    string Realized = null;
                    HtmlNode sold_for_el = lot_el.SelectSingleNode(".//p[@class='sold']");
                    if (sold_for_el != null)
                    {
                        // E.g. 'Sold for CHF 12 000' gives currency 'CHF' and price '12 000' with
                        // the inner space kept; tiles without a sold line leave both null.
                        Match m_r = Regex.Match(sold_for_el.InnerText, "Sold for\\s+(?<cur>[^\\s\\d]+)\\s+(?<price>[\\d\\s]+)");
                        if (m_r.Success)
                        {
                            realizedCurrency = m_r.Groups["cur"].Value;
                            Realized = m_r.Groups["price"].Value.Trim();
                        }
                    }

                    lots_tmp.Add(new KollerLot(lot_page_url, lot_number, Realized, realizedCurrency));

                    // With a limit set, break_out also stops the page loop, not just this tile
                    // loop.
                    if(MaxLotsCount != 0 && lots_tmp.Count >= MaxLotsCount)
                    {
                        break_out = true;
                        break;
                    }
                }
            }

            // Warns when a limit is set and the collected count differs from it, or when the count
            // differs from the site's total; a limit below the total meets the second test as
            // well.
            if (!(MaxLotsCount == 0 || (lots_tmp.Count == MaxLotsCount)) || lots_tmp.Count != n_lots_on_all_pages)
            { 
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Number of Lots does not match the expected.")); 
            }
            // 4. Return List<Lot>:
            lots = lots_tmp;
            
            SetStatus(ParseStatus.Success);
        }

        private static string Koller_get_html_Request_with_Cookie(Uri url, CookieContainer cookies)
        {
            NameValueCollection extra_headers = new NameValueCollection();
            extra_headers.Add("X-Requested-With", "XMLHttpRequest");
            string html_other_page_str = HTTPHelper.get_html_Request_with_Cookie(url, cookies, extra_headers);

            return html_other_page_str;
        }       

        public IEnumerable<ILot> Lots { get { return lots.Cast<ILot>(); } }
        /// <summary>
        /// Enumerates Lots, so it reflects only what InternalInit stored.
        /// </summary>
        public bool HasLots { get { return Lots.Count() > 0; } }
        public event Events.ErrorEventHandler OnCrawlError;
        public int MaxLotsCount { get; set; }

        #endregion

        #region Overriden Methods

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Takes event URLs only for Details crawls; KollerResultsEvent takes the same URLs for
            // Results crawls.
            return (crawlParam.Type == CrawlType.Details) && KollerHelper.IsEventPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Koller Event Crawling New Tool";
            }
        }
        #endregion
    }
}
