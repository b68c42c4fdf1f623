/*
 * Parses a Koller lot page, fetched with cookies, into lot number, artist, title, creation date,
 * medium, measure, signed flag, estimate, sold price, provenance, exhibitions and image. Text
 * nodes from one of two page layouts are read in order, and each node is split at ". " outside
 * brackets. The pieces fill fields in a fixed order (lot number, artist, title, then medium,
 * measure, signed, estimate, sold price and "Header:" blocks), so each piece goes to the first
 * field in that order it fits. A lot built from an event listing has its lot number and sale price
 * compared with the event's, with a warning on mismatch.
 */
using System;
using System.Web;
using System.Linq;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using CalleNix.Interfaces;
using CalleNix.Helpers;


namespace CalleNix.Sites.Koller
{
    public class KollerLot : ParserBase, ILotDetails, ILot
    {
        private string lot_num;
        /// <summary>
        /// Event values are kept only for the mismatch checks in InternalInit.
        /// </summary>
        public string lot_num_by_event;
        public string lot_realized_by_event;
        public string lot_currency_by_event;

        private string estimate;
        private string realized;

        public KollerLot()
        {
            // only for inheritance
        }

        internal KollerLot(Uri url)
        {
            URL = url;
        }


        /// <summary>
        /// Field initializers run before any constructor body, so the initializer of
        /// initialized_by_event cannot undo the true set here.
        /// </summary>
        internal KollerLot(Uri url, string lot_num, string realized, string currency)
        {
            initialized_by_event = true;
            URL = url;
            lot_num_by_event = lot_num;
            lot_realized_by_event = realized;
            lot_currency_by_event = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;

            var html = HTTPHelper.get_html_Request_with_Cookie(URL);

            HtmlDocument hd = new HtmlDocument();

            hd.LoadHtml(html);

            {
                // The image is the og:image meta content; a missing tag only raises a warning.
                var image_node = hd.DocumentNode.SelectSingleNode("//meta[@property='og:image']");
                if (image_node == null)
                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get Image."));
                else
                    Image = image_node.Attributes["content"].Value;
            }

            Match match;  // for internal use

            // First layout: the p elements in the third div of the Zoomify wrapper. Otherwise the
            // text nodes, child elements and p elements of the details section are used.
            var M0200_slider = hd.DocumentNode.SelectNodes("//div[contains(@id, 'M0200_ZoomifyWrapper')]/div[3]/p");
            if (M0200_slider == null)
            {
                M0200_slider = hd.DocumentNode.SelectNodes("//section[@class='details']/div/text() | //section[@class='details']/div/* | //section[@class='details']/p");
            }

            // i is also advanced inside, when a header's content runs over the following nodes.
            for (int i = 0; i < M0200_slider.Count; i++)
            {
                var node = M0200_slider[i];
                var txt = node.InnerHtml.HtmlToText().HtmlDecode().Trim();
                
                if (txt == "")
                {
                    // We filter out empty lines here, so it will allow us to continue parsing regardless of
                    // them disturbing the line index, which is important for "header parsing mode".
                    continue;
                }

                // "M0200_Bold" marks bold lines, which are the only ones searched for the artist
                // fix and the estimate. "sold" marks the line holding the sale price.
                var headerclss = node.Attributes["class"];
                var bold = headerclss != null && headerclss.Value == "M0200_Bold";

                // After the lot number, a bold line gets ". " inserted after its first ")" so that
                // the splitter cuts the artist from the title. "Artist Name (Basel 1900–1980)
                // Landscape" becomes "Artist Name (Basel 1900–1980). Landscape". Text that already
                // has "." after the ")" is left alone.
                if (LotNum != null && Artist == null && bold)
                {
                    match = Regex.Match(txt, @"^(?<artist>[^)]+\))(?<rest>\s*[^\.].*)$");
                    if (match.Success)
                    {
                        txt = match.Groups["artist"].Value + ". " + match.Groups["rest"].Value.TrimStart();
                    }
                }

                // Splits at ". " except inside brackets and after mm., cm., in., dr. and c. seps
                // holds the text found before each piece, so that joined pieces get their original
                // separators back.
                var arr = SplitterHelper.split_not_inside_brackets(this, txt, new string[] { @"\. " }, new string[] { @"mm\.", @"cm\.", @"in\.", @"dr\.", @"c\." }).ToArray();
                var seps = SplitterHelper.get_separators_array(txt, arr);

                // Once set, the inner loop ends after the current piece, so the rest of this node
                // is not assigned to fields.
                var lets_start_at_ar_index_further_back_because_we_pulled_something_up_the_chain = false;

                for (int ar_index = 0; ar_index < arr.Length && !lets_start_at_ar_index_further_back_because_we_pulled_something_up_the_chain; ar_index++)
                {
                    var s = arr[ar_index].HtmlDecode().Trim();

                    // A piece reading "withdrawn", in any case, only sets the flag.
                    if (s.ToLower() == "withdrawn")
                    {
                        IsWithdrawn = true;
                    }
                    else if (LotNum == null)
                    {
                        // The first other piece must contain "Lot" and a number, or parsing stops
                        // with an error and no Success. "Lot 3012*" gives "3012*", and the setter
                        // stores "3012" before the event comparison.
                        match = Regex.Match(s, @"Lot\s+(?<lot_num>[^\s]+)");
                        if (!match.Success)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Error, "Failed to get LotNum. Aborting."));
                            return;
                        }
                        LotNum = match.Groups["lot_num"].Value;
                        if (initialized_by_event && LotNum != lot_num_by_event)
                        {
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "LotNum in Lot page is not similare to that on the Event page. Ignoring."));
                        }
                        lets_start_at_ar_index_further_back_because_we_pulled_something_up_the_chain = true;
                    }
                    else if (Artist == null)
                    {
                        // The first piece after the lot number, usually from the next node,
                        // becomes the artist.
                        Artist = new Artists(s);
                    }
                    else if (Name == null)
                    {
                        // Life dates such as "born 1927" or "1881 - 1973", or a piece that is only
                        // a bracket like "(Swiss)", are added to the artist instead of starting
                        // the title.
                        if (Regex.IsMatch(s, @"(born|\d{4}\s*-)\s*\d{4}") ||  // e.g. "born 1927"
                            Regex.IsMatch(s, @"^\s*\([^\)]+\)\s*$"))
                        {
                            Artist = new Artists(Artist.FullSourceName + " " + s.TrimStart());
                        }
                        else
                        {
                            var title_s = s;
                            var title_s_to_bind_with = title_s;

                            // A title piece that opens a quote but does not close it is joined
                            // with the following pieces until one holds a quote. "\"Morning.
                            // Light\". Oil" splits into "\"Morning", "Light\"" and "Oil", and the
                            // first two are joined back to "\"Morning. Light\"". Without a closing
                            // quote the piece stays alone.
                            if (Regex.IsMatch(title_s, @"^""[^""]+$"))
                            // A quoted title containing punctuation marks would normally be divided,
                            // since the internal punctuation marks would not be detected.
                            {
                                bool continues = false;
                                int title_a_index;
                                for (title_a_index = ar_index + 1; title_a_index < arr.Length; title_a_index++)
                                {
                                    title_s_to_bind_with = title_s_to_bind_with + seps[title_a_index] + arr[title_a_index];

                                    if (Regex.IsMatch(arr[title_a_index], @""""))
                                    {
                                        continues = true;
                                        break;
                                    }
                                }
                                if (continues)
                                {
                                    title_s = title_s_to_bind_with;
                                    // Points at the last joined piece; the loop's increment then
                                    // moves past it.
                                    ar_index = title_a_index;
                                }
                            }
                                
                            string created;
                            // On success the helper has put a creation value into created, and
                            // title_s, passed by ref, is what remains for the title.
                            if (ParserHelper.extract_Created_from_Field(ref title_s/*input source*/, out created  /*output container*/, null))
                            {
                                Name = trim_Title(title_s);
                                Created = created;
                            }
                            else
                            {
                                Name = trim_Title(title_s);
                            }

                            // Gross HACK
                            if (Regex.IsMatch(Name, @"^"".+""$"))
                            {
                                Name = Name.Trim('"');
                            }
                        }
                    }
                    else if (Medium == null && MediumHelper.is_medium_line(s, true, false, true))
                    {
                        Medium = s;  // has been splitted up at /. /
                    }
                    else if (Measure == null && MediumHelper.is_measure_line(s, true))
                    {
                        Measure = s;
                    }
                    else if (Regex.IsMatch(s, @"(^|\W)signed(\W|$)", RegexOptions.IgnoreCase))
                    {
                        Signed = true;
                    }
                    else
                    {
                        // Only bold pieces can be the estimate. "CHF 20 000/30 000" gives currency
                        // "CHF" and, through fix_price, "20000-30000". A directly following piece
                        // that is also an estimate, such as a second currency, is skipped.
                        if (Estimate == null && bold)
                        {
                            string cur;
                            string sum;
                            if (get_estimate(s, out cur, out sum))
                            {
                                Currency = cur;
                                Estimate = sum;
                                if (arr.Length > ar_index + 1)
                                {
                                    var p_next = arr[ar_index + 1];
                                    if (get_estimate(p_next, out cur, out sum))
                                        ar_index++;
                                }
                                    
                                continue;
                            }
                        }
                        // "Sold for CHF 45 000" on a "sold" line gives "CHF" and "45000",
                        // overriding the estimate's currency. The comparison uses the cleaned
                        // price against the raw event value.
                        if (Realized == null && headerclss != null && headerclss.Value == "sold")
                        {
                            // One could make use of "Realized_txt_by_event", which is obtainable from the search result (ZENVOTECCrawling)
                            // Though, this allows a self-contained Lot instance.
                            match = Regex.Match(s, @"Sold for\s+(?<cur>[^\s\d]+)\s+(?<price>[\d\s]+)");
                            if (match.Success)
                            {
                                Currency = match.Groups["cur"].Value;
                                Realized = match.Groups["price"].Value.Trim();

                                if (initialized_by_event && Realized != lot_realized_by_event)
                                {
                                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized in Lot page is not similare to that on the Event page. Ignoring."));
                                }
                                continue;
                            }
                        }

                        // Handles "Header: content" pieces, where the header is letters only.
                        match = Regex.Match(s, @"^(?<header>[a-z]+):\s*(?<content>.*)", RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            var header = match.Groups["header"].Value.ToLower();
                            var content = match.Groups["content"].Value.Trim();  // try for current line

                            if (content == "")
                            {
                                // With more pieces left in this node, they form the content.
                                // Otherwise the content is read from the following nodes.
                                if (ar_index < arr.Length - 1)
                                {
                                    ar_index++;

                                    for (; ar_index < arr.Length; ar_index++)
                                        content += (content == "" ? "" : seps[ar_index]) + arr[ar_index];

                                    lets_start_at_ar_index_further_back_because_we_pulled_something_up_the_chain = true;
                                }
                                else
                                {
                                    var seps_max = 0;

                                    // Non-empty nodes are added until a <p> node or two empty
                                    // nodes in a row. Parts directly next to each other are glued
                                    // as they are, and one empty node between parts becomes a line
                                    // break. "Private collection", "", "Sale" gives "Private
                                    // collection\r\nSale".
                                    for (i++; i < M0200_slider.Count; i++)
                                    {
                                        if (M0200_slider[i].Name == "p")
                                            break; // '<p>' means end of line
                                        var part = M0200_slider[i].InnerText.HtmlDecode().Trim();

                                        if (part == "")
                                        {
                                            if (++seps_max > 1)
                                                break;
                                        }
                                        else
                                        {
                                            content += (content != "" && seps_max > 0 ? "\r\n" : "") + part;
                                            seps_max = 0;
                                        }
                                    }
                                    // i is left on the last node read, so the outer loop's i++
                                    // reaches the <p> node that ended the content.
                                    i--;
                                }
                            }
                            else
                            {
                                // The rest of the node is appended with its separators.
                                // "Literature: Smith. 1990. p. 12" keeps "Smith. 1990. p. 12"
                                // intact, although it was split at each ". ".
                                ar_index++;

                                for (; ar_index < arr.Length; ar_index++)
                                    content += (content == "" ? "" : seps[ar_index]) + arr[ar_index];  // a line with text after ':'

                                lets_start_at_ar_index_further_back_because_we_pulled_something_up_the_chain = true;
                            }

                            // continue goes to the next piece and skips the warning below, while
                            // break leaves only the switch. Only the first provenance is kept;
                            // literature and the listed headers are recognized but not stored.
                            switch (header)
                            {
                                case "provenance":
                                case "provenienz":
                                    if (Provenance != null)
                                        continue;
                                    Provenance = content;
                                    continue;
                                case "exhibitions":
                                case "exhibition":
                                case "exhibited":
                                    ExhibitionHistory = content;
                                    break;
                                case "literature":
                                case "literatur":
                                    continue;
                                case "verso":
                                case "reverse":
                                case "comprising":
                                case "included":
                                case "geography":
                                case "autobiography":
                                case "metaphor":
                                case "finished":
                                case "dated":
                                case "publisher":
                                case "recto":
                                case "nom":
                                case "expertise":
                                case "certificate":
                                case "numbered":
                                case "plaque":
                                case "monogrammed":
                                    continue;
                                default:
                                    SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognized Description Header."));
                                    break;
                            }
                        }

                        // Reached by any piece that nothing above claimed; parsing goes on.
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, "Undetected description line. Ignoring."));
                    }
                }
            }
            // Reached unless the lot number was missing.
            SetStatus(ParseStatus.Success);
        }

        private static string trim_Title(string name)
        {
            // Drops trailing spaces and dots: "Landscape. " becomes "Landscape".
            return Regex.Replace(name, @"[\s\.]+$", "");
        }

        private static bool get_estimate(string txt, out string currency, out string estimate)
        {
            currency = estimate = null;
            // Needs a currency word, whitespace and two numbers joined by "/"; "CHF 20 000" alone
            // does not match.
            var match = Regex.Match(txt, @"^\s*(?<cur>[^\s\d]+)\s+(?<price>[\s\d]+/[\s\d]+)");
            if (match.Success)
            {
                currency = match.Groups["cur"].Value;
                estimate = match.Groups["price"].Value;
                return true;
            }
            return false;
        }

        private string fix_price(string price)
        {
            // Removes all whitespace and turns "/" into "-", so "20 000/30 000" becomes
            // "20000-30000".
            price = Regex.Replace(price, @"\s+", "");
            price = Regex.Replace(price, @"/", "-");
            return price;
        }

        public virtual string LotNum
        {
            get {
                return lot_num;
            }
            set {
                // Asterisks are removed from every stored lot number.
                lot_num = value == null ? null : value.Replace("*", "");
            }
        }

        public virtual Uri URL { get; set; }

        public string Estimate
        {
            get { return estimate; }
            private set { estimate = fix_price(value); }
        }

        /// <summary>
        /// Description, FullDescription, CatalogueNotes and ImageStream are not assigned in this
        /// class.
        /// </summary>
        public string Description { get; private set; }
        public string FullDescription { get; private set; }
        public string Provenance { get; private set; }
        public Artists Artist { get; private set; }
        public string Name { get; private set; }
        public virtual string Currency { get; private set; }
        public string Measure { get; private set; }

        public virtual string Realized
        {
            get { return realized; }
            private set { realized = fix_price(value); }
        }

        public virtual bool IsWithdrawn { get; private set; }
        public string CatalogueNotes { get; private set; }
        public string Image { get; private set; }
        public System.IO.Stream ImageStream { get; private set; }
        public string Created { get; private set; }
        public string Edition { get { return ""; } }
        public string Medium { get; private set; }
        public string Condition { get { return null; } }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        /// <summary>
        /// Recomputed from Measure on every read.
        /// </summary>
        public Dimensions Dimension { get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); } }

        private bool initialized_by_event = false;

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Handles Details crawls that KollerHelper counts as lot pages.
            return crawlParam.Type == CrawlType.Details && KollerHelper.IsLotPage(crawlParam);
        }

        public override string ToolName { get { return "Koller Single Lot Crawling Tool"; } }
    }
}
