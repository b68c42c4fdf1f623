using System;
using System.IO;
using System.Linq;
using HtmlAgilityPack;

using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Skinner
{
    /// <summary>
    /// Details parser for a single lot page. The lot page carries the same lot_description block
    /// as the listing item, so number, price and currency are read with
    /// SkinnerEvent.get_lot_num_and_realized. Listing values passed in by the event are kept when
    /// the page has none.
    /// </summary>
    public class SkinnerLot : ParserBase, ILotDetails
    {
        public SkinnerLot() { }

        internal SkinnerLot(Uri url)
        {
            URL = url;
        }

        internal SkinnerLot(Uri url, CrawlType Type, string lot_num, string realized, string currency)
        {
            URL = url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(URL.CreateRequest().GetHttpResponse().Response);

            // <div class="lot-image"><img src="/images/2718-12.jpg"></div>
            HtmlNode img_el = doc.DocumentNode.SelectSingleNode("//div[@class='lot-image']//img[@src]");
            if (img_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get img_el."));
            else
            {
                string src = img_el.Attributes["src"].Value;
                Image = src.StartsWith("/") ? URL.Scheme + "://" + URL.Host + src : src;
            }

            // <div class="lot_description"> <h1>artist</h1> <h2>title</h2>
            //   <dl><dt>Lot:</dt><dd>12</dd> <dt>Estimate:</dt><dd>$1,000-$1,500</dd>
            //   <dt>Sold for:</dt><dd><span>$1,250</span></dd></dl>
            //   <div class="description">line<br>line</div> </div>
            HtmlNode desc_el = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'lot_description')]");
            if (desc_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get lot_description div."));
                return;
            }

            string lot_num = null, realized = Realized, currency = Currency;
            if (!SkinnerEvent.get_lot_num_and_realized(this, desc_el, ref lot_num, ref realized, ref currency))
                return;
            // The lot page number wins; a mismatch with the listing only warns.
            if (LotNum != null && LotNum != lot_num)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "lot_num is different than in Event page."));
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;

            HtmlNode artist_el = desc_el.SelectSingleNode("./h1");
            if (artist_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get artist_el."));
            else Artist = new Artists(artist_el.InnerText.HtmlDecode().Trim2());

            HtmlNode name_el = desc_el.SelectSingleNode("./h2");
            if (name_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get name_el."));
            else
            {
                Name = name_el.InnerText.HtmlDecode().Trim2();
                // "Harbor, 1950" gives Name "Harbor" and Created "1950".
                string name = Name, created;
                if (ParserHelper.extract_Created_from_Field(ref name, out created, this))
                {
                    Name = name;
                    Created = created;
                }
            }

            // The estimate keeps the second currency; the price's currency goes first.
            HtmlNode estimate_el = desc_el.SelectSingleNode("./dl/dt[text()[contains(.,'Estimate:')]]/following-sibling::dd");
            if (estimate_el != null)
            {
                string estimate, estimate_currency;
                ParserHelper.get_estimate(this, estimate_el.InnerText.HtmlDecode().Trim(), out estimate, out estimate_currency);
                if (estimate == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not read estimate."));
                Estimate = estimate;
                if (Currency == null) Currency = estimate_currency;
            }

            HtmlNode text_el = desc_el.SelectSingleNode("./div[@class='description']");
            if (text_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get description div."));
            else
            {
                Description = text_el.InnerHtml.ClearHTML(true);
                string[] lines = Description.Split('\n').Select(l => l.Trim()).Where(l => l != "").ToArray();
                Medium = MediumHelper.get_medium_from_description(lines, true).TrimIfNotEmpty();
                Measure = MediumHelper.get_measure_from_description(lines, true).TrimIfNotEmpty();
                if (Created == null) Created = CreatedHelper.get_Created_form_Description_string(Description, this);
            }

            SetStatus(ParseStatus.Success);
        }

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
        public string Edition { get; private set; }
        public string Medium { get; private set; }
        public string Condition { get; private set; }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }

        public Dimensions Dimension
        {
            get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); }
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && SkinnerHelper.IsSkinnerLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Skinner Single Lot Crawling Tool"; }
        }
    }
}
