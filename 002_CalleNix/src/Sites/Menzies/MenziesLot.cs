/*
 * Parses one Menzies lot page into the detailed lot fields. It fetches the page, reads the image
 * link, and finds the catalogue details block, with no block ending the parse as an Error. It then
 * reads lot number, artist, title with an optional year, medium, size, inscription, labelled extra
 * fields and prices. A lot built by MenziesEvent keeps its listing lot number and artist and only
 * warns if the page differs. Name and prices are compared and then replaced by the page values.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using System;
using CalleNix.Interfaces;
using System.IO;


namespace CalleNix.Sites.Menzies
{
    public class MenziesLot : ParserBase, ILotDetails, ILot
    {
        /// <summary>
        /// Holds the raw response of the last InternalInit.
        /// </summary>
        private string html;

        private bool initialized_by_event = false;

        public MenziesLot() { }

        

        internal MenziesLot(Uri url)
        {
            URL = url;
        }

        internal MenziesLot(Uri url, string lot_num, string artist, string name, string estimate, string currency, string realized)
        {
            initialized_by_event = true;

            URL = url;
            LotNum = lot_num;
            Artist = new Artists(artist);
            Name = name;
            Estimate = estimate;
            Currency = currency;
            Realized = realized;
        }



        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;

            
            // A request is made here even for a lot built by the event, so the page values can be
            // checked against the listing values.
            html = URL.CreateRequest().GetHttpResponse().Response;

            var doc = new HtmlDocument();
            doc.LoadHtml(html);


            #region Image (Non-mendatory as there is some exception.)
            // Takes the href of a link inside the image field. A missing image only warns, unlike
            // the details block and title.
            var img_el = doc.DocumentNode.SelectSingleNode(@"//div[contains(@class, 'field field-name-field-image') or contains(@class, 'field-type-image')]//a");
            if (img_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get img_el"));
            else Image = img_el.Attributes["href"].Value;
            #endregion


            // All later fields except the image are searched inside this block, found by a fixed
            // element id.
            var lot_details_el = doc.DocumentNode.SelectSingleNode(@"//div[@id='block-views-catalogue-details-block--2']//div[@class[contains(.,'view-catalogue-details')]]");
            
            if (lot_details_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get lot_details_el"));
                return;
            }


            #region LotNum
            var lot_n_el = lot_details_el.SelectSingleNode(@".//div[contains(@class,'views-field-field-external-lot')]/div[@class='field-content']");
            if (lot_n_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get lot_n_el"));
            else
            {

                // The pattern takes the word characters after "Lot". So "Lot 12-A" yields "12",
                // while the listing pattern in MenziesEvent keeps "12-A" and this then raises the
                // mismatch warning.
                var val = RegexHelper.GetValue(@"Lot\s*(?<lot_n>\w+)", lot_n_el.InnerText, "lot_n");


                // For event-built lots the listing value wins and the page value is only compared.
                if (initialized_by_event)
                {
                    if (LotNum != val)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "initialized_by_event LotNum is different"));
                }
                else
                    LotNum = val;
            }
            #endregion

            #region Artist
            // Artist, title, medium, size and inscription are sibling divs of the lot number's
            // field, reached through its parent. Without that field they are looked up anywhere in
            // the details block.
            var fields_el = lot_n_el ?? lot_details_el;
            var siblings = lot_n_el == null ? ".//div" : "../following-sibling::div";
            var artist_el = fields_el.SelectSingleNode(siblings + @"[@class='views-field views-field-field-artistname']/h1");
            if (artist_el == null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get artist_el"));
            else
            {
                var val = artist_el.InnerText.HtmlDecode();
                // The page text is compared with the stored artist's FullSourceName. Only a lot
                // not built by the event takes the page artist.
                if (initialized_by_event)
                {
                    if (Artist.FullSourceName != val)
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "initialized_by_event Artist is different"));
                }
                else
                    Artist = new Artists(val);
            }
            #endregion

            #region Name
            var name_el = fields_el.SelectSingleNode(siblings + @"[@class='views-field views-field-title']/h2");
            if (name_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get name_el. Aborting."));
                return;
            }
            

            var _name = name_el.InnerText.HtmlDecode().Trim();
            // The lazy name ends at the first whitespace followed by an optional "in " or "c" and
            // four digits, or else at the end of the text. For example, "Harbour Scene c1925"
            // gives "Harbour Scene" and "1925", and "Untitled in 1960" gives "Untitled" and
            // "1960". Any text after that first year is dropped.
            var groups = RegexHelper.GetGroupCollection(@"^(?<name>.+?)((\s+(in\s+)?c?(?<year>\d{4}))|$)", _name, "name", "year");
            _name = groups["name"].Trim();
            string year = groups["year"];

            // Created is set only when a year was found, so otherwise it keeps its earlier value.
            if (year != "")
                Created = year;

            if (initialized_by_event)
            {
                if (Name != _name)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "initialized_by_event Name is different"));
            }
            // Unlike lot number and artist, the page title replaces the event value even after a
            // mismatch.
            Name = _name;
            #endregion

            #region Medium
            var medium_el = fields_el.SelectSingleNode(siblings + @"[@class='fieldset views-fieldset']/div[@class='views-field views-field-field-art-medium']");
            if (medium_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get medium_el"));
            }
            else
            {
                Medium = medium_el.InnerText.HtmlDecode().Trim();


            }
            #endregion

            #region Measure
            var measure_el = fields_el.SelectSingleNode(siblings + @"[@class='fieldset views-fieldset']/div[@class='views-field views-field-field-size']");
            if (measure_el == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get measure_el"));
            }
            else
            {
                Measure = measure_el.InnerText.Trim();

            }
            #endregion

            #region Signed
            var inscription_el = fields_el.SelectSingleNode(siblings + @"[@class='fieldset views-fieldset']/div[@class='views-field views-field-field-inscriptions']");
            if (inscription_el != null && inscription_el.InnerText.Trim() != "")
            {
                // The pattern needs "signed" as a whole word, so "unsigned" alone gives the
                // warning. When there is no inscription or it lacks the word, Signed stays null
                // rather than false.
                if (RegexHelper.IsMatch(inscription_el.InnerText, @"\bsigned\b"))
                {
                    Signed = true;
                }
                else
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Expecting 'signed' text when inscribed."));
                }
            }
            #endregion

            #region Other Info
            // Extra fields are siblings of the title's parent whose class contains "views-field
            // views-field-field-". Each has a span heading and a div value. Siblings without a
            // span are passed over.
            var other_info_els = name_el.SelectNodes(@"../following-sibling::div[@class[contains(.,'views-field views-field-field-')]]");
            if (other_info_els != null)
            foreach (var el in other_info_els)
            {
                #region get info_head_el, continue if not
                var info_head_el = el.SelectSingleNode("./span");
                if( info_head_el == null )
                {
                    continue;
                }
                #endregion

                var value = el.SelectSingleNode("./div").InnerText.Trim();
                // The heading is lowercased and stripped of spaces and colons, so "Provenance:"
                // matches "provenance".
                switch (info_head_el.InnerText.ToLower().Trim().Trim(':'))
                {
                    case "provenance":
                        Provenance = value;
                        break;

                    case "exhibition":
                    case "exhibited":

                        ExhibitionHistory = value;

                        break;

                    case "special notes":

                        // Any special note other than exactly "VIEW VIDEO" raises a Warning, but
                        // it is still stored.
                        if (value != "VIEW VIDEO")
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Check this note."));
                        }
                        CatalogueNotes = value;
                        break;

                    // These headings are recognised and deliberately not stored, so they raise no
                    // warning.
                    case "reference":
                    case "related work":
                    case "related works":
                    case "read related essay":
                        break;

                    default:
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized header."));
                        break;
                }

            }
            #endregion

            #region prices
            string estimate, currency, realized;
            // Prices come from the whole details block through the listing routine. A difference
            // from event values warns, then the page values replace them.
            MenziesEvent.get_prices(this, lot_details_el, out estimate, out currency, out realized);
            if (initialized_by_event && (Estimate != estimate || Currency != currency || Realized != realized))
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Price mismatch Event value."));
            }

            Estimate = estimate;
            Currency = currency;
            Realized = realized;

            #endregion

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
        public string Edition { get { return ""; } }
        public string Medium { get; private set; }
        public string Condition { get { return null; } }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        public Dimensions Dimension
        {
            // Computed again on every read from the current Measure, with any problems reported on
            // this lot.
            get{ return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); }
        }


        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Claims only Details crawls that MenziesHelper recognises as a lot page.
            return crawlParam.Type == CrawlType.Details && MenziesHelper.IsMenziesLotPage(crawlParam);
        }
        public override string ToolName { get { return "Menzies Single Lot Crawling Tool"; } }

    }


}
