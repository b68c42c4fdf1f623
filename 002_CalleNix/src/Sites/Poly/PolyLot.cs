/*
 * Parses one Poly lot page. It downloads the HTML and follows the first iframe to the page holding
 * an SWFObject call, whose query values build a getpic.php image URL. It then splits the text of
 * the td.unnamed1 cell into the lot number, creation date, name and medium. Finally it reads the
 * label/value rows of the table around that cell for Author, Size, Estimate and Price. Lines or
 * labels it does not recognise add Warnings rather than stopping the parse.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using CalleNix.Interfaces;
using System.Collections.Specialized;
using CalleNix.Helpers;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;


namespace CalleNix.Sites.Poly
{
	public class PolyLot : ParserBase, ILotDetails
    {
        public PolyLot() { }
        private bool initialized_by_event = false;
        internal PolyLot(Uri url)
        {
            URL = url;
        }
        internal PolyLot(Uri url, CrawlType Type, string lot_num, string name, string realized, string currency)
        {
            initialized_by_event = true;
            URL = url;
            LotNum = lot_num;
            Realized = realized;
            Currency = currency;
        }

        internal override void InternalInit(SiteCrawlParams crawlParam)
        {
            URL = crawlParam.Url;
            // The body is decoded as UTF-8 regardless of what the response declares.
            Stream stream = HTTPHelper.Get_Http_Stream(URL);
            StreamReader sr = new StreamReader(stream, Encoding.UTF8);
            string html = sr.ReadToEnd();
           


           

            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);

            // Only the first iframe is used. Without one, a Warning is set and Image stays null.
            HtmlAgilityPack.HtmlNode img_el = doc.DocumentNode.SelectSingleNode("//iframe");
            if (img_el == null) { SetStatus(new ParseExeption(ExeptionLevel.Warning, "could not get img_el.")); }
            else
            {
                string src = img_el.Attributes["src"].Value;
                // The iframe src must be an absolute URL, or the Uri constructor throws.
                Uri src_uri = new Uri(src);
                string src_html = src_uri.CreateRequest().GetHttpResponse().Response;
                // The lazy capture runs from "new SWFObject(" to the first "\","; that text is
                // then parsed as a query string, and only its host, picid, hash and remote values
                // are used.
                Match img_m = Regex.Match(src_html, "new SWFObject\\((?<img_query>.*?)\",", RegexOptions.Multiline);
                if (img_m.Success)
                {
                    string img_query = img_m.Groups["img_query"].Value;
                    NameValueCollection qscoll = HttpUtility.ParseQueryString(img_query);
                    string img_host = qscoll["host"];
                    string picid = qscoll["picid"];
                    // ParseQueryString has decoded the hash, so it is encoded again. For example,
                    // a "+" becomes "%2b" instead of being read as a space in the new URL.
                    string hash = HttpUtility.UrlEncode(qscoll["hash"]);
                    string remote = qscoll["remote"];
                    // The scheme comes from the crawled page and the host comes from the SWFObject
                    // query.
                    string image_uri = crawlParam.Url.Scheme + "://" + img_host + "/getpic.php?type=b&logo=0&picid=" + picid + "&remote=" + remote + "&hash=" + hash;
                    Uri img_uri = new Uri(image_uri);
                    Image = image_uri;
                }
                else Image = null;
            }

            HtmlNode title_node = doc.DocumentNode.SelectSingleNode("//td[@class='unnamed1']");
            string text = title_node.InnerText.HtmlDecode();

            // Splits the cell text on newlines, trims each line and drops blank ones. For "\n Lot
            // 12 \n\n 1985 \n Landscape", LotNum becomes "Lot 12" and the remaining lines go to
            // the loop below.
            string[] lines = Regex.Split(text, @"\n").Select(s=>s.Trim()).Where(s=>s != "").ToArray();
            LotNum = lines[0];

            // Each line is tried first as a creation date while Created is null, and the first
            // line that is not one becomes Name. After that, any line that MediumHelper accepts
            // sets Medium, with later ones replacing earlier ones, and every other line adds a
            // Warning.
            for (int i = 1; i < lines.Length;i++)
            {
                string val = lines[i];
                if (Created == null)
                {
                    string created = CreatedHelper.get_Created_form_Description_string(val, this, true);
                    if (created != null)
                    {
                        Created = created;
                        continue;
                    }
                }

                if (Name == null)
                {
                    Name = val;
                    continue;
                }

                if (MediumHelper.is_medium_line(val, true, true, true))
                {
                    Medium = val;
                    continue;
                }

                SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format("unrecognized description line: {0}.", val)));
            }
             
            // Goes from the title cell up two levels to its containing element, and reads each of
            // that element's tr children as a label/value row.
            HtmlNode first_el = title_node.SelectSingleNode("../..");
            HtmlNodeCollection rows = first_el.SelectNodes("./tr");
            foreach (HtmlNode row in rows)
            {
                // The label is the first run of word characters in the first cell, so "Estimate:"
                // gives "Estimate". Rows with no such run are skipped.
                string title = RegexHelper.GetValue(@"(?<title>\w+)", row.SelectSingleNode("./td[1]").InnerText, "title");
                if (title == null)
                { continue; }

                string val = row.SelectSingleNode("./td[2]").InnerText.HtmlDecode().Trim();
                switch (title)
                {
                    case "Author":
                        Artist = new Artists(val);
                        break;
                    case "Size":
                        // Swaps the multiplication sign, or the other listed sequence, for a plain
                        // "x". For example, "60×80cm" becomes "60x80cm".
                        Measure = Regex.Replace(val, "×|��", "x", RegexOptions.IgnoreCase);
                        break;
                    case "Estimate":
                        {
                            NameValueCollection price_col = get_price_col(val);
                            // Both Estimate and Price rows set Currency, so the value from the
                            // later row is kept.
                            if (price_col.Count == 2)
                            {
                                Currency = price_col["currency"];
                                Estimate = price_col["price"];
                            }
                        }break;
                    case "Price":
                        {
                            NameValueCollection price_col = get_price_col(val);
                            if (price_col.Count == 2)
                            {
                                Currency = price_col["currency"];
                                Realized = price_col["price"];
                            }
                        }break;
                    default:
                        SetStatus(new ParseExeption(ExeptionLevel.Warning, string.Format("unrecognized description title: {0}.", title)));
                        break;
                }
            }


            SetStatus(ParseStatus.Success);
        }

        /// <summary>
        /// Copies the image response into a new MemoryStream held in ImageStream. Any exception is
        /// caught and discarded, which can leave ImageStream unset or only partly filled.
        /// </summary>
        private void FetchImage(Uri img_uri)
        {
            try
            {
                using (var wc = new MyWebClient())
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(img_uri);
                    req.UserAgent = Consts.UserAgent;
                    WebResponse resp = req.GetResponse();
                    Stream isr = resp.GetResponseStream();
                    ImageStream = new MemoryStream();
                    GeneralHelper.CopyStream(isr, ImageStream);
                    isr.Close();
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }
        /// <summary>
        /// Sets the shared user agent on every request it creates, casting each request to
        /// HttpWebRequest.
        /// </summary>
        private class MyWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest req = base.GetWebRequest(address);
                ((HttpWebRequest)req).UserAgent = Consts.UserAgent;
                return req;
            }
        }

        /// <summary>
        /// Takes the first run of non-space characters as the currency and everything after the
        /// next whitespace character as the price. For example, "HKD 200,000-300,000" gives
        /// currency "HKD" and price "200,000-300,000". The callers use the result only when both
        /// groups are present.
        /// </summary>
        public static NameValueCollection get_price_col(string val)
        {
            return RegexHelper.GetGroupCollection(@"(?<currency>[^\s]+)\s(?<price>.*)", val, new string[]{"currency", "price"});
        }

        public virtual string LotNum
        {
            get;
            set;
        }

        public virtual Uri URL
        {
            get;
            set;
        }

        public string Estimate
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public string FullDescription
        {
            get;
            private set;
        }

        public string Provenance
        {
            get;
            private set;
        }

        public Artists Artist
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public virtual string Currency
        {
            get;
            private set;
        }

        public string Measure
        {
            get;
            private set;
        }

        public virtual string Realized
        {
            get;
            private set;
        }

        public virtual bool IsWithdrawn
        {
            get;
            private set;
        }

        public string CatalogueNotes
        {
            get;
            private set;
        }

        public string Image
        {
            get;
            private set;
        }

        public Stream ImageStream
        {
            get;
            set;
        }

        public string Created
        {
            get;
            private set;
        }

        /// <summary>
        /// Edition is always an empty string and Condition is always null for this site.
        /// </summary>
        public string Edition
        {
            get { return "";}
        }

        public string Medium
        {
            get;
            private set;
        }

        public string Condition
        {
            get { return null; }
        }

        public string ExhibitionHistory
        {
            get;
            private set;
        }

        public bool? Signed
        {
            get;
            private set;
        }

        /// <summary>
        /// Recomputed from Measure on every access.
        /// </summary>
        public Dimensions Dimension
        {
            get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); }
        }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && PolyHelper.IsPolyLotPage(crawlParam);
        }

        public override string ToolName
        {
            get
            {
                return "Poly Single Lot Crawling Tool";
            }
        }
    }
}
