/*
 * Parses one lot's detail page into the ILotDetails fields. InternalInit forces the English page
 * and reads the left column first: lot number, name and creation date, artist, estimate, award and
 * image. It then splits the right column's text into segments and sorts each segment into medium,
 * measure, created, edition, catalogue notes or provenance. A missing left column, lot number,
 * name element or right column, or a name the pattern can't read, ends the parse with an Error.
 * Fields set before that point are kept. Most other gaps only add a Warning or Message. Values
 * passed in by QuittenbaumEvent are checked or replaced by the page's own values.
 */
using HtmlAgilityPack;
using System;
using System.Text.RegularExpressions;
using System.Web;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNix.Sites.Quittenbaum
{
    public class QuittenbaumLot : ParserBase, ILotDetails, ILot
    {
        /// <summary>
        /// True only for lots created by QuittenbaumEvent; it enables the lot-number cross-check
        /// against the event value.
        /// </summary>
        bool initialized_by_event = false;

        #region Constructors
        public QuittenbaumLot() { }
        internal QuittenbaumLot(Uri url) { URL = url; }
        internal QuittenbaumLot(Uri lot_url,
            string lot_num, string realized, string currency)
        {
            URL = lot_url;
            initialized_by_event = true;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }
        #endregion


        #region ParserBase methods
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;

            var query = HttpUtility.ParseQueryString(URL.Query);
            // Language=eng is added to whatever query the lot URL already has, so the English
            // labels matched below ("Lot", "Estimate", "Award:") appear on the page.
            query["Language"] = "eng";
            URL = URL.set_URL_Query(query);

            var html = URL.get_html_Get_or_Post_Request();

            var doc = new HtmlDocument();
            doc.LoadHtml(html);


            var auction_number = QuittenbaumEvent.get_auction_number(doc);

            var col_left_details = doc.DocumentNode.SelectSingleNode("//article//aside[1]");//1st article => the actual lot data
            var col_left_details_lower_case = col_left_details?.InnerText.HtmlDecode().ToLower();

            if (col_left_details == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't get col_left_details element. Aborting"));
                return;
            }

            var lot_num_node = col_left_details.SelectSingleNode(".//dt[text()='Lot']/following-sibling::dd");
            if (lot_num_node == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't get lot_num element. Aborting"));
                return;
            }
            // Keeps the last whitespace-separated token, so "Lot 17" gives "17". Text without
            // inner whitespace gives an empty string.
            var lot_num = Regex.Match(lot_num_node.InnerText.Trim(), "\\s(?<lot_num>[^\\s]+)$").Groups["lot_num"].Value;
            // A mismatch is only a Warning, and the value read from this page replaces the one
            // from the event.
            if (initialized_by_event && LotNum != lot_num)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "LotNum has differnet value than the value in Event page."));
            }
            LotNum = lot_num;


            var name_node = col_left_details.SelectSingleNode("./h2");
            if (name_node == null)
            {
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't get name element. Aborting"));
                return;
            }

            var name_created = name_node.InnerText.HtmlDecode();
            if (name_created == "")
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Name was not extracted."));
            else
            {
                // The name runs up to an optional trailing ", part" in which the part has no comma
                // and contains two consecutive digits. For example, "Chair, circa 1960" gives the
                // name "Chair" and created "circa 1960", while "Table, oak" stays whole as the
                // name. The match fails if the text holds a line break, since "." doesn't cross
                // it.
                var m = Regex.Match(name_created, "^(?<name>.+?)(,\\s*(?<created>[^,]*\\d{2}[^,]*))?$");
                if (!m.Success)
                {
                    SetStatus(new ParseExeption(ExeptionLevel.Error, "Unexpected Name. Aborting"));
                    return;
                }

                Name = m.Groups["name"].Value;

                var created = m.Groups["created"].Value;
                // When no created part was found but the text still has two digits in a row,
                // Created is left unset with a Warning. Otherwise Created gets the part, which is
                // an empty string when there is none.
                if (created == "" && Regex.IsMatch(name_created, "\\d{2}"))
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Created might not be extracted."));
                else
                    Created = created;
            }

            // The label may be "Artist:" or "Manufacturer:", with either initial case. A missing
            // artist only adds a Warning.
            var artist_node = col_left_details.SelectSingleNode(".//dt[text() = 'Artist:' or text() = 'artist:' or text() = 'Manufacturer:' or text() = 'manufacturer:']/following-sibling::dd");
            if (artist_node == null)//artist isn't always on qui[ten]*bau[m].de -nobody knows why.	
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not get Artist Name."));
            else
            {
                var artist_name = artist_node.InnerText.HtmlDecode().Trim();
                Artist = new Artists(artist_name);
            }

            var est_node = col_left_details.SelectSingleNode(".//dt[text() = 'Estimate' or text() = 'estimate']/following-sibling::dd");
            if (est_node != null)
            {
                // The price takes digits, thousands separators, spaces and hyphens, so "1000 - 1500
                // EUR" keeps the whole range and "EUR" becomes the currency.
                var groupCollection = RegexHelper.GetGroupCollection("(?<price>[\\d,. -]+)(?<cur>.+)", est_node.InnerHtml.HtmlDecode(),
                    new string[] { "price", "cur" });
                Estimate = groupCollection["price"].Trim();
                if (string.IsNullOrEmpty(Estimate))
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get Estimate price. Ignoring"));

                // This currency is kept only when the lot has no award; the award block below
                // overwrites it.
                Currency = groupCollection["cur"].Trim();
                if (string.IsNullOrEmpty(Currency))
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get Currency. Ignoring"));
            }



            //Get realized
            var award_node = col_left_details.SelectSingleNode(".//dt[text() = 'Award:']/following-sibling::dd");
            if (award_node != null) //it doesn't have to be if lot in sale
            {
                // Same pattern as the event list: the number before whitespace is the price, the
                // rest is the currency. It replaces any price that came from the event.
                var groupCollection = RegexHelper.GetGroupCollection("(?<pri>\\d[\\d,.]*)\\s+(?<cur>.*)$",
                    award_node.InnerText, new string[] { "cur", "pri" });
                Realized = groupCollection["pri"];
                if (string.IsNullOrEmpty(Realized))
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get Realized price. Ignoring"));

                // The award currency replaces any currency taken from the estimate, and it is
                // decoded but not trimmed.
                Currency = groupCollection["cur"].HtmlDecode();
                if (string.IsNullOrEmpty(Currency))
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get Currency. Ignoring"));
            }

            //ImageSrc
            var ImageNodes = doc.DocumentNode.SelectNodes("//div[contains(@class,'auction-im')]//a[contains(@title,'Pic 1') or contains(@href,'noCopyrightEng.png') or contains(@href,'noPicEng.png')]/img");
            if (ImageNodes == null)
                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Couldn't get Image."));
            else
            {
                var image_node = ImageNodes[0];
                string imageLink = image_node.Attributes["src"].Value;
                // A relative src gets a leading slash before it is joined to the lot's scheme and
                // host, so "img/a.jpg" becomes "/img/a.jpg".
                if (!imageLink.StartsWith("/")) { imageLink = "/" + imageLink; }
                Image = new Uri(URL.Scheme + "://" + URL.Host + imageLink).ToString();
            }


            #region lot_col_right_details

            var lot_col_right_details = doc.DocumentNode.SelectSingleNode("//article//aside[2]");
            if (lot_col_right_details == null)
            {
                // This Error return leaves the left-column fields already set.
                SetStatus(new ParseExeption(ExeptionLevel.Error, "Couldn't get lot_col_right_details element. Aborting"));
                return;
            }


            var text = lot_col_right_details.InnerHtml.HtmlToText();

            // Segments break at line breaks, at ". " after three word characters, a ")" or a
            // digit, and at the space after "cm.". With these patterns, "Oak. 80 cm. Signed"
            // breaks after "Oak" and after "80 cm.".
            var segments = SplitterHelper.split_not_inside_brackets_ToArray(this, text, new string[] { @"(\r)?\n", @"(?<=(\w{3}|\)|\d))\. ", @"(?<=cm\.) " });
            var separators_array = Helpers.SplitterHelper.get_separators_array(text, segments);

            for (int i = 0; i < segments.Length; i++)
            {
                var line = segments[i];
                //Signed
                bool is_signed_line = false;
                // This check is case-sensitive, so a capitalised "Signed" doesn't set Signed; the
                // case-insensitive check after the loop then reports it as a Message.
                if (RegexHelper.IsMatch(line, "\\bsigned\\b"))
                {
                    Signed = true;
                    is_signed_line = true;
                }

                #region Description related items
                // Only the first medium line and then the first measure line are taken. A segment
                // claimed by either never reaches the created, edition, catalogue or provenance
                // checks.
                if (string.IsNullOrEmpty(Medium) && MediumHelper.is_medium_line(line, true, false, true))
                    Medium = line;

                else if (string.IsNullOrEmpty(Measure) && MediumHelper.is_measure_line(line, false))
                    Measure = line;

                else
                {
                    var Created_detail = Helpers.CreatedHelper.get_Created_form_Description_string(line, this, true);
                    if (Created_detail != null && string.IsNullOrEmpty(Created))
                    {
                        var m = Regex.Match(Created_detail, "(?<from>\\d{4})\\s*-\\s*(?<to>\\d{4})");
                        if (m.Success)
                        {
                            // A year range wider than 10 years is dropped, so "1920 - 1935" (15)
                            // is ignored and "1960-1965" is kept.
                            var to_from_diff = int.Parse(m.Groups["to"].Value) - int.Parse(m.Groups["from"].Value);
                            if (to_from_diff > 10)
                                Created_detail = null;
                        }
                        if (Created_detail != null)
                        {
                            Created = Created_detail;
                            // A segment used as Created skips the edition, catalogue and
                            // provenance checks.
                            continue;
                        }
                    }

                    var Edition_detail = EditionHelper._get_Edition(this, line);
                    // Edition needs both a helper match and the word "edition" in the segment, and
                    // only the first such segment is stored.
                    if (string.IsNullOrEmpty(Edition) && Edition_detail != null && line.ToLower().Contains("edition"))
                        Edition = line;

                    else if (line.ToLower() == "cat" && i + 1 < segments.Length) //text becomes CATALOGUE NOTES inside center div
                    {
                        i += 1;
                        CatalogueNotes = segments[i];
                    }

                    else
                    {
                        var match = Regex.Match(line, "Provenance:\\s*(?<prov>.+)$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        if (match.Success)
                        {
                            // Each later Provenance segment overwrites the earlier one.
                            Provenance = match.Groups["prov"].Value;
                        }
                        else if (!is_signed_line
                            && !line.ToLower().Contains("fram") && !line.ToLower().Contains("preserved")
                            && !line.ToLower().Contains("mention") && !line.ToLower().Contains("mounted")
                            && !line.Contains("Art & AntiquesArt") && !line.StartsWith("Verso:")
                            )
                        {

                        }
                    }

                }
                #endregion
            }

            if (Signed != true && Regex.IsMatch(text, "\\bsigned\\b", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                SetStatus(new ParseExeption(ExeptionLevel.Message, "Signed might not be extracted."));


            // The pattern only needs "cat" not preceded by "(", so any word containing it, such as
            // "location", also raises this Message.
            if (string.IsNullOrEmpty(CatalogueNotes) && Regex.IsMatch(text, "(?<!\\()cat", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                SetStatus(new ParseExeption(ExeptionLevel.Message, "CatalogueNotes might not be extracted."));
            #endregion

            SetStatus(ParseStatus.Success);

        }
        #endregion

        #region public props
        public virtual string LotNum { get; set; }
        public virtual Uri URL { get; set; }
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
        public System.IO.Stream ImageStream { get; private set; }
        public string Created { get; private set; }
        public string Edition { get; private set; }
        public string Medium { get; private set; }
        /// <summary>
        /// Condition is never read from the page and always returns null.
        /// </summary>
        public string Condition { get { return null; } }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        /// <summary>
        /// Dimension is recomputed from Measure on every read.
        /// </summary>
        public Dimensions Dimension { get { return Helpers.DimensionsHelper.get_Dimensions(this, Helpers.DimensionsHelper.default_regexs, Measure); } }
        #endregion

        #region general methods
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && QuittenbaumHelper.IsQuittenbaumLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Quittenbaum Single Lot Crawling Tool"; }
        }

        #endregion
    }
}
