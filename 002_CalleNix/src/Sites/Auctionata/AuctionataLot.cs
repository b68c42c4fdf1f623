/*
 * Parses one Auctionata lot page into lot details. InternalInit downloads the page, takes the lot
 * number and title from the heading through AuctionataEvent.get_lot_num_and_desc, guesses artist
 * and name from the title, then reads the image and the price block. It then walks the
 * specification lines in order and sorts each into estimate, medium, artist, created date,
 * measure, name, signed, edition or condition. A field once set is not overwritten, and a continue
 * marks a line as used up. When AuctionataEvent built the lot, the sale page prices are compared
 * with the lot page prices.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using CalleNix.Interfaces;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using CalleNix.Helpers;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace CalleNix.Sites.Auctionata
{
    public class AuctionataLot : ParserBase, ILotDetails, ILot
	{
        public string lot_num_by_event;
        string desc_by_event;
        /// <summary>
        /// realized_by_event, estimate_by_event and cur_by_event are compared with the lot page
        /// values after the price block is read.
        /// </summary>
        string estimate_by_event;
		public string realized_by_event;
		public string cur_by_event;
        bool initialized_by_event = false;

        /// <summary>
        /// Currency is every non-digit before the price, so "€ 1,200" gives currency "€ " and price
        /// "1,200"; callers trim both.
        /// </summary>
        const string price_re = @"(?<cur>[^\d]+)\s*(?<price>[\d,\.]+)";
        CultureInfo ci = new CultureInfo("en-US");

	    public AuctionataLot()	{ }

        internal AuctionataLot(Uri lot_url)
        {
            this.URL = lot_url;
        }

		/// <summary>
		/// AuctionataEvent passes the values read from the sale page; the flag turns on the price
		/// comparison in InternalInit.
		/// </summary>
		internal AuctionataLot(Uri lot_url, string _lot_num, string _desc_by_event, string _realized_by_event, string _estimate_by_event, string _cur_by_event) {
            this.initialized_by_event = true;

			this.URL = lot_url;
			this.lot_num_by_event = _lot_num;
			this.desc_by_event = _desc_by_event;
			this.realized_by_event = _realized_by_event;
			this.estimate_by_event = _estimate_by_event;
			this.cur_by_event = _cur_by_event;
		}

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            this.URL = crawlParam.Url;
            
            var html = HTTPHelper.get_page_html(crawlParam.Url, Encoding.UTF8);

            var document = new HtmlDocument();
            document.LoadHtml(html);

            // Without the heading, nothing but URL is set and the parse stops with an Error.
            var details_el = document.DocumentNode.SelectSingleNode("//h1[@class='lot_item_name fll']");
            if (details_el == null)
            {
                this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve details_el. Aborting."));
                return;
            }
            
            string lot_num = null, lot_desc = null;
            // get_lot_num_and_desc records its own Error before returning false.
            if(!AuctionataEvent.get_lot_num_and_desc(this, details_el, ref lot_num, ref lot_desc))
                return;

            LotNum = lot_num;
            string artist_by_title = null, name_by_title = null;
            get_artist_and_name_from_title(lot_desc, out artist_by_title, out name_by_title);        
            




            var lot_img_el = document.DocumentNode.SelectSingleNode("//div[@class='figureWrap fll']/figure/a/img");

            // A missing image is only logged, but an img tag without src ends the whole parse,
            // leaving the prices and specifications unread.
            if (lot_img_el == null){
                this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve lot_img_el. Ignoring."));
            }
            else{
                var lot_img_src_attr = lot_img_el.Attributes["src"];
                if (lot_img_src_attr == null){
                    this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve lot_img_src_attr. Aborting."));
                    return;
                }

                // The src is appended right after the host, so it must be a root-relative path.
                Image = URL.Scheme + "://" + URL.Host + lot_img_src_attr.Value;
            }





            var prices_el = document.DocumentNode.SelectSingleNode("//div[@class='boxesWrap fll']/div");
            string from_est, to_est;
            string cur = null;
            string realized;
            // from_est and to_est stay local because an expert estimate line can still fill to_est
            // before Estimate is built.
            get_prices(this, prices_el, out realized, out from_est, out to_est, out cur);

            Realized = realized;
            Currency = cur;


            if (this.initialized_by_event)//after getting the prices above
            {
                // A difference only adds a Warning; the lot page values are kept.
                if (this.Realized != this.realized_by_event || this.Estimate != this.estimate_by_event || this.Currency != this.cur_by_event)
                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "prices in Lot page are not the same as in the Event page."));
            }


            // Without specification lines Estimate is never set, even when the price block had
            // one, because it is built inside the else branch.
            var spec_col = document.DocumentNode.SelectNodes("//div[@class='lot_detail lot_detail_specs columnizer']/ul/li");
            if (spec_col == null || spec_col.Count == 0)
            {
                this.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve aaa_col. Ignoring."));
            }
            else
            {
                var spec_ar = new string[spec_col.Count];
                for (int i = 0; i < spec_col.Count; i++)
                {
                    spec_ar[i] = spec_col[i].InnerText.HtmlDecode().Trim();                    
                }
              
                // Lines are checked in a fixed order, and continue skips the remaining checks for
                // a line once it has filled a field.
                for (int i_spec_ar = 0; i_spec_ar < spec_ar.Length; i_spec_ar++)
                {
                    var spec_txt = spec_ar[i_spec_ar];
                    
                    Match m;
                    #region est
                    // The expert estimate check has no continue, so the same line also goes
                    // through the later checks. For "Estimate by Auctionata Expert: 2,500 Euro"
                    // the price is "2,500" and the currency "Euro"; if to_est already holds a
                    // different value, that value is kept and a Warning is recorded.
                    m = Regex.Match(spec_txt, @"Estimate by Auctionata Expert: (?<price>[\d,\.]+)\s*(?<cur>.+)$", RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        var est_by_expert = m.Groups["price"].Value;
                        var cur_by_expert = m.Groups["cur"].Value;
                        if (to_est != null && to_est != est_by_expert)
                        {
                            this.SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("to_est in the description {0} is different than in the title {1}. Ignoring.", est_by_expert, to_est)));
                        }
                        else
                        {
                            to_est = est_by_expert;

                            // "€" from the price block and "Euro" from this line count as the same
                            // currency; when they agree, the local cur takes the line's form.
                            if (cur != null && !(cur == "€" && cur_by_expert == "Euro") && cur != cur_by_expert)
                            {
                                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("currency in the description ({0}) is different than in the title ({1}). Ignoring.", cur_by_expert, cur)));
                            }
                            else
                            {
                                cur = cur_by_expert;
                            }
                        }
                    }
                    #endregion est


                    //Medium
                    if (Medium == null && MediumHelper.is_medium_line(spec_txt, true, false, true))
                    { 
                        Medium = spec_txt;
                    }
                    else
                    {
                        //Artist
                        if (Artist == null)
                        {
                            if (artist_by_title != null)
                            {
                                if (i_spec_ar > 4)//index 4 element else is too far from artist_by_title, if exists
                                {
                                    Artist = new Artists(artist_by_title);
                                    continue;
                                }
                                else
                                {
                                    // A line mentioning a monogram or signature is neither used as
                                    // Artist nor warned about, and goes on to the later checks.
                                    m = Regex.Match(spec_txt, @"\bMonogrammed|signed\b", RegexOptions.IgnoreCase);
                                    if (m.Success)
                                    { }
                                    else if (!spec_txt.are_strings_similar(artist_by_title))//can be something like, Thomas Hart Benton (American, 1889-1975)) and artist_by_title is Thomas Hart Benton.assume(and not an Artist narrative artist_by_title), make sure it is. Or at least it is not Monogramed or Signed (indexAlsoFromArtist)
                                    {
                                        this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Expecting line to be Artist starting with artist_by_title. Continuing."));
                                    }
                                    else
                                    {
                                        // Artist takes the whole line, nationality and dates
                                        // included, not artist_by_title.
                                        Artist = new Artists(spec_txt);
                                        continue;
                                    }
                                }
                            }
                        }

                        //Created
                        if(Created==null)
                        {
                            string line_aux = spec_txt;
                            string created;
                            // A copy is passed by ref so spec_txt stays unchanged for the checks
                            // that follow.
                            if (ParserHelper.extract_Created_from_Field(ref line_aux, out created))
                            {
                                Created = created;
                                continue;
                            }
                        }
                        

                        // Only the first measure line is kept; later ones are dropped without
                        // reaching the name checks.
                        if (MediumHelper.is_measure_line(spec_txt, true))
                        {
                            if (Measure == null)
                            {
                                // The optional prefix is stripped: "Dimensions, framed: 50 x 40
                                // cm" gives "50 x 40 cm".
                                m = Regex.Match(spec_txt, @"(Dimensions(, framed)?: )?(?<dim>.*)$");
                                Measure = m.Groups["dim"].Value;                                
                            }
                        }
                        else//name, signed, Extended Provenance, Some exhibition history, the second is name_by_title, Eddition
                        {
                            if (Name == null)
                            {
                                // With no title name, the first line that reaches here becomes
                                // Name. Otherwise Name is the title name, and the line is used up
                                // only when it contains that name, ignoring case and apostrophe
                                // style; if it does not, a Warning is recorded and the line is
                                // still checked below.
                                if (name_by_title == null)
                                {
                                    Name = spec_txt;
                                    continue;
                                }
                                else
                                {
                                    Name = name_by_title;
                                    var name_by_title_found_in_line = is_name_by_title_in_desc_line(name_by_title, spec_txt);
                                    if (name_by_title_found_in_line)
                                        continue;
                                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "desc_line != name_by_title. Using name_by_title."));
                                }
                            }

                            // Signed, edition and condition are each taken only once; a later line
                            // with the same word falls through to the next test.
                            if (!Signed.HasValue && Regex.IsMatch(spec_txt, @"\bsigned\b", RegexOptions.IgnoreCase))
                            {
                                Signed = true;
                            }
                                //es lo que parece pasar en este ejemplo
                                //http://www.auctionata.com/show-or-hide-en-141/ancient-chinese-works-of-art-i-l105526.html
                            else if (Edition == null && Regex.IsMatch(spec_txt, @"\bedition|numbered\b", RegexOptions.IgnoreCase))
                            {
                                Edition = spec_txt;
                            }
                            else if(Condition== null && Regex.IsMatch(spec_txt, @"\bcondition\b", RegexOptions.IgnoreCase))
                            {
                                Condition = spec_txt;
                            }
                            else if (Regex.IsMatch(spec_txt, @"New York|good|published", RegexOptions.IgnoreCase))
                            { }
                            else
                            {
                                // Otherwise the text between curly quotes, or the whole line when
                                // there is none, becomes Artist.
                                if (Artist == null && artist_by_title == null)//so far when there is no artist_by_title, the desc_line always had the description between ' or ‘ or ’
                                {
                                    string new_artist_name_by_desc = spec_txt;
                                    extract_name_from_line(spec_txt, ref new_artist_name_by_desc);

                                    Artist = new Artists(new_artist_name_by_desc);

                                }
                                else
                                {                                    
                                    // Any leftover line strips a nationality or "After" prefix
                                    // from Artist, then is reported and ignored.
                                    remove_nationality_from_artist();

                                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format ("Unrecognized description line: {0}. Ignoring.", spec_txt)));
                                }
                            }
                        }
                    }
                }



                #region est
                if (from_est != null || to_est != null)
                {   
                    // A missing side stays empty and commas are kept: to_est "2,500" alone gives
                    // "-2,500".
                    Estimate = from_est + "-" + to_est;
                }
                #endregion est
            }



            this.SetStatus(ParseStatus.Success);
		}

        /// <summary>
        /// Rebuilds Artist from the text that follows a leading nationality or "After", optional
        /// separators and an optional four-digit year. For example, "After Rembrandt" gives
        /// "Rembrandt"; when nothing matches, Artist stays as it is.
        /// </summary>
        void remove_nationality_from_artist()
        {
            if (Artist == null) return;
            var m = Regex.Match(Artist.FullSourceName, String.Format("^\\s*({0}|After)[\\s,]*(\\s*\\d{{4}}\\s*)?(?<name>.*)", Consts.nationality_re), RegexOptions.IgnoreCase);
            if (m.Success)
            {                
               Artist = new Artists(m.Groups["name"].Value);
            }
        }



        static void extract_name_from_line(string desc_line, ref string artist_name)
        {
            // Only curly single quotes count: "Vase ‘Blue Bird’" gives "Blue Bird". Otherwise
            // artist_name keeps the value the caller set.
            var m = Regex.Match(desc_line, @"[’‘](?<artist_name>[^’‘]+)[’‘]");
            if (m.Success)
            {
                artist_name = m.Groups["artist_name"].Value;
            }
        }


        static bool is_name_by_title_in_desc_line(string name_by_title, string desc_line)
        {
            // The right curly apostrophe is turned into a straight one on both sides before a
            // case-insensitive containment test.
            return desc_line.Replace("’", "'").Contains(name_by_title.Replace("’", "'"), StringComparison.OrdinalIgnoreCase);
        }



        /// <summary>
        /// The title is split by SplitterHelper. When the first part is not a medium it is the
        /// artist and the second part is the name, as with "Monet, Water Lilies" when neither part
        /// is a medium line. When the first part is a medium, the second part is the name. When
        /// only the second part is a medium, the third part becomes the name unless it ends in four
        /// digits. With too few parts, the guesses that are not yet set stay null and a Warning is
        /// recorded.
        /// </summary>
        void get_artist_and_name_from_title(string lot_title, out string artist_by_title, out string name_by_title)
	    {
            var lot_title_splitted_ar = get_title_separated_ar(this, lot_title);
            var l1_is_medium = MediumHelper.is_medium_line(lot_title_splitted_ar[0], true, false, true);

            artist_by_title = null;
            name_by_title = null;            

            if (lot_title_splitted_ar.Length < 2)
            {
                this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "lot_desc is expected to have at least 2 parts."));
                return;
            }

            bool set_name = false;
            var s = lot_title_splitted_ar[1];
            var s_is_medium = MediumHelper.is_medium_line(s, true, false,true);
            if (!l1_is_medium)
            {
                artist_by_title = lot_title_splitted_ar[0];
                if (!s_is_medium)
                {
                    name_by_title = s;
                    set_name = true;
                }
            }
            else
            {
                if (s_is_medium)
                {
                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Only first line is expected to be Medium. Ignoring."));
                }
                name_by_title = s;
                set_name = true;
            }

            if (!set_name)
            {
                if (lot_title_splitted_ar.Length < 3)
                {
                    this.SetStatus(new ParseExeption(ExeptionLevel.Warning, "lot_desc is expected to have at least 3 parts."));
                    return;
                }
                var lot_title_3 = lot_title_splitted_ar[2];
                if (l1_is_medium)
                {
                    if (is_probably_created_date(lot_title_3))
                    {
                    }
                    else
                        artist_by_title = lot_title_3;
                }
                else
                {
                    if (is_probably_created_date(lot_title_3))
                    { }
                    else if (name_by_title == null)
                        name_by_title = lot_title_3;
                }
            }          
	    }

        static bool is_probably_created_date(string name)
        {
            // A part ending in four digits, such as "ca. 1920", is read as a date rather than a
            // name or artist.
            return Regex.IsMatch(name, @"\d{4}$");
        }

        static string[] get_title_separated_ar(ParserBase pb, string lot_desc)
        {
            var ar = SplitterHelper.split_not_inside_brackets_ToArray(pb, lot_desc, new string[] { ",", "\"", "by" },
                                                       new[] { @"(?<!\.)ca?\." }
                                                );
            return ar;
        }





        /// <summary>
        /// All outputs start null; a missing price block records an Error, but the caller goes on.
        /// </summary>
        static void get_prices(ParserBase pb, HtmlNode prices_el, out string realized, out string from_est, out string to_est, out string cur)
        {
            realized = null;
            from_est = null;
            to_est = null;
            cur = null;
            if (prices_el == null)
            {
                pb.SetStatus(new ParseExeption(ExeptionLevel.Error, "Could not retrieve prices_el. Ignoring."));
                return;
            }

            #region Realized
            // A block without an h2 has no realized price.
            var realized_el = prices_el.SelectSingleNode("h2");
            var m = Regex.Match(realized_el == null ? "" : realized_el.InnerText.HtmlDecode(), String.Format(@"Sold for\s+{0}", price_re), RegexOptions.IgnoreCase);
            if (m.Success)
            {
                // "Sold for € 1,200" gives realized "1,200" and currency "€".
                realized = m.Groups["price"].Value.Trim();
                cur = m.Groups["cur"].Value.Trim();
            }
            #endregion Realized


            #region Estimate
            // Only the last h3 is read, child by child, skipping spans of class hidden; each
            // recognised child sets cur, so the last one wins.
            var est_el = prices_el.SelectSingleNode("h3[last()]");
            if (est_el != null)
            {
                foreach (var n in est_el.ChildNodes)//"price range"
                {
                    if (n.Name == "span" && n.Attributes["class"] != null && n.Attributes["class"].Value == "hidden")
                        continue;

                    var n_txt = n.InnerText.HtmlDecode().Trim();
                    if (n_txt == "") continue;

                    // "Starting at € 800" fills from_est and "Estimated € 1,500" fills to_est; any
                    // other non-empty child only gives a Warning.
                    m = Regex.Match(n_txt, String.Format(@"Starting (at|price)\s+{0}", price_re));
                    if (m.Success)
                    {
                        from_est = m.Groups["price"].Value.Trim();
                        cur = m.Groups["cur"].Value.Trim();
                    }
                    else
                    {
                        m = Regex.Match(n_txt, String.Format(@"Estimated\s+{0}", price_re));
                        if (m.Success)
                        {
                            to_est = m.Groups["price"].Value.Trim();
                            cur = m.Groups["cur"].Value.Trim();
                        }
                        else
                            pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unrecognize element inside Estimate Price."));
                    }
                }
            }
            #endregion Estimate
        }



        #region ILotDetails properties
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
        public Stream ImageStream { get; private set; }
        public string Created { get; private set; }
        public string Edition { get; private set; }
        public string Medium { get; private set; }
        public string Condition { get; private set; }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }

        public Dimensions Dimension
        {
            // Recomputed from Measure on every read.
            get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); }
        }
        #endregion ILotDetails properties

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // Only Details crawls are claimed.
            return crawlParam.Type == CrawlType.Details && AuctionataHelper.IsAuctionataLotPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Auctionata Single Lot Crawling Tool"; }
        }
	}
}
