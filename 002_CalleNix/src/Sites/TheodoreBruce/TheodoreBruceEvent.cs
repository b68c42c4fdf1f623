/*
 * Collects the lots of one auction catalogue by walking its paged listing. InternalInit resets the
 * query to page 1 and fetches each page with one shared cookie container. For every lot block it
 * reads the lot link, the lot number and, when shown, a "Sold for" price split into currency and
 * amount. It follows the "Next Page" link until a page has no lots, no usable next link exists, or
 * MaxLotsCount lots are gathered. The resulting stubs are exposed as ILot through Lots and
 * HasLots.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Web;
using CalleNix.Interfaces;

namespace CalleNix.Sites.TheodoreBruce
{
    public class TheodoreBruceEvent : ParserBase, IEvent
    {

        internal TheodoreBruceEvent()
        {

        }
        public Uri Url { get; set; }

        /// <summary>
        /// Assigned only when InternalInit runs to its end and stays null until then, so Lots and
        /// HasLots need a completed InternalInit.
        /// </summary>
        IEnumerable<TheodoreBruceLot> lots;

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(crawlParam.Url.Query);
            // Resetting pg makes the crawl start from the first page even when the given URL
            // points at a later one, e.g. pg=3 becomes pg=1.
            query["pg"] = "1";
            Url = Helpers.HTTPHelper.set_URL_Query(crawlParam.Url, query);
            Uri forCollectionURL = Url;
            // The same container goes to every page request, so cookies set by earlier pages are
            // sent with later ones.
            CookieContainer myContainer = new CookieContainer();
            string html = Helpers.HTTPHelper.get_html_Request_with_Cookie(forCollectionURL, myContainer);
            HtmlDocument htmlCollectionDoc = new HtmlDocument();
            htmlCollectionDoc.LoadHtml(html);
            List<TheodoreBruceLot> lots = new List<TheodoreBruceLot>();
            // Counts lots across all pages. Zero lots on the first page aborts, while an empty
            // later page just ends the loop; the count is also compared with MaxLotsCount.
            int num_of_lots = 0;
            bool done_finding_lots = false;
            while (!done_finding_lots)
            {
                var lot_nodes = htmlCollectionDoc.DocumentNode.SelectNodes("//div[@id='catalogue_lots']/div[@class='lot_info clearfix']");
                if (lot_nodes == null || lot_nodes.Count == 0)
                {
                    if (num_of_lots == 0)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Found No lots in Event page. Aborting."));
                        // Returning here skips both the lots assignment and the Success status.
                        return;
                    }
                    done_finding_lots = true;
                    break;
                }
                foreach (var lot_node in lot_nodes)
                {
                    // A missing link, href or lot number logs an error and skips only that lot;
                    // the rest of the page is still read.
                    var a_node = lot_node.SelectSingleNode("./p/a");
                    if (a_node == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Lot Url not found in the Event page. Ignoring Lot."));
                        continue;
                    }
                    var url_att = a_node.Attributes["href"];
                    if (url_att == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Lot Url not found in the Event page. Ignoring Lot."));
                        continue;
                    }
                    var lot_url = new Uri(url_att.Value);

                    var lot_num_el = lot_node.SelectSingleNode("./div/dl/dt/text()");
                    if (lot_num_el == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Lot Number not found in the Event page. Ignoring Lot."));
                        continue;
                    }
                    // Captures the text after "Lot " up to the first whitespace, e.g. "Lot 12A"
                    // gives "12A".
                    var m = Regex.Match(lot_num_el.InnerText, @"Lot (?<lot_n>[^\s]+)");
                    if (!m.Success)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not parse Lot Number. Ignoring Lot."));
                        continue;
                    }
                    var lot_num = m.Groups["lot_n"].Value;

                    // Only sold lots carry this element; otherwise currency and price stay null
                    // and the lot is still added.
                    var res_el = lot_node.SelectSingleNode(".//div/p/b[contains(text(), 'Sold for')]");
                    string currency = null;
                    string res = null;
                    if (res_el != null)
                    {
                        // The lazy non-digit run ends where the trailing digits and commas begin,
                        // e.g. "Sold for $1,200" gives currency "$" and price "1,200". A failed
                        // parse logs an error but keeps the lot with a null price.
                        m = Regex.Match(res_el.InnerText, @"(?<cur>[^\d\s]+?)(?<price>[\d,]+)$");
                        if (!m.Success)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not parse Lot Realized Price. Ignoring."));
                        }
                        else
                        {
                            currency = m.Groups["cur"].Value;
                            res = m.Groups["price"].Value;
                        }
                    }

                    lots.Add(new TheodoreBruceLot(lot_url, lot_num, res, currency));
                    num_of_lots++;
                    // 0 means no limit. With 5, the loop stops after the fifth lot even mid-page,
                    // and the flag then skips paging and ends the while loop.
                    if (MaxLotsCount != 0 && num_of_lots >= MaxLotsCount)
                    {
                        done_finding_lots = true;
                        break;
                    }
                }

                if (!done_finding_lots)
                {
                    var next_btn = htmlCollectionDoc.DocumentNode.SelectSingleNode("//ul/li/a[contains(text(), 'Next Page')]");
                    if (next_btn == null)
                    {
                        done_finding_lots = true;
                        break;
                    }
                    var url_att = next_btn.Attributes["href"];
                    if (url_att == null)
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Next Page Url not found in the Event page. Ignoring."));
                        done_finding_lots = true;
                        break;
                    }
                    // The href is taken as a host-relative path and prefixed with the current
                    // scheme and host, e.g. "/asp/searchresults.asp?pg=2" becomes an absolute URL
                    // on the same host; Host excludes any port, so none is carried over.
                    if (!Uri.TryCreate(forCollectionURL.Scheme + "://" + forCollectionURL.Host + url_att.Value, UriKind.Absolute, out forCollectionURL))
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not parse Next Page Url in the Next Event page. Ignoring."));
                        done_finding_lots = true;
                        break;
                    }
                    // The next page replaces the document, and the while loop runs the lot XPath
                    // on it again.
                    html = Helpers.HTTPHelper.get_html_Request_with_Cookie(forCollectionURL, myContainer);
                    htmlCollectionDoc = new HtmlDocument();
                    htmlCollectionDoc.LoadHtml(html);
                }
            }
            this.lots = lots;
            this.SetStatus(ParseStatus.Success);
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
            get
            {
                return Lots.Count() > 0;
            }
        }


        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Results crawls of the same URL shape are taken by TheodoreBruceResultsEvent instead.
            return crawlParam.Type == CrawlType.Details &&
                _CanParseThisURL(crawlParam.Url);
        }

        public static bool _CanParseThisURL(Uri URL)
        {
            return URL.Host.ToLower().Contains("theodorebruceauctions.com.au") &&
                Helpers.RegexHelper.IsMatch(URL.AbsolutePath, @"^/asp/searchresults.asp$");
        }

        public override string ToolName
        {
            get
            {
                return "TheodoreBruce Event Crawling New Tool";
            }
        }
    }
}
