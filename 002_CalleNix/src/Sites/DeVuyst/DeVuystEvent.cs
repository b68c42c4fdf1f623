using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using System.Text.RegularExpressions;

using CalleNix.Interfaces;
using CalleNix.Helpers;
using System.Web;

namespace CalleNix.Sites.DeVuyst
{
    /// <summary>
    /// Collects every lot link from a DeVuyst all-works listing, across all pagination pages.
    /// </summary>
    public class DeVuystEvent : ParserBase, IEvent
    {
        internal DeVuystEvent() { }
        /// <summary>
        /// Sets the instance of a new event.
        /// </summary>
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.Url = crawlParam.Url;

            List<DeVuystLot> list = new List<DeVuystLot>();
            string html = this.Url.CreateRequest().GetHttpResponse().Response;

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            //Getting total
            int total_lots = int.Parse(Regex.Match(doc.DocumentNode.SelectSingleNode("//span[@class='subnav__pagination__label']").InnerText, @"\d+-\d+ / (?<total_lots>\d+)").Groups["total_lots"].Value);


            // The total is read from a label of the form "1-50 / N", or "1-12 / 12" for a short
            // listing. The last pagination item's text is the page count, so 7 means pages 1 to 7
            // are loaded.
            int total_pages = int.Parse(doc.DocumentNode.SelectSingleNode("//li[@class='subnav__pagination__item'][last()]").InnerText);
            for (int page = 1; page <= total_pages; page++)
            {
                //Loading Page Contents
                if (page > 1)
                {
                    //Loading new page query
                    var htmlQuery = HttpUtility.ParseQueryString(this.Url.Query);
                    // Sets or replaces the page value. Other query values in the event URL are
                    // kept.
                    htmlQuery["page"] = page.ToString();
                    Uri newURL = this.Url.set_URL_Query(htmlQuery);
                    html = newURL.CreateRequest().GetHttpResponse().Response;
                    // The same document object is reloaded for each page.
                    doc.LoadHtml(html);
                }

                // Only the first anchor in each listing item is used. Its href goes straight to
                // new Uri, so it must be absolute.
                HtmlNodeCollection li_lots = doc.DocumentNode.SelectNodes("//li[@class='views-item']/a[1]");

                for (int i = 0; i < li_lots.Count; i++)
                {
                    HtmlNode li_lot = li_lots[i];
                    Uri url = new Uri(li_lot.Attributes["href"].Value);
                    // Only the URL is set here. The lot fields stay empty until that lot's own
                    // InternalInit runs.
                    DeVuystLot lot = new DeVuystLot(url);
                    list.Add(lot);
                }
            }

            //trying to validate the number of lots found, if not failed.
            if (list.Count != total_lots)
            {
                // If the link count differs from the advertised total, the event fails and Lots
                // stays null.
                SetStatus(new ParseExeption(ExeptionLevel.Error, "unexpected number of Lots."));
                return;
            }
            
            this.lots = list;

            SetStatus(ParseStatus.Success);

        }

        #region Properties

        /// <summary>
        /// Url
        /// </summary>
        public Uri Url { get; set; }

        private IEnumerable<DeVuystLot> lots;
        #endregion

        #region interface members



        /// <summary>
        /// Bidding lots
        /// </summary>
        public IEnumerable<ILot> Lots
        {
            get { return lots; }
        }


        /// <summary>
        /// True when event has bidding lots
        /// </summary>
        public bool HasLots
        {
            get { return Lots.Count() > 0; }
        }

        /// <summary>
        /// The number of lots expexted for the event.
        /// </summary>
        public int MaxLotsCount
        {
            get;
            set;
        }

        #endregion

        #region FORM

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details &&
                DeVuystHelper.IsDeVuystEventPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "DeVuyst Event Crawling New Tool";
            }
        }

        #endregion
    }
}
