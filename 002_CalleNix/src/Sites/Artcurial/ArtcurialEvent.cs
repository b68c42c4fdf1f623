/*
 * Collects the lot URLs of an Artcurial sale page. It reads the sale's node id from the page's
 * shortlink, takes the first batch of lots from the page HTML, then asks the site's JSON load-more
 * endpoint for further batches, offsetting each request by how many lots are already collected.
 * Each batch is turned into ArtcurialLot objects that carry only a URL; their details are filled
 * in later by their own InternalInit. Lots are published and Success is set only once loading
 * stops normally; the nid failure and the page cap both return earlier with an error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalleNix;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System.Linq;
using Events = CalleNix.Events; using ErrorEventHandler = CalleNix.Events.ErrorEventHandler; using ErrorExceptionEventArgs = CalleNix.Events.ErrorExceptionEventArgs; using System.Web;

namespace CalleNix.Sites.Artcurial
{
    public class ArtcurialEvent : ParserBase, IEvent
    {
        /// <summary>
        /// Stays null until InternalInit completes.
        /// </summary>
        private IEnumerable<ArtcurialLot> lots;
        public Uri Url { get; set; }

        internal ArtcurialEvent() { }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.Url = crawlParam.Url;

            String html = HTTPHelper.get_page_html(this.Url, Encoding.UTF8);
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            // The shortlink href ends in /en/node/<nid>; the nid identifies the sale to the
            // load-more endpoint.
            Match node_res = Regex.Match(doc.DocumentNode.SelectSingleNode("//link[@rel='shortlink']").Attributes["href"].Value, @"/en/node/(?<nid>.+)");
            if (!node_res.Success)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't get nid. Aborting."));
                return;
            }
                
            String nid = node_res.Groups["nid"].Value;

            List<ArtcurialLot> lots = new List<ArtcurialLot>();


            // The loop runs until the endpoint signals the last batch, sends no HTML, or a batch
            // has no lot nodes.
            Boolean load = true;
            for (int i = 1; load; i++)
            {
                HtmlNodeCollection lotsNodes;
                if (i == 1)
                {
                    // Page 1 reads the lot tiles straight from the downloaded document, so it
                    // costs no extra request.
                    lotsNodes = doc.DocumentNode.SelectNodes("//div[@id='mosaic__products']/div");
                    load = true;
                }
                else
                {
                    // pos is the number of lots gathered so far, so with 48 per batch the requests
                    // ask for pos=48, then 96, and so on.
                    Uri url = new System.Uri(String.Format("https://www.artcurial.com/en/ajax/load-more?_format=json&nid={0}&context=sale&pos={1}&range=48", nid, lots.Count));
                    String jsonString = HTTPHelper.get_page_html(url, Encoding.UTF8);
                    JToken json = JsonConvert.DeserializeObject<JToken>(jsonString);

                    String results = json["html"].Value<String>();
                    // A null html field means there is nothing more to load.
                    if (results == null)
                        break;

                    String pos = json["pos"].Value<String>();
                    // pos "0" marks the final batch, which is still parsed below before the loop
                    // ends.
                    if (pos == "0")
                        load = false;

                    // The same document object is reloaded with the fragment; its lot tiles are
                    // top-level divs, hence the relative ./div query.
                    doc.LoadHtml(results);
                    lotsNodes = doc.DocumentNode.SelectNodes("./div");
                }

                Boolean result = handle_event_page(lotsNodes, lots);
                // An empty or missing batch ends loading, and the lots gathered so far are kept.
                if (!result)
                    break;

                // The check runs after each batch is added, so the abort comes on the 101st batch
                // and discards everything collected.
                if (i > 100) // at most 48 search results per page for all the aucitons so far. Something could be wrong if there is more than 4800 results.
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "More than 100 pages. Something could be wrong. Aborting."));
                    return;
                }

            }
            this.lots = lots;
            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Appends one ArtcurialLot per tile to lst, returning false only when the batch is null or
        /// empty, which ends paging.
        /// </summary>
        private Boolean handle_event_page(HtmlNodeCollection lots_col, List<ArtcurialLot> lst)
        {
            if (lots_col == null || lots_col.Count == 0)
                return false;

            for (int i = 0; i < lots_col.Count; i++)
            {
                HtmlNode div = lots_col[i];
                // The first anchor with a '/' in its href is taken as the lot link; the href is
                // treated as root-relative and prefixed with the event URL's scheme and host.
                Uri url = new Uri(this.Url.Scheme + "://" + this.Url.Host + div.SelectSingleNode(".//a[contains(@href,'/')]").Attributes["href"].Value);
                lst.Add(new ArtcurialLot(url));
            }
            return true;
        }

        public IEnumerable<ILot> Lots
        {
            get
            {
                return lots.Cast<ILot>();
            }
        }

        public Boolean HasLots
        {
            get
            {
                // Counts by enumerating the whole sequence each time.
                return Lots.Count() > 0;
            }
        }

        public Int32 MaxLotsCount
        {
            get;
            set;
        }

        public override Boolean CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Sale pages are handled for Details crawls; ArtcurialHelper decides what counts as a
            // sale page.
            return crawlParam.Type == CrawlType.Details && ArtcurialHelper.IsArtcurialEventPage(crawlParam);
        }

        public override String ToolName
        {
            get { return "Artcurial Event Crawling New Tool"; }
        }

        public event Events.ErrorEventHandler OnCrawlError;
    }
}
