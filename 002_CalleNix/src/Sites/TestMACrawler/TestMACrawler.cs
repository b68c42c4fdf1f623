/*
 * Walks fixed listing pages on two external sites and checks that their event, lot and property
 * markup matches the shapes it expects, throwing whenever a page differs. InternalInit ignores
 * crawlParam. It goes from a past-auction listing to each catalogue and then to that catalogue's
 * first five lot pages, checking field labels, image blocks and the word "withdrawn". The second
 * init method follows a listing pager, then each auction and that auction's pager, then every lot
 * page, matching property names against known labels and reading their values into locals. Neither
 * method adds anything to Lots, which stays the empty list set by the constructor, and
 * CanParseThisURL always returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using HtmlAgilityPack;

using CalleNix.Interfaces;
using CalleNix.Events;

using CalleNix.Helpers;


namespace CalleNix.Sites.TestMACrawler
{
	public class TestMACrawler : ParserBase, IEvent
	{
		#region IEvent Members

		/// <summary>
		/// Lots is getter-only, so this constructor is the one place that can assign it.
		/// </summary>
		internal TestMACrawler()
		{
			Lots = new List<ILot>();
		}

		public Uri Url
		{
			get;
			set;
		}

		/// <summary>
		/// HtmlAgilityPack's SelectNodes and SelectSingleNode return null when nothing matches, so
		/// a missing node here surfaces as a NullReferenceException rather than a recorded parse
		/// error.
		/// </summary>
		internal override void InternalInit(SiteCrawlParams crawlParam)
		{
			Uri event_url = new Uri("http://www.deutscherandhackett.com/auctions/past");

			string event_html_page = Extentions.GetHttpResponse(Extentions.CreateRequest(event_url)).Response;

			HtmlAgilityPack.HtmlDocument event_doc = new HtmlDocument();
			event_doc.LoadHtml(event_html_page);

			// Each match is the parent of a catalogue node; its details anchor holds a
			// site-relative href that is joined to the fixed host.
			HtmlNodeCollection event_hrefs = event_doc.DocumentNode.SelectNodes("//div[contains(@id,'node-') and contains(@class,'node-auction-catalogue')]/..");

			for (int counter = 0; counter < event_hrefs.Count; ++counter)
			{
				HtmlNode curNode = event_hrefs[counter];
				string eventHref = curNode.SelectSingleNode(".//div[@class='details']/a").Attributes["href"].Value;

				Uri eventsPageUrl = new Uri("http://www.deutscherandhackett.com" + eventHref);
				event_html_page = Extentions.GetHttpResponse(Extentions.CreateRequest(eventsPageUrl)).Response;
				HtmlAgilityPack.HtmlDocument eventsDoc = new HtmlDocument();
				eventsDoc.LoadHtml(event_html_page);

				HtmlNodeCollection lotNodes = eventsDoc.DocumentNode.SelectNodes("//div[@class='view-content']/div//div[contains(@class,'field-view')]/a");

				// More than 200 lot links throws, so a catalogue that size stops the run.
				if (lotNodes.Count > 200) { throw new Exception("check if it has pagination."); }

				// Only the first five lot links are visited; a catalogue with fewer than five
				// makes the collection indexer throw.
				for (int lot_count = 0; lot_count < 5; ++lot_count)
				{
					string lot_href = lotNodes[lot_count].Attributes["href"].Value;
					Uri lotPage = new Uri("http://www.deutscherandhackett.com" + lot_href);
					event_html_page = Extentions.GetHttpResponse(Extentions.CreateRequest(lotPage)).Response;
					HtmlDocument lotDoc = new HtmlDocument();
					lotDoc.LoadHtml(event_html_page);

					HtmlNode catalogue = lotDoc.DocumentNode.SelectSingleNode("//div[@class='field-label']/span[text()='Catalogue']/../following-sibling::div");

					if (catalogue != null)
					{
						string lotNumberWithUbderscoredLetter = Extentions.HtmlDecode(catalogue.InnerText).Trim();
						string catalogue_numberLetters = Extentions.HtmlDecode(Extentions.HtmlToText(catalogue.InnerHtml)).Trim();
					}

					HtmlNodeCollection lotNodeProps = lotDoc.DocumentNode.SelectNodes("//div[@class='field-label']");

					// labels
					for (int lot_props_count = 0; lot_props_count < lotNodeProps.Count; ++lot_props_count)
					{
						HtmlNode cur_prop = lotNodeProps[lot_props_count];

						// Label text is decoded, trimmed and stripped of trailing colons, so
						// "Estimate:" becomes "Estimate". Listed labels pass; any other label must
						// have a span child reading exactly "Catalogue", otherwise an exception is
						// thrown.
						string cur_prop_text = Extentions.HtmlDecode(cur_prop.InnerText).Trim().TrimEnd(':');
						switch (cur_prop_text)
						{
							case "Estimate":
							case "Provenance":
							case "Exhibited":
							case "Literature":
							case "Phone":
							case "Fax":
							case "Email":
							case "Related works":
								break;
							default:
								HtmlNode cur_prop_child_span = cur_prop.SelectSingleNode("./span");
								switch (cur_prop_child_span.InnerText)
								{
									case "Catalogue":
										break;
									default:
										throw new Exception("unhandled field type.");
								}
								break;
						}
					}

					// images
					HtmlNodeCollection imageData = lotDoc.DocumentNode.SelectNodes("//div[contains(@class,'views-field views-field-field-image')]");
					// The contains() match also selects variants of the image class, but each
					// block must have exactly the class "views-field views-field-field-image-1"
					// and exactly one img, otherwise an exception is thrown.
					for (int lotImageData = 0; lotImageData < imageData.Count; ++lotImageData)
					{
						HtmlNode cur_img_el = imageData[lotImageData];

						string cur_img_class = cur_img_el.Attributes["class"].Value;
						if (cur_img_class != "views-field views-field-field-image-1")
						{
							throw new Exception();
						}

						HtmlNodeCollection img_in_cur_img_el = cur_img_el.SelectNodes(".//img");
						if (img_in_cur_img_el.Count != 1)
						{
							throw new Exception();
						}
					}

					// The whole word "withdrawn" in any case, anywhere in the lot page HTML,
					// throws.
					if (Regex.IsMatch(event_html_page, @"\b(withdrawn)\b", RegexOptions.IgnoreCase | RegexOptions.Multiline))
					{
						throw new Exception("check.");
					}

				}

			}


		}

		/// <summary>
		/// Unlike InternalInit, this method ends with SetStatus(Success) when nothing throws.
		/// </summary>
		internal void InternalInit_Montefiore(SiteCrawlParams crawlParam)
		{
			Uri url_past_ones = new Uri("http://www.montefiore.co.il/Previous_Auctions");

			string html_past_ones = Extentions.GetHttpResponse(Extentions.CreateRequest(url_past_ones)).Response;

			HtmlAgilityPack.HtmlDocument html_doc_past_ones = new HtmlDocument();
			html_doc_past_ones.LoadHtml(html_past_ones);

			HtmlNodeCollection hrefs_past_ones = html_doc_past_ones.DocumentNode.SelectNodes("(//ul[@class='row pagination'])[1]/li/a[contains(@title,'go to page')]");

			// With no pager list the loop runs once with a null node, which the existing rule
			// reads as page 1.
			for (int hrefs_past_ones_en_0_it = 0; hrefs_past_ones_en_0_it < (hrefs_past_ones == null ? 1 : hrefs_past_ones.Count); ++hrefs_past_ones_en_0_it)
			{
				HtmlNode cur_hrefs_past_ones_node = hrefs_past_ones == null ? null : hrefs_past_ones[hrefs_past_ones_en_0_it];

				// The page number comes from the title, e.g. "go to page 3" gives 3. Page 1 is the
				// document already loaded, so only higher numbers are fetched; a listing with no pager
				// list is read as page 1 alone. The fetched page is loaded into the same document.
				int n = cur_hrefs_past_ones_node == null ? 1 : int.Parse(Regex.Match(cur_hrefs_past_ones_node.Attributes["title"].Value, @"go to page (?<pn>\d+)").Groups["pn"].Value);
				if (n > 1)
				{
					url_past_ones = new Uri(cur_hrefs_past_ones_node.Attributes["href"].Value);
					html_past_ones = Extentions.GetHttpResponse(Extentions.CreateRequest(url_past_ones)).Response;
					html_doc_past_ones.LoadHtml(html_past_ones);
				}



				HtmlNodeCollection auctions = html_doc_past_ones.DocumentNode.SelectNodes("//div[@class='rev-feat table_view_block']");


				for (int auctions_en_0_it = 0; auctions_en_0_it < auctions.Count; ++auctions_en_0_it)
				{
					HtmlNode cur_auction = auctions[auctions_en_0_it];

					// Every auction card must contain a View Auction link and the number, title
					// and date elements; only the link is used to fetch the auction page.
					string view_auction_href = cur_auction.SelectSingleNode(".//a[text()='View Auction']").Attributes["href"].Value;
					string auction_number = cur_auction.SelectSingleNode(".//span[@class='auction-num']").InnerText;
					string auction_name = cur_auction.SelectSingleNode(".//h3[@class='offer-title']").InnerText;
					string auction_date = cur_auction.SelectSingleNode(".//span[@class='fromDate']").InnerText;


					Uri lots_event_url = new Uri(view_auction_href);
					html_past_ones = Extentions.GetHttpResponse(Extentions.CreateRequest(new Uri(view_auction_href))).Response;
					HtmlAgilityPack.HtmlDocument auction_doc = new HtmlDocument();
					auction_doc.LoadHtml(html_past_ones);

					HtmlNodeCollection auction_pager_pages = auction_doc.DocumentNode.SelectNodes("(//ul[@class='row pagination'])[1]/li/a[contains(@title,'go to page')]");

					for (int auction_pager_pages_en = 0; auction_pager_pages_en < (auction_pager_pages == null ? 1 : auction_pager_pages.Count); ++auction_pager_pages_en)
					{
						HtmlNode cur_pager_page = auction_pager_pages == null ? null : auction_pager_pages[auction_pager_pages_en];

						int cur_page_number = cur_pager_page == null ? 1 : int.Parse(Regex.Match(cur_pager_page.Attributes["title"].Value, @"go to page (?<pn>\d+)").Groups["pn"].Value);
						// Same pager rule as the listing: page 1 is the auction page already
						// loaded, and an auction with no pager list is page 1 alone.
						if (cur_page_number > 1)
						{
							lots_event_url = new Uri(cur_pager_page.Attributes["href"].Value);
							html_past_ones = Extentions.GetHttpResponse(Extentions.CreateRequest(lots_event_url)).Response;
							// Later auction pages go into a new document, while later listing
							// pages reload the shared listing document.
							auction_doc = new HtmlDocument();
							auction_doc.LoadHtml(html_past_ones);
						}

						// Lot links are the "Details" anchors inside the cards; a page with none
						// makes Count throw on a null collection.
						HtmlNodeCollection lot_hrefs = auction_doc.DocumentNode.SelectNodes("//div[@class='rev-feat table_view_block']//a[text()='Details']");

						for (int lot_hrefs_en = 0; lot_hrefs_en < lot_hrefs.Count; ++lot_hrefs_en)
						{
							string cur_lot_href = lot_hrefs[lot_hrefs_en].Attributes["href"].Value;


							html_past_ones = Extentions.GetHttpResponse(Extentions.CreateRequest(new Uri(cur_lot_href))).Response;
							HtmlAgilityPack.HtmlDocument lot_page_doc = new HtmlDocument();
							lot_page_doc.LoadHtml(html_past_ones);

							// Retrieve nodes.
							HtmlNodeCollection thumbnails = lot_page_doc.DocumentNode.SelectNodes("//a[contains(@href,'/prdPics/products/')][boolean(./div[@class='slide'])]");
							// Count.
							if (thumbnails.Count == 0)
							{
								throw new Exception();
							}
							if (thumbnails.Count > 1)
							{
								// Happens a lot. Ignored.
							}

							// The currency is fixed to "$", and the Estimate and Sold for values
							// below must start with "$" or the method throws.
							string currency = "$";

							if (Regex.IsMatch(html_past_ones, @"note", RegexOptions.IgnoreCase))
							{
							}
							if (Regex.IsMatch(html_past_ones, @"created", RegexOptions.IgnoreCase))
							{
							}
							if (Regex.IsMatch(html_past_ones, @"Edition", RegexOptions.IgnoreCase))
							{
							}
							if (Regex.IsMatch(html_past_ones, @"Description(?!"")", RegexOptions.IgnoreCase))
							{
							}

							// Each value comes from the propDet span following its name,
							// HTML-decoded but not trimmed.
							HtmlNodeCollection prop_names = lot_page_doc.DocumentNode.SelectNodes("//ul[contains(@class,'itemProp')]/li/span[@class='propName']");
							for (int prop_name_counter = 0; prop_name_counter < prop_names.Count; ++prop_name_counter)
							{
								HtmlNode cur_prop_name = prop_names[prop_name_counter];

								string prop_value = Extentions.HtmlDecode(
									cur_prop_name.SelectSingleNode("./following-sibling::span[@class='propDet']").InnerText
								);

								// The match uses the raw label text, so a label with extra
								// whitespace or any unknown label falls to default and throws.
								switch (cur_prop_name.InnerText)
								{
									case "Item number":
										string itemNumber = prop_value;
										break;
									case "Artist's name":
										prop_value = prop_value.Trim();
										string artistsName = prop_value.Trim();
										break;
									case "Item name":
										string itemName = prop_value;
										string itemTitle = prop_value;
										break;
									case "Technique":
										string itemMedium = prop_value;
										break;
									case "Measurements":
										string lotSize = prop_value;
										break;
									case "height":
										string lotHeight = "height: " + prop_value;
										break;

									case "Signed":
										string lotSignature = prop_value;
										break;
									case "Estimate":
										string estimate = prop_value;
										if (!prop_value.StartsWith("$"))
										{
											throw new Exception("check currency.");
										}
										break;
									case "Sold for":
										string priceRealized = prop_value;
										if (!prop_value.StartsWith("$"))
										{
											throw new Exception("check currency.");
										}
										break;
									case "Provenance":
										string provenance = prop_value;
										break;
									case "Exhibitions":
										string exhibitions = prop_value;
										break;
									case "Remarks":
										string remark = prop_value;
										string lotNotes = prop_value;
										string provenance2 = prop_value;
										break;
									case "About The Artist":
										string itemArtistProps = prop_value;
										break;
									case "Literature":
										break;
									default:
										throw new Exception("unhandled lot_prop.");
								}

								// A value with three whitespace characters in a row throws unless
								// its label is About The Artist, Literature or Remarks. For
								// example, "oil   on canvas" under Technique throws, but the same
								// text under Remarks passes.
								if (
										!Regex.IsMatch(cur_prop_name.InnerText, @"About The Artist|Literature|Remarks")
										&&
										Regex.IsMatch(prop_value, @"\s{3}")
									)
								{
									throw new Exception();
								}
							}
						}
					}

				}

			}

			SetStatus(ParseStatus.Success);

		}

		public IEnumerable<ILot> Lots
		{
			// Holds the empty list from the constructor; neither init method adds to it, so
			// HasLots stays false.
			get;
		}
		
		public bool HasLots
		{
			get { return Lots.Count() > 0; }
		}
		

		public int MaxLotsCount
		{
			get;
			set;
		}

		public override bool CanParseThisURL(SiteCrawlParams crawlParam)
		{
			// Always false, so URL matching never selects this parser.
			return false;
		}

		public override string ToolName
		{
			get { return "TestMACrawler Event Crawling New Tool"; }
		}

		public event ErrorEventHandler OnCrawlError;

		#endregion
	}
}
