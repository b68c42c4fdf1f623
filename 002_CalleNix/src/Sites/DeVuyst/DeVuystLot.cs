/*
 * Parses one lot detail page into the ILotDetails fields. InternalInit downloads the page and
 * reads the lot number, then the title and artist from the heading, then the image. It then splits
 * the spec line into medium, measure and signature, and reads the estimate, the hammer price and
 * one optional details section. Several steps remove a node and then read its parent's text, so
 * their order matters. Dimension is computed from Measure on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Xml.XPath;
using System.Xml.Schema;

using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.DeVuyst
{
    public class DeVuystLot : ParserBase, ILotDetails
    {
        public virtual string LotNum { get; private set; }
        public virtual Uri URL { get; private set; }
        public string Estimate { get; private set; }
        public string Description { get; private set; }
        public string FullDescription { get; private set; }
        public string Provenance { get; private set; }
        public Artists Artist { get; private set; }
        public string Name { get; private set; }
        public virtual string Currency { get; private set; }
        public string Measure { get; private set; }
        public virtual string Realized { get; private set; }
        public virtual bool IsWithdrawn { get; private set; }
        public string CatalogueNotes { get; private set; }
        public string Image { get; private set; }
        public Stream ImageStream { get; private set; }
        public string Created { get; private set; }
        public string Edition { get { return ""; } }
        public string Medium { get; private set; }
        public string Condition { get { return null; } }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        public Dimensions Dimension
        {
            // Recomputed on every access from Measure with the default regexes; nothing is cached.
            get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, this.Measure); }
        }

        public DeVuystLot() { }

        /// <summary>
        /// Lets the event parser record a lot's URL without fetching anything; InternalInit later
        /// replaces URL with the crawl URL.
        /// </summary>
        internal DeVuystLot(Uri url)
        {
            this.URL = url;
        }

        private string html;
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.URL = crawlParam.Url;
            html = URL.CreateRequest().GetHttpResponse().Response;

            HtmlDocument docLot = new HtmlDocument();
            docLot.LoadHtml(html);

            // For a label "Lot 12" LotNum is "12"; if the pattern does not match, the group value,
            // and so LotNum, is an empty string.
            LotNum = Regex.Match(docLot.DocumentNode.SelectSingleNode("//span[@class='workdetail__lotnumber-black']").InnerText, @"Lot\s+(?<lot_num>.+)$").Groups["lot_num"].Value;

            HtmlNode heading_h1 = docLot.DocumentNode.SelectSingleNode("//h1[contains(@class,'main-title')]") ;
            // The title is the first span in the h1 without the label class; removing it
            // afterwards leaves only the artist text in the heading.
            HtmlNode name_span_el = heading_h1.SelectSingleNode(".//span[not(@class='main-title__label')]");
            this.Name = name_span_el.InnerText.HtmlDecode().Trim();
            name_span_el.Remove();

            // Whitespace runs in the remaining heading text are collapsed to one space, so
            // multi-line markup gives a single-line artist name.
            this.Artist = new Artists(Regex.Replace(heading_h1.InnerText.HtmlFixAndDecode(), @"\s+", " ").Trim());
             
            // The image src is treated as host-relative and prefixed with the lot URL's scheme and
            // host.
            this.Image = this.URL.Scheme + "://" + this.URL.Host +  docLot.DocumentNode.SelectSingleNode("//div[contains(@class,'slideshow-print-image')]/img").Attributes["src"].Value;

            //Info details
            HtmlNode sibling_el = docLot.DocumentNode.SelectSingleNode("//header[@class='editorial-article__header']/h3");
            HtmlNode sibling_span = sibling_el.SelectSingleNode("./span");
            // The span text is split on '-' and blank pieces are dropped, so "Oil on canvas - 50 x
            // 60 cm - Signed" gives three pieces.
            var specs = sibling_span.InnerText.Split('-').Select(s => s.Trim()).Where(s => s != "").ToList();
            for (int i = 0;i<specs.Count; i++)
            {
                string spec = specs[i];
                // Checks run as medium, then measure, then a "Sig" substring, so a piece that
                // qualifies as both medium and measure becomes Medium. A later piece of the same
                // kind overwrites an earlier one, and an unmatched piece adds a warning while
                // parsing continues.
                if (MediumHelper.is_medium_line(spec, true, false, true)){
                    this.Medium = spec;
                }
                else if (MediumHelper.is_measure_line(spec, true))
                {
                    this.Measure = spec;
                }
                else if (spec.Contains("Sig")){
                    this.Signed = true;
                }
                else SetStatus(new ParseExeption(ExeptionLevel.Warning, "unrecognized string."));

            }
            // With the spec span removed, the h3 text is only the estimate.
            sibling_span.Remove();

            string estimate_txt = Regex.Replace(sibling_el.InnerText.HtmlFixAndDecode(), @"\s+", " ").Trim();
            // "EUR 2 000 - 3 000" gives Currency "EUR" and Estimate "2000 - 3000"; text that does
            // not match leaves Currency empty and Estimate " - ".
            var estimation_match = Regex.Match(estimate_txt, @"^(?<cur>.+?)\s(?<from>[\d\s]+) - (?<to>[\d\s]+)$");
            this.Currency = estimation_match.Groups["cur"].Value;
            this.Estimate = estimation_match.Groups["from"].Value.Replace(" ", "") + " - "+estimation_match.Groups["to"].Value.Replace(" ", "");

            // The hammer price of an auctioned work, in the estimate's form: "EUR 3 200" gives
            // Realized "3200".
            HtmlNode realized_el = docLot.DocumentNode.SelectSingleNode("//span[@class='workdetail__price']");
            // A missing price span gives Match.Empty, whose Success is false, so Realized stays
            // null.
            Match realized_match = realized_el == null ? Match.Empty : Regex.Match(realized_el.InnerText.HtmlFixAndDecode().Trim(), @"\s(?<price>[\d\s]+)$");
            if (realized_match.Success)
                this.Realized = realized_match.Groups["price"].Value.Replace(" ", "");
            
            //Details
            HtmlNode sibling_h5 = docLot.DocumentNode.SelectSingleNode(@"//main[@class='editorial-article__content']//h5");
            // Only the first h5 in the main content is examined, and the field is its parent's
            // text once the heading is removed. A "Literature" heading is skipped, and any other
            // unlisted heading throws, which ends the parse before the success status.
            if (sibling_h5 != null)
            {
                HtmlNode sibling_h5_parent = sibling_h5.ParentNode;
                switch (sibling_h5.InnerText.Trim())
                {
                    case "Provenance":
                        sibling_h5.Remove();
                        this.Provenance = sibling_h5_parent.InnerText.HtmlDecode().Trim(); break;
                    case "Remarks":
                        sibling_h5.Remove();
                        this.CatalogueNotes = sibling_h5_parent.InnerText.HtmlDecode().Trim(); break;
                    case "Exhibition":
                        sibling_h5.Remove();
                        this.ExhibitionHistory = sibling_h5_parent.InnerText.HtmlDecode().Trim(); break;
                    case "Literature":
                        break;
                    default:
                        throw new Exception();
                }
            }

            SetStatus(ParseStatus.Success);
        }
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Lot pages are taken only for Details crawls; the results lot class reuses this
            // parser for Results crawls.
            return crawlParam.Type == CrawlType.Details && 
                DeVuystHelper.IsDeVuystLotPage(crawlParam); 
        }
        public override string ToolName
        {
            get
            {
                return "DeVuyst Single Lot Crawling Tool";
            }
        }
    }
}
