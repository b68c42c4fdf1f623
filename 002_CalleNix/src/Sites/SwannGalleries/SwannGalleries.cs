/*
 * Recognizes catalogue search pages on one auction host and collects a lot entry for each item
 * listed there. SwannGalleriesEvent sets the shared page size, fetches the catalogue with ps and
 * pg query values and reads the page count from the pager. It then walks each page, gathering the
 * lot number, link, realized price and currency into SwannGalleriesLot objects, and stops early
 * once MaxLotsCount is reached. SwannGalleriesResultsEvent runs that event for Results crawls and
 * re-wraps each lot as a SwannGalleriesResultsLot, which keeps the values it is given or, when
 * built from a URL alone, fetches them through SwannGalleriesLot. GeneralHelper.lots_per_page is
 * static state shared by InternalInit and update_url_for_max_lots_per_page, so URLs built by the
 * helper use whatever value was set last.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Events;
using CalleNix.Helpers;


namespace CalleNix.Sites.SwannGalleries
{
    static class SwannGalleriesHelper
    {
        /// <summary>
        /// Host suffix compared against the lowercased request host in IsEventPage, and also handed
        /// to SwannGalleriesLot._CanParseThisURL for single lot URLs.
        /// </summary>
        public const string site_end_url = "catalogue.swanngalleries.com";

        public static bool IsSwannGalleriesEventResultPage(SiteCrawlParams crawlParam)
        {
            string cookieKey = "Swann+Galleries";

            return IsEventPage(crawlParam, site_end_url, cookieKey);
        }



        public static bool IsEventPage(SiteCrawlParams crawlParam, string site_end_url, string cookieKey)
        {
            // The host must end with site_end_url and the path must match a pattern that accepts
            // both /asp/search.asp and /asp/searchresults.asp; failing either gives false.
            if (!crawlParam.Url.Host.ToLower().EndsWith(site_end_url) ||
                !RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/asp/search(results)?.asp"))
            {
                return false;
            }
            else if (crawlParam.Cookies != null && crawlParam.Cookies[cookieKey] != null && crawlParam.Cookies[cookieKey].Value.Trim().Length > 0)
            {
                return true;
            }
            else
            {
                return true;
            }
        }
    }

    
	/// <summary>
	/// Results-crawl wrapper that delegates all fetching to SwannGalleriesEvent and exposes its
	/// lots as SwannGalleriesResultsLot objects.
	/// </summary>
	public class SwannGalleriesResultsEvent : ParserBase, IEvent
	{
        #region IEvent Members

		public Uri Url
		{
			get;
			set;
		}

		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
            this.Url = crawlParam.Url;
            // The inner event gets the same MaxLotsCount, so the lot limit applies to the pages
            // fetched inside it.
            SwannGalleriesEvent swannGalleriesEventDetails = new SwannGalleriesEvent();
            swannGalleriesEventDetails.MaxLotsCount = this.MaxLotsCount;
            swannGalleriesEventDetails.InternalInit(crawlParam);
            // When copy_errors_of returns true the method returns here, leaving lots as the empty
            // list and the status not set to Success.
            if (copy_errors_of(swannGalleriesEventDetails))
                return;

            List<SwannGalleriesResultsLot> tmpLots = new List<SwannGalleriesResultsLot>();

            // Uses the four-argument constructor, which sets initialized_by_event, so a later
            // InternalInit on these lots does not fetch each lot page again.
            foreach(ILot lot in swannGalleriesEventDetails.Lots)
                tmpLots.Add(new SwannGalleriesResultsLot(lot.URL, lot.LotNum, lot.Realized, lot.Currency));

            this.lots = tmpLots;

            SetStatus(ParseStatus.Success);

		}





		public IEnumerable<ILot> Lots
		{
			get { return lots.Cast<ILot>(); }
		}



		public bool HasLots
		{
			// Enumerates the whole casted sequence to count it.
			get { return Lots.Count() > 0; }
		}


		public int MaxLotsCount
		{
			get;
			set;
		}

        /// <summary>
        /// Starts as an empty list so that Lots and HasLots work before InternalInit has run or
        /// after it returned early.
        /// </summary>
        private IEnumerable<SwannGalleriesResultsLot> lots = new List<SwannGalleriesResultsLot>();

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Claims only Results crawls of event pages; SwannGalleriesEvent claims the same pages
            // for Details crawls.
            return (crawlParam.Type == CrawlType.Results && SwannGalleriesHelper.IsSwannGalleriesEventResultPage(crawlParam));
        }

        public override string ToolName
        {
            get { return "SwannGalleries Event Results Crawling New Tool"; }
        }

        #endregion
    }







    public class SwannGalleriesResultsLot : ParserBase, ILot
    {
        /// <summary>
        /// Set to true only by the four-argument constructor; it decides whether InternalInit must
        /// fetch the lot page itself.
        /// </summary>
        private bool initialized_by_event = false;

        public SwannGalleriesResultsLot()
        { ; }

        
        internal SwannGalleriesResultsLot(Uri lot_url)
        {
            this.URL = lot_url;
        }

        internal SwannGalleriesResultsLot(Uri lot_url, string lot_num, string realized, string currency)
        {
            this.initialized_by_event = true;
            this.URL = lot_url;
            this.LotNum = lot_num;
            this.Realized = realized;
            this.Currency = currency;
        }

        /// <summary>
        /// In both modes URL is replaced by crawlParam.Url. When not built by the event, a
        /// SwannGalleriesLot is run on the URL and each of its errors is re-raised here with the
        /// same level and details. LotNum, Realized and Currency are copied even when errors were
        /// recorded, and SetStatus(Success) is called after those errors.
        /// </summary>
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.URL = crawlParam.Url;
            if (!this.initialized_by_event)
            {
                SwannGalleriesLot lot = new SwannGalleriesLot(this.URL);
                lot.InternalInit(crawlParam);

                foreach (ParseExeption error in lot.Errors)
                {
                    this.SetStatus(new ParseExeption(error.Level, error.ErrorDetails));
                }


                this.LotNum = lot.LotNum;
                this.Realized = lot.Realized;
                this.Currency = lot.Currency;
            }

            SetStatus(ParseStatus.Success);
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

        public virtual string Currency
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

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Claims Results crawls whose URL SwannGalleriesLot._CanParseThisURL accepts as a
            // single lot page on this host.
            return (crawlParam.Type == CrawlType.Results && SwannGalleriesLot._CanParseThisURL(crawlParam.Url, SwannGalleriesHelper.site_end_url));
        }

        public override string ToolName
        {
            get { return "SwannGalleries Single Result Lot Crawling Tool"; }
        }
    }







    /// <summary>
    /// Details-crawl parser that pages through an event catalogue and builds one SwannGalleriesLot
    /// per listed lot.
    /// </summary>
    public class SwannGalleriesEvent : ParserBase, IEvent
	{
        #region IEvent Members

		internal SwannGalleriesEvent()
		{
		}


		public Uri Url
		{
			get;
			set;
		}

        


		internal override void InternalInit(SiteCrawlParams crawlParam )
		{

            this.Url = crawlParam.Url;
            // The shared page size is set before the check, so the check tests 200: "200" matches
            // the allowed sizes and the run continues.
            GeneralHelper.lots_per_page = 200;
            if (!Regex.IsMatch(GeneralHelper.lots_per_page.ToString(), @"10|25|50|75|100|150|200"))
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Invalid lots_per_page number (should be one of: 10, 25, 50, 75, 100, 150, 200)."));
                return;
            }

            // One container holds the incoming cookies for every page request and is also handed
            // to each SwannGalleriesLot created below.
            CookieContainer cookies = new CookieContainer();

            if (crawlParam.Cookies != null)
                cookies.Add(crawlParam.Url, crawlParam.Cookies);

            // crawlParam.Url becomes the page 1 URL with ps set; every later page URL is derived
            // from it, with only pg overwritten.
            crawlParam.Url = update_url_for_max_lots_per_page(crawlParam.Url, 1);

            string catalogue_div_html = HTTPHelper.get_html_Request_with_Cookie(crawlParam.Url, cookies, null);

            HtmlAgilityPack.HtmlDocument catalogue_div_doc = new HtmlDocument();

            // Fix unparsable html.
            catalogue_div_html = Regex.Replace(catalogue_div_html, @" </i></u>", " <u><i>");

            // The patched text is kept in catalogue_div_html and reused as page 1 in the loop
            // below, so page 1 is parsed with the replacement applied.
            catalogue_div_doc.LoadHtml(catalogue_div_html);

            // The first page must contain the lot list, or the run stops with an error before the
            // pager is read.
            HtmlNode catalogue_lots_el = get_catalogue_lots_el(catalogue_div_doc);
            if (catalogue_lots_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve catalogue_lots element."));
                return;
            }

            HtmlNode bottom_pages_info_el_col = catalogue_div_doc.DocumentNode.SelectSingleNode("//div[@class='catalogue-pager']");
            if( bottom_pages_info_el_col == null )
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve Number of Pages Element."));
                return;
            }

            // Retrieve number of pages.
            int total_pages = 0;

            // The page count is read from the anchor just before the "Jump to next page" link.
            // Convert.ToInt32 throws on non-numeric text.
            HtmlNode numOfPagesEl = bottom_pages_info_el_col.SelectSingleNode("./table/tr/td/span/a[contains(@title,'Jump to next page')]/preceding-sibling::a[1]");
            if (numOfPagesEl != null)
            {
                total_pages = Convert.ToInt32(numOfPagesEl.InnerText);
                // A parsed count of zero or less is treated as an error, as is a missing pager
                // container above.
                if (total_pages < 1)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to retrieve total_pages Number."));
                    return;
                }
            }
            else
            {
                // Without a next-page link the catalogue must be a single page: the pager has to
                // show "1" inside u/i next to a bold "Page:" label, otherwise an error is
                // recorded.
                HtmlNode singlePageEL = bottom_pages_info_el_col.SelectSingleNode("./table/tr/td/span/b[text()='Page:']/../u/i");
                if (singlePageEL == null || singlePageEL.InnerHtml != "1")
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Unexpected single page element value."));
                    return;
                }
                else { total_pages = 1; }
            }


            // A missing pg gives null, which Convert.ToInt32 turns into 0; that is mapped to page
            // 1.
            string _curpg = System.Web.HttpUtility.ParseQueryString(this.Url.Query)["pg"];
            int cur_pg = Convert.ToInt32(_curpg);
            if (cur_pg == 0)
                cur_pg = 1;

            List<SwannGalleriesLot> _lots = new List<SwannGalleriesLot>();
            
            // lots_count runs across all pages, and max_lot_reached ends the outer page loop once
            // the limit is hit.
            int lots_count = 0; bool max_lot_reached = false;
            for(int pg = 1; pg <= total_pages && !max_lot_reached; ++pg)
            {
                Uri url = update_url_for_max_lots_per_page(crawlParam.Url, pg);

                string catalogue_lots_html;
                // Page 1 reuses the first response; later pages are fetched with the shared
                // cookies and loaded without the replacement applied to page 1.
                if (pg == 1)
                    catalogue_lots_html = catalogue_div_html;
                else
                    catalogue_lots_html = HTTPHelper.get_html_Request_with_Cookie(url, cookies, null);
                HtmlAgilityPack.HtmlDocument catalogue_lots_doc = new HtmlDocument();
                catalogue_lots_doc.LoadHtml(catalogue_lots_html);
                catalogue_lots_el = get_catalogue_lots_el(catalogue_lots_doc);
                // Each lot entry is the first li of a wrdLatest div inside the list; a page with
                // no such entry ends the run with an error.
                HtmlNodeCollection lot_els = catalogue_lots_el == null ? null : catalogue_lots_el.SelectNodes(".//div[@class='wrdLatest']/li[1]");
                if (lot_els == null)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve lot elements."));
                    return;
                }

                // Every page but the last must hold exactly lots_per_page entries. With 200 per
                // page, a 450-lot catalogue yields pages of 200, 200 and 50, and only the 50 may
                // differ. A short earlier page stops the run with no lots stored.
                if(pg < total_pages && lot_els.Count != GeneralHelper.lots_per_page)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "number of lots found in Event page is not equal to lots_per_page"));
                    return;
                }
                foreach(HtmlNode cur_lot_el in lot_els)
                {
                    // The lot number text sits in the node that follows the list_lot_num
                    // paragraph. A lot missing that node, its number or its image link is skipped
                    // with a warning rather than ending the run.
                    HtmlNode lot_num_P_el = cur_lot_el.SelectSingleNode("./div/ul/li[2]/p[@class='list_lot_num']");
                    if (lot_num_P_el != null)
                        lot_num_P_el = lot_num_P_el.NextSibling;
                    if (lot_num_P_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not find: lot_num element"));
                        continue;
                    }

                    // "Lot 123" gives "123"; because of \w+, "Lot 12A" gives "12A".
                    string lot_num = RegexHelper.GetValue(@"Lot\s*(?<lot_num>\w+)", Extentions.HtmlDecode(lot_num_P_el.InnerText), "lot_num");
                    if (string.IsNullOrEmpty(lot_num))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "failed to extract lot_num"));
                        continue;
                    }
                    HtmlNode lot_image_a_el = get_img_a_el(cur_lot_el);
                    if (lot_image_a_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not find: image element"));
                        continue;
                    }

                    // The href must be absolute, since new Uri(string) throws on a relative value.
                    Uri lot_url = new Uri(lot_image_a_el.Attributes["href"].Value);

                    string lot_realized = null;
                    string lot_currency = null;
                    // The price is read only when the third li holds a bold "Price Realized"
                    // label; otherwise realized and currency stay null.
                    HtmlNode priceRealizedP_el = cur_lot_el.SelectSingleNode(".//li[3]/b[contains(text(), 'Price Realized')]");
                    if (priceRealizedP_el != null)
                        get_realized_details(priceRealizedP_el, ref lot_realized, ref lot_currency);

                    _lots.Add(new SwannGalleriesLot(lot_url, CrawlType.Details, lot_num, lot_realized, lot_currency, cookies));

                    ++lots_count;

                    // A MaxLotsCount of 0 means no limit. With 5, the fifth lot sets the flag and
                    // both loops stop, even in the middle of a page, so later pages are never
                    // fetched.
                    if(this.MaxLotsCount != 0 && lots_count >= this.MaxLotsCount)
                    {
                        max_lot_reached = true;
                        break;
                    }
                }
            }
            // Reached only when no page failed; every early return keeps the earlier lots value.
            this.lots = _lots;

            SetStatus(ParseStatus.Success);
		}
        
		


		public IEnumerable<ILot> Lots
		{
			get { return lots.Cast<ILot>(); }
		}


		public bool HasLots
		{
			get { return Lots.Count() > 0; }
		}


		public int MaxLotsCount
		{
			get;
			set;
		}

        private IEnumerable<SwannGalleriesLot> lots = new List<SwannGalleriesLot>();

        static public void get_realized_details(HtmlNode price_el, ref string realized, ref string currency)
        {
            // The currency is the last run of non-digit, non-space characters before the trailing
            // number. "Price Realized $1,200" gives cur "$" and price "1200" after the commas are
            // removed; if the collection does not hold both groups, the ref values are left
            // unchanged.
            NameValueCollection realized_Details = RegexHelper.GetGroupCollection(@"(?<cur>[^\d\s]+)\s?(?<price>[\d,]+)$", Extentions.HtmlDecode(price_el.InnerText), new string[] { "cur", "price" });
            
            if (realized_Details.Count == 2)
            {
                realized = realized_Details["price"].Trim().Replace(",", "");
                currency = realized_Details["cur"].Trim();
            }
        }

        static public HtmlNode get_catalogue_lots_el(HtmlDocument event_doc)
        {
            // Returns the first ul inside the lot-list-container div, or null when the page has
            // none.
            HtmlNode catalogue_lots_el = event_doc.DocumentNode.SelectSingleNode("//div[@class='lot-list-container']/ul");
            return catalogue_lots_el;
        }

        static public HtmlNode get_img_a_el(HtmlNode lot_div_el)
        {
            // Returns the parent of the lot_img image, whose href InternalInit uses as the lot
            // URL.
            return lot_div_el.SelectSingleNode(".//img[@class='lot_img']/..");
        }

        static public HtmlNodeCollection get_lot_a_col(HtmlNode catalogue_lots_el)
        {
            // The XPath begins with //, so it searches the whole document of the node rather than
            // only below catalogue_lots_el.
            return catalogue_lots_el.SelectNodes("//div[@class='lot-list-container']");
        }




        static public List<string> get_event_pages_url_lst(HtmlNodeCollection bottom_pages_info_el_col)
        {
            List<string> event_page_urls = new List<string>();
            foreach (HtmlNode cur_A_el in bottom_pages_info_el_col)
            {
                // Each node must have an a child with an href, and the href is HTML-decoded before
                // it is stored.
                event_page_urls.Add(Extentions.HtmlDecode(cur_A_el.SelectSingleNode("./a").Attributes["href"].Value));
            }

            return event_page_urls;
        }

        /// <summary>
        /// Other query keys are kept; ps is overwritten with the shared lots_per_page and pg with
        /// page_num. For a query id=7 and page 3, the result carries id=7, ps=200 and pg=3.
        /// </summary>
        static public Uri update_url_for_max_lots_per_page(Uri URL, int page_num = 1)
        {
            var queryString = System.Web.HttpUtility.ParseQueryString(URL.Query);
            queryString["ps"] = GeneralHelper.lots_per_page.ToString();
            queryString["pg"] = page_num.ToString();
            URL = HTTPHelper.set_URL_Query(URL, queryString);

            return URL;
        }
        

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Claims Details crawls of the same event pages that SwannGalleriesResultsEvent claims
            // for Results crawls.
            return (crawlParam.Type == CrawlType.Details && SwannGalleriesHelper.IsSwannGalleriesEventResultPage(crawlParam));
        }

        public override string ToolName
        {
            get { return "SwannGalleries Event Crawling New Tool"; }
        }

        public event ErrorEventHandler OnCrawlError;

        #endregion
    }
}
