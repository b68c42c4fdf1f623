/*
 * Reads a Freemans sale catalogue and builds one FreemansLot per listed lot, holding only the
 * values shown in the listing. InternalInit takes the sale number from the URL and fetches the
 * catalogue page to learn how many items the sale has. It then requests a search-results page
 * sized to that count, so every lot appears on one page. Each lot card gives a link, image, lot
 * number, artist, title and first text, which FreemansLot later compares with its own lot page.
 * Any failure sets an error status and returns before the lot list is assigned.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;

#endregion

namespace CalleNix.Sites.Freemans
{
    public class FreemansEvent : ParserBase, IEvent
    {
        private IEnumerable<FreemansLot> lots;

        internal FreemansEvent()
        {
        }

        public Uri Url { get; set; }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            Url = crawlParam.Url;

            string sale_no = null;

            // The sale number is the path segment after /auction-catalog/, ending at a slash or
            // the end of the string; e.g. host/auction-catalog/123/ gives 123. Otherwise the
            // sale_no query parameter is used, and with neither the parse fails.
            Match m = Regex.Match(Url.ToString(), Url.Host + "/auction-catalog/(?<sale_no>[^/]+)(/|$)");
            if (m.Success)
            {
                sale_no = m.Groups["sale_no"].Value;
            }
            else
            {
                NameValueCollection query = HttpUtility.ParseQueryString(Url.Query);
                sale_no = query["sale_no"];
                if (sale_no == null)
                {
                    SetStatus(
                        new ParseExeption(ExeptionLevel.Error, "Could not determine Sale Number."));
                    return;
                }
            }

            // The catalogue page is always requested in the /auction-catalog/<sale_no> form,
            // whichever URL shape was given.
            Uri URL0 = new Uri(Url.Scheme + "://" + Url.Host + "/auction-catalog/" + sale_no);

            string auction_page_content = HTTPHelper.get_page_html(URL0, FreemansHelper.freemans_html_enc);
            HtmlDocument auction_doc = new HtmlDocument();
            auction_doc.LoadHtml(auction_page_content);

            //<h3 class="filter-result"><span>Showing</span> <strong>38</strong> items with <strong>nothing</strong> selected</h3>
            HtmlNode items_count_strong = auction_doc.DocumentNode
                .SelectSingleNode("//h3[@class='filter-result']/strong");
            // The count in the filter-result heading (its first strong element, e.g. 38) sizes the
            // request below; a missing or non-numeric value aborts.
            if (items_count_strong == null)
            {
                SetStatus(
                    new ParseExeption(ExeptionLevel.Error, "Could not determine Number of Lots."));
                return;
            }
            int items_count;
            if (!int.TryParse(items_count_strong.InnerText, out items_count))
            {
                SetStatus(
                    new ParseExeption(ExeptionLevel.Error, "Found Invalid Number of Lots value."));
                return;
            }

            // pg=1 with ps set to the item count asks for one page holding all lots, so no paging
            // is needed; for 38 items in sale 123 the query is pg=1&ps=38&sale_no=123&st=D.
            Uri event_page_url = new
                Uri(
                string.Format(
                Url.Scheme + "://" + Url.Host + "/asp/searchresults.asp?pg=1&ps={0}&sale_no={1}&st=D", items_count,
                sale_no));
            string event_result_page_content = HTTPHelper.get_page_html(
                event_page_url, FreemansHelper.freemans_html_enc);
            HtmlDocument event_result_doc = new HtmlDocument();
            event_result_doc.LoadHtml(
                event_result_page_content);

            HtmlNodeCollection lot_nodes = event_result_doc.DocumentNode
                .SelectNodes("//div[@class='lot-container']/div");

            if (lot_nodes == null)
            {
                SetStatus(
                    new ParseExeption(ExeptionLevel.Error, "Could not get Lots container element in Sale page."));
                return;
            }
            // The number of lot cards must equal the advertised count exactly; any difference
            // aborts the whole sale instead of returning a partial list. This check runs before
            // MaxLotsCount trims the list.
            if (lot_nodes.Count != items_count)
            {
                SetStatus(
                    new ParseExeption(ExeptionLevel.Error,
                                      string.Format("Expecting number of Lots to be {0} But found {1}. Aborting.",
                                                    items_count, lot_nodes.Count)));
                return;
            }

            List<FreemansLot> new_lots = new List<FreemansLot>();
            for (int i = 0; i < lot_nodes.Count; i++)
            {
                HtmlNode lot_node = lot_nodes[i];
                //1)lot+url
                Uri lot_link = null;
                string lot_image_link = null;

                // Link and image come from the lot-image anchor; a card without that anchor still
                // yields a lot, with null URL and image.
                HtmlNode a_link = lot_node.SelectSingleNode(".//div[@class='lot-image']/a");
                if (a_link != null)
                {
                    string lurl = Extentions.HtmlFixAndDecode(a_link.Attributes["href"].Value);
                    lot_link = new Uri(lurl);

                    HtmlNode img_node = a_link.SelectSingleNode("./img");
                    if (img_node != null)
                    {
                        lot_image_link = img_node.Attributes["src"].Value;
                    }
                }

                //3)lotnumber
                string lot_number = null;
                //2)name
                string lot_name = null;
                //2?)artist
                string artist = null;
                string lot_txt = null;
                HtmlNode lot_detail = lot_node.SelectSingleNode(".//div[@class='lot-meta']");
                if (lot_detail != null)
                {
                    HtmlNode lot_meta = lot_detail.SelectSingleNode("./span[@class='teaser-lot-no']");
                    if (lot_meta != null)
                    {
                        // The lot number is whatever follows "Lot " in the teaser text, e.g. "Lot
                        // 12A" gives 12A; otherwise it stays null.
                        m = Regex.Match(lot_meta.InnerText, "Lot (?<lot_number>.+)$");
                        if (m.Success)
                        {
                            lot_number = m.Groups["lot_number"].Value;
                        }
                    }

                    HtmlNode piece_meta = lot_detail.SelectSingleNode("./div[@class='lot-artist']");
                    if (piece_meta != null)
                    {
                        // Splits the artist line at the first comma after a parenthesised part:
                        // "Artist, (b. 1900), Title" gives artist "Artist, (b. 1900)" and name
                        // "Title". A line without a comma followed by a parenthesis fails the
                        // match, and both values become empty strings, not null.
                        m = Regex.Match(piece_meta.InnerText,
                                        "^(?<artist>[^,]+(,\\s*\\([^\\)]*\\)))(,(?<lot_name>.*))?$");
                        artist = m.Groups["artist"].Value.Trim();
                        lot_name = m.Groups["lot_name"].Value.Trim();
                    }
                    // The first text of the meta block is passed to FreemansLot as its price text,
                    // which it later checks against the lot page estimate or sold price.
                    lot_txt = ParserHelper.get_inner_first_text(lot_detail);
                }

                new_lots.Add(new FreemansLot(lot_link, lot_image_link, lot_number, artist, lot_name, lot_txt));

                // A MaxLotsCount of 0 means no limit; otherwise the loop stops once i + 1 reaches
                // it, e.g. a limit of 5 keeps lots 0 to 4.
                if (MaxLotsCount != 0 && ((i + 1) >= MaxLotsCount))
                {
                    break;
                }
            }

            lots = new_lots;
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

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details
                   && FreemansHelper.IsFreemansEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Freemans Event Crawling New Tool"; }
        }

        public event Events.ErrorEventHandler OnCrawlError;
    }
}
