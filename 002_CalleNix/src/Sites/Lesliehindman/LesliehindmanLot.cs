/*
 * Parses one lot detail page into artist, title, dates, provenance, exhibition history, estimate,
 * description-derived fields and realized price. The page is fetched with the event's cookie
 * container when the lot came from the event crawler, otherwise with a fresh one. An image URL is
 * sought in three steps: the fullcat image, then a zoomify tile path, then any "/full/" image in
 * the container table. The second paragraph's nodes are then read in order, each step moving a
 * shared index i that the next step starts from. Image problems give warnings; a missing info
 * paragraph or a non-bold first node ends the parse with Error.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using CalleNix.Sites.Freemans;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace CalleNix.Sites.Lesliehindman
{
    public class LesliehindmanLot : ParserBase, ILotDetails
    {
        public LesliehindmanLot() { }
        internal LesliehindmanLot(Uri url) => this.URL = url;
        /// <summary>
        /// Keeps the event's lot number, realized price, currency and cookie container; the lot
        /// page may later replace the first three.
        /// </summary>
        internal LesliehindmanLot(Uri url, CrawlType Type, string lot_num, string realized, string currency, System.Net.CookieContainer cookie)
        {
            initialized_by_event = true;
            URL = url;
            LotNum = lot_num;
            Realized = realized; Currency = currency; event_cookie = cookie;
        }
        #region vars
        private System.Net.CookieContainer event_cookie = null;
        private bool initialized_by_event = false;
        #endregion
        internal override void InternalInit(SiteCrawlParams crawlParam)
        {

            URL = crawlParam.Url;
            string page;
            // A lot from the event reuses the event's session cookies.
            if (event_cookie != null) page = HTTPHelper.get_html_Request_with_Cookie(URL, event_cookie); else
            {
                var cookie = new System.Net.CookieContainer();
                page = HTTPHelper.get_html_Request_with_Cookie(URL, cookie);
            }
            var doc = new HtmlDocument();
            {
                doc.LoadHtml(page);
                {
                    bool imageFound = false;
                    {
                        var img_el = Lesliehindman.LesliehindmanLot.get_hi_res_img_el(doc);
                        if (img_el != null)
                        {
                            string img_url = img_el.GetAttributeValue("src", null);
                            if (img_url != null && img_url.StartsWith("/"))
                            {
                                img_url = URL.Scheme + "://" + URL.Host + img_url;
                            }
                            if (img_url != null)
                            {
                                if (img_url.Contains(@"/full/"))
                                {
                                    Image = img_url; imageFound = true;
                                }
                                else if (img_url.Contains(@"/thumb/") && RegexHelper.IsMatch(img_url, @"[^\d]{2}\.jpg"))
                                {
                                    // A thumbnail is mapped to its full image: "/thumb/" becomes
                                    // "/full/" and the two non-digit characters before ".jpg" are
                                    // dropped, e.g. "/thumb/123ab.jpg" gives "/full/123.jpg".
                                    img_url = img_url.Replace(@"/thumb/", @"/full/");
                                    img_url = RegexHelper.Replace(@"[^\d]{2}\.jpg", img_url, ".jpg");
                                    Image = img_url; imageFound = true;
                                }
                                else SetStatus(new ParseExeption(ExeptionLevel.Warning, "img_url has incorrect format."));
                            }
                        }
                    }
                    if (!imageFound)
                    {
                        // Second try: a URL is built from the zoomify path and flagged with a
                        // warning as low resolution.
                        HtmlNode img_el = get_low_res_img_el(doc);
                        if (img_el != null)
                        {
                            // The path is the text after "zoomifyImagePath=" up to the last
                            // following "&", e.g. "zoomifyImagePath=/z/77&w=1" gives "/z/77".
                            var img_pre_abs_path = get_img_pre_abs_path(img_el);
                            Image = get_img_url(URL, img_pre_abs_path); SetStatus(new ParseExeption(ExeptionLevel.Warning, "Low Res Image url found."));
                        }
                        else
                        {
                            // Third try: an image inside the container table whose src contains
                            // "/full/", prefixed with scheme and host.
                            img_el = doc.DocumentNode.SelectSingleNode("//div[@class='container']/table//tr//td/img[contains(@src,'/full/')]");
                            if (img_el != null)
                            {
                                Image = URL.Scheme + "://" + URL.Host + img_el.Attributes["src"].Value;
                            }
                            else
                            {
                                SetStatus(new ParseExeption(ExeptionLevel.Warning, "Could not get Image url."));
                            }
                        }
                    }
                }
                //Extract Info Elements
                {
                    // Reading the info nodes also sets LotNum from the first paragraph, replacing
                    // the event's value.
                    var info_el_col = get_info_el_col(doc);
                    if (info_el_col.IsNullOrEmpty())
                    {
                        // Second try after removing every <i> and </i> tag from the raw HTML and
                        // reparsing; on this path no node is named i, so the italic checks below
                        // cannot match.
                        page = Regex.Replace(page, @"</?i\s*>", "");
                        doc.LoadHtml(page);
                        info_el_col = get_info_el_col(doc);
                    }
                    if (info_el_col.IsNullOrEmpty())
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "info_el_col == null. Probably Html Syntax Error. Aborting."));
                        return;
                    }

                    var info_els = new List<HtmlNode>();
                    foreach (var info_el in info_el_col)
                    {
                        var inner_text = info_el.InnerText.Trim();
                        // Blank text nodes, a lone "*" and <br> elements are dropped; all other
                        // nodes keep their order.
                        if (info_el.Name == "#text" && (inner_text == "" || inner_text == "*") || info_el.Name == "br") continue;
                        info_els.Add(info_el);
                    }
                    var info_els_arr = info_els.ToArray();

                    //Extract Artist and Creation info and Name
                    if (info_els_arr[0].Name != "b")
                    {
                        SetStatus(new ParseExeption(ExeptionLevel.Error, "First element info is expected to be b tag."));
                        return;
                    }
                    int i;
                    // With four or more nodes and an italic third node, the bold text and the
                    // second node form the artist, joined by a comma unless the bold text already
                    // ends in "," or "."; e.g. "Doe" and "Jane" give "Doe, Jane". The italic node
                    // is the title.
                    if (info_els_arr.Length > 3 && info_els_arr[2].Name == "i")
                    {
                        var art_fname = info_els_arr[0].InnerText.Trim();
                        if (!RegexHelper.IsMatch(art_fname, @"[,\.]$")) art_fname += ",";
                        art_fname += " " + info_els_arr[1].InnerText.Trim();
                        Artist = new Interfaces.Artists(art_fname);
                        Name = info_els_arr[2].InnerText.Trim2();
                        i = 3;
                    }
                    else if (info_els_arr[0].Name == "b")
                    {
                        // Otherwise the second node decides whether the bold text is an artist or
                        // a title.
                        var name_part1 = info_els_arr[0].InnerText.HtmlDecode().Trim2();
                        i = 1;
                        var text = info_els_arr[i].InnerText.HtmlDecode().Trim2();
                        if (Regex.IsMatch(info_els_arr[i].Name, @"^(#text|span)$"))
                        {
                            // Only "th" and "st" endings count as century text, e.g. "19th
                            // century"; such text becomes Created and the bold text the title.
                            var has_century_text = Regex.Match(text, "[\\d]{1,2}(th|st)[\\s]+century", RegexOptions.IgnoreCase).Success;
                            // Life years without century text make the bold text plus this node
                            // the artist, and i moves past that node.
                            if (!has_century_text && ParserHelper.match_living_years(text).Success)
                            {
                                //ARTIST ONLY
                                Artist = new Interfaces.Artists(name_part1 + " " + text);
                                i++;
                            }
                            else if (has_century_text)
                            {
                                //NAME ONLY
                                Name = name_part1;
                                Created = text;
                            }
                            else
                            {
                                //NAME ONLY
                                Name = name_part1;
                            }
                            // After an artist, a further text node is the title, with a following
                            // italic node appended to it.
                            if (Name == null && info_els_arr[i].Name == "#text")//Single Name is in multi line like Artist
                            {
                                Name = info_els_arr[i++].InnerText.HtmlDecode().Trim2();
                                if (info_els_arr[i].Name == "i")
                                {
                                    Name += " " + info_els_arr[i++].InnerText.HtmlDecode().Trim2();
                                }
                            }
                            else if (Name == null && info_els_arr[i].Name == "i")
                            {
                                // After the artist's years, an italic node is the title.
                                Name = info_els_arr[i++].InnerText.HtmlDecode().Trim2();
                            }
                        }
                        else
                        {
                            // A non-text second node that is italic makes the bold text the artist
                            // and the italic the title; i is not advanced.
                            if (info_els_arr[i].Name == "i")
                            {
                                //ARTIST AND NAME
                                Artist = new Interfaces.Artists(name_part1);
                                Name = info_els_arr[i].InnerText.HtmlDecode().Trim2();
                            }
                        }
                    }
                    else
                    {
                        //NAME ONLY
                        Name = info_els_arr[0].InnerText.Trim();
                        i = 1;
                    }

                    //Extract Creation Date or Period
                    var created_val = i < info_els_arr.Length ? info_els_arr[i].InnerText.Trim2() : "";
                    if (RegexHelper.IsMatch(created_val, @"\b\d{4}\b"))
                    {
                        Created = created_val;
                        i++;
                    }
                    else
                    {
                        var name_hld = Name;
                        if (ParserHelper.extract_Created_from_Field(ref name_hld, out created_val, null))
                        {
                            Name = name_hld;
                            Created = created_val;
                        }
                    }


                    //============================
                    var desc_lines = new List<string>();
                    // Remaining nodes are classified in order, each field filled only once:
                    // provenance, then exhibition, then estimate; any other line is description.
                    for (; i < info_els_arr.Length; i++)
                    {
                        var info_el = info_els_arr[i];

                        var line = info_el.InnerText.HtmlDecode().Trim();

                        if (Provenance == null && (Provenance = get_Provenance(line)) != null) { }
                        else if (ExhibitionHistory == null && (ExhibitionHistory = RegexHelper.GetValue(@"Exhibited:\s*(?<exh>.*)", line, "exh").TrimIfNotEmpty()) != null) { }
                        //** Exhibition History seems that the column begins after empty prov so, we assumed that exh is all in one line.
                        else if (ExhibitionHistory == "")
                        {
                            ExhibitionHistory = line;
                        }
                        else
                        {


                            if (Estimate == null)
                            {
                                // E.g. "Estimate USD 2,000-3,000" gives currency "USD" and
                                // estimate "2,000-3,000"; the line is not kept as description, and
                                // a realized price found later overwrites this currency.
                                var match = RegexHelper.GetGroupCollection(@"Estimate\s+(?<cur>[^\d]+)\s*(?<pri>.*)$", line, "cur", "pri");
                                if (match.Count != 0)
                                {
                                    Estimate = match["pri"].Trim();
                                    Currency = match["cur"].Trim();
                                    continue;
                                }
                            }
                            {
                                desc_lines.Add(line);
                            }
                        }
                    }

                    //extract measure from description
                    var desc_lines_arr = desc_lines.ToArray();
                    var trim_chars = new[] { '.', ' ' };
                    // Dots and spaces are trimmed from both ends of each line, e.g. "Signed lower
                    // right." becomes "Signed lower right".
                    desc_lines_arr = desc_lines_arr.Select(s => s.Trim(trim_chars)).ToArray();
                    // A case-insensitive whole-word test, so "unsigned" does not count. It yields
                    // true or false and never null.
                    Signed = Array.Exists(desc_lines_arr, s => Regex.IsMatch(s, @"\bsigned\b", RegexOptions.IgnoreCase));
                    // Measure is read from the trimmed lines and the medium from their re-split
                    // form.
                    string[] splits = SplitterHelper.resplit_desc_lines(desc_lines_arr, null);
                    Measure = MediumHelper.get_measure_from_description(desc_lines_arr, true);
                    Medium = MediumHelper.get_medium_from_description(splits, true, null).truncate_punctuation();

                    // Lines containing "sold for" in any case hold a realized price; only the
                    // first is parsed.
                    var realized_lines = desc_lines_arr.Select(s => s).Where(s => s.ToLower().Contains("sold for")).ToArray();
                    if (realized_lines.Length != 0)
                    {
                        var realized_from_lot_page = FreemansLot.get_realized_col(realized_lines[0]);
                        // The lot page value replaces the event's even when the two differ.
                        if (Realized != null && Realized != realized_from_lot_page["pri"])
                            SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized price in Event page is not the same as in the Lot page. Using Lot page value."));
                        Realized = realized_from_lot_page["pri"];
                        Currency = realized_from_lot_page["cur"];
                    }
                    else if (Realized != null) SetStatus(new ParseExeption(ExeptionLevel.Warning, "Realized is determined by Event page only."));

                    SetStatus(ParseStatus.Success);
                }
            }

        }

        /// <summary>
        /// Reads the first container table's cell: its first paragraph gives LotNum, e.g. "Lot 12A"
        /// gives "12A", and the child nodes, text included, of its second paragraph are returned.
        /// </summary>
        private HtmlNodeCollection get_info_el_col(HtmlDocument lot_doc)
        {
            HtmlNode tx_page_ns = lot_doc.DocumentNode.SelectSingleNode("(//div[@class='container'])[1]/table/tr/td");

            HtmlNode lot_num_el = tx_page_ns.SelectSingleNode("./p[1]");
            LotNum = RegexHelper.GetValue(@"Lot\s*(?<lot_num>\w+)", lot_num_el.InnerText, @"lot_num");

            HtmlNodeCollection info_el_col = tx_page_ns.SelectNodes("./p[2]/node()");

            return info_el_col;
        }
        //Getters
        public static string get_Provenance(string line)
        {
            // Returns the text after "Provenance: ", single space included, to the end of the
            // line.
            return RegexHelper.GetValue(@"Provenance: (?<prov>.*)", line, "prov").TrimIfNotEmpty();
        }
        public static string get_img_url(Uri URL, string img_pre_abs_path)
        {
            return URL.Scheme + "://" + URL.Host + img_pre_abs_path + @"/TileGroup0/0-0-0.jpg";
        }
        public static HtmlNode get_low_res_img_el(HtmlDocument lot_doc)
        {
            return lot_doc.DocumentNode.SelectSingleNode(@"//a[@class='fullimage']/img");
        }
        public static string get_img_pre_abs_path(HtmlNode img_el)
        {
            return RegexHelper.GetValue(@"zoomifyImagePath=(?<path>.+)&", img_el.OuterHtml, "path");
        }
        public static HtmlNode get_hi_res_img_el(HtmlDocument lot_doc)
        {
            HtmlNode img_el = lot_doc.DocumentNode.SelectSingleNode("//img[@class='fullcat']");

            return img_el;
        }


        #region properties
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
        /// <summary>
        /// Edition is always empty and Condition always null.
        /// </summary>
        public string Edition { get { return ""; } }
        public string Medium { get; private set; }
        public string Condition { get { return null; } }
        public string ExhibitionHistory { get; private set; }
        public bool? Signed { get; private set; }
        /// <summary>
        /// Computed on every read from Measure.
        /// </summary>
        public Dimensions Dimension { get => DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); }
        #endregion
        #region LesliehindmanHelpers
        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            // The suffix starts with a dot, so only hosts under a subdomain of the site match.
            return crawlParam.Type == CrawlType.Details && _CanParseThisURL(crawlParam.Url, ".lesliehindman.com");
        }

        public static bool _CanParseThisURL(Uri URL, string site_end_url)
        {
            // The query is HTML-decoded first so "&amp;" separates keys. Both salelot and refno
            // must be present, the host must end with the given suffix, and the path must end with
            // "/asp/fullcatalogue.asp"; host and path are compared in lower case.
            var qscoll = HttpUtility.ParseQueryString(URL.Query.HtmlDecode());
            var cond2 = URL.Host.ToLower().EndsWith(site_end_url) && qscoll["salelot"] != null && qscoll["refno"] != null;
            var cond3 = URL.AbsolutePath.ToLower().EndsWith("/asp/fullcatalogue.asp");
            return cond2 && cond3;
        }

        public override string ToolName => "Lesliehindman Single Lot Crawling Tool";
        #endregion
    }

}
