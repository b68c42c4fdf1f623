/*
 * Parses one Huachen lot detail page into the ILotDetails fields. It needs the fid query
 * parameter, fetches the page, and reads the name from the title. The lot number, artist and
 * key/value paragraphs come from the imgInfo block. The image URL comes from a second POST to
 * server.php, built from the lot number and fid. When the lot was created by HuachenEvent, its lot
 * number is compared with the page's, and any Price line on the page replaces the event's realized
 * value and currency. Dimension is computed from Measure on each access.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;
using System.IO;
using System.Text;
using System.Web;

namespace CalleNix.Sites.Huachen
{
	// http://huachenauctions.com/auction_detail_en.php?artifact_id=383&fid=326081
	public class HuachenLot : ParserBase, ILotDetails
	{
		/// <summary>
		/// True only when the event constructor supplied the listing values.
		/// </summary>
		bool initialized_by_event = false;

		// For the results crawl we create this type for sure (we pass lot_num_by + num realized to it).
		public HuachenLot() { }
		// just an url, but presumably from results?
		internal HuachenLot(Uri url)
		{
			URL = url;
		}
		internal HuachenLot(Uri url, CrawlType Type, string lot_num, string realized, string currency)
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

			var queryParams = HttpUtility.ParseQueryString(crawlParam.Url.Query);
			// http://huachenauctions.com/auction_detail_en.php?artifact_id=383&fid=326081
			var fid = queryParams["fid"];

			// Without fid there is no image request to make, so the parse ends with an Error
			// before anything is fetched.
			if (string.IsNullOrEmpty(fid))
			{
				SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get fid."));
				return;
			}

			var html_resp = URL.CreateRequest().GetHttpResponse().Response;
			var doc = new HtmlDocument();
			doc.LoadHtml(html_resp);

			var Img_Info_div = doc.DocumentNode.SelectSingleNode("//div[@class='imgInfo']");
			// Every field below except the name comes from this block, so a missing block ends the
			// parse.
			if (Img_Info_div == null)
			{
				SetStatus(new ParseExeption(ExeptionLevel.Error, "could not get img_info_div."));
				return;
			}

			// they actually show it...
			var title_node = doc.DocumentNode.SelectSingleNode("//h4[@class='elip']");
			// Drops the "Lot <word>" prefix, so "Lot 1023 Landscape" gives "Landscape".
			if (title_node != null) Name = "Lot\\s+\\w+\\s*(?<title>.*)".GetValue( title_node.InnerText, "title");

			// The first h5 in the block holds the lot number and the second (used for Artist)
			// holds the artist.
			var lot_n_artist_node = Img_Info_div.SelectSingleNode(".//h5[1]");
			var lot_num = "Lot\\s+(?<lot_n>\\w+)".GetValue( lot_n_artist_node.InnerText, "lot_n");

			// LotNum is already set only for event-created lots; the page value replaces it after
			// the warning.
			if (LotNum != null && LotNum != lot_num)
				SetStatus(new ParseExeption(ExeptionLevel.Warning, "lot_num is different than in Event page."));
			
			LotNum = lot_num;

			Image = get_img_url(lot_num, fid);

			Artist = new Artists(Img_Info_div.SelectSingleNode(".//h5[2]").InnerText);

			var details_nodes = Img_Info_div.SelectNodes("./p");
			foreach (var detail_line in details_nodes)
			{
				// "Valuation (RMB): 80,000-120,000" gives title "Valuation", cur "RMB" and val
				// "80,000-120,000"; "Size: 68x45cm" gives an empty cur.
				var res_col = "(?<title>[\\w ]+)(\\s*\\((?<cur>.+)\\))?:\\s*(?<val>.*)$".GetGroupCollection(detail_line.InnerText, "title", "cur", "val");
				switch (res_col["title"].Trim())
				{
					case "Size":
						Measure = res_col["val"];
						break;
					case "Material":
						Medium = res_col["val"];
						break;
					// Both Valuation and Price set Currency, so whichever line comes later wins.
					case "Valuation":
						Estimate = res_col["val"];
						Currency = res_col["cur"];
						break;
					case "Price":
						Realized = res_col["val"];
						Currency = res_col["cur"];
						break;
					default:
						// Unknown lines only warn; the remaining lines are still read.
						SetStatus(new ParseExeption(ExeptionLevel.Warning, String.Format("unrecognized description line: {0}.", res_col["title"])));
						break;
				}
			}

			SetStatus(ParseStatus.Success);
		}

		/// <summary>
		/// The POST body is four parts joined in order: a fixed prefix, the ASCII lot number, a
		/// fixed middle and the ASCII fid.
		/// </summary>
		private string get_img_url(string Lot_num, string fid)
		{
			var url = new Uri(@"http://www.huachenauctions.com/server.php");
			byte[] PostDataStart = new byte[] { 0, 3, 0, 0, 0, 1, 0, 18, 97, 112,
											105, 95, 97, 110, 105, 109, 101, 46, 112, 105,
											99, 95, 108, 105, 115, 116, 0, 2, 47, 49,
											0, 0, 0, 35, 10, 0, 0, 0, 4, 2,
											0, 4 };
			var DataMiddle = Encoding.ASCII.GetBytes(Lot_num);
			byte[] PostDataMediam = new byte[] { 0, 64, 143, 64, 0, 0, 0, 0, 0, 0,
											 63, 240, 0, 0, 0, 0, 0, 0, 2, 0, 2 };
			var DataEnd = Encoding.ASCII.GetBytes(fid);
			// The prefix is 42 bytes and the middle 21, so lot "1023" with fid "326081" puts the
			// middle at offset 46 and the fid at 67, 73 bytes in total.
			byte[] PostData = new byte[PostDataStart.Length + DataMiddle.Length + PostDataMediam.Length + DataEnd.Length];
			Array.Copy(PostDataStart, 0, PostData, 0, PostDataStart.Length);
			Array.Copy(DataMiddle, 0, PostData, PostDataStart.Length, DataMiddle.Length);
			Array.Copy(PostDataMediam, 0, PostData, PostDataStart.Length + DataMiddle.Length, PostDataMediam.Length);
			Array.Copy(DataEnd, 0, PostData, PostDataStart.Length + DataMiddle.Length + PostDataMediam.Length, DataEnd.Length);
			var resp = url.CreateRequest().Set(x => x.PostData = PostData).GetHttpResponse().Response;
			// The greedy pattern takes the text from the first "http:" to the last "jpg" on that
			// line of the response.
			var img_url = "(?<url>http:.+jpg)".GetValue( resp, "url");
			return img_url;
		}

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

		public string Edition { get { return ""; } }

		public string Medium { get; private set; }

		public string Condition { get { return null; } }

		public string ExhibitionHistory { get; private set; }

		public bool? Signed { get; private set; }

		public Dimensions Dimension { get { return DimensionsHelper.get_Dimensions(this, DimensionsHelper.default_regexs, Measure); } }


		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			return crawlParam.Type == CrawlType.Details && HuachenHelper.IsHuachenLotPage(crawlParam);
		}

		public override string ToolName
		{
			get
			{
				return "Huachen Single Lot Crawling Tool";
			}
		}
	}
}
