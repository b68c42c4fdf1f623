using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Ragoarts
{
    /// <summary>
    /// Reads the first listing page of an auction into RagoartsLot entries, one per lot-set block.
    /// </summary>
    public class RagoartsEvent : ParserBase, IEvent
    {
        private IEnumerable<RagoartsLot> lots;

        internal RagoartsEvent()
            : base()
        {
        }

        #region IEvent members

        public Uri Url { get; set; }

        #endregion

        /// <summary>
        /// Mutates the caller's crawlParam.Url.
        /// </summary>
        internal override void InternalInit( SiteCrawlParams crawlParam )
        {
            // Set the page index of the link to 1.
            // so that it will always try to parse the first page.
            NameValueCollection q = HttpUtility.ParseQueryString(crawlParam.Url.Query);
            // Any page value is overwritten and other query keys stay. "?page=3&sort=a" becomes
            // page=1 with sort=a.
            q["page"] = "1";
            crawlParam.Url = HTTPHelper.set_URL_Query(crawlParam.Url, q);

            // set the url.
            this.Url = crawlParam.Url;

			// get source for event.
            string event_html = HTTPHelper.get_page_html(this.Url);

			// parse all the lots in there.
			HtmlDocument doc = new HtmlDocument();
			doc.LoadHtml( event_html );

            List<RagoartsLot> event_lots
                = new List<RagoartsLot>();

			// the document have all the info? seems so.
			HtmlNodeCollection lot_tables 
				= doc.DocumentNode.SelectNodes(
                    "//div/div[@class='lot-set']"
				);

			// A page without lot-set blocks ends the event like a missing lot info does.
			if ( lot_tables == null )
			{
				SetStatus(
					new ParseExeption(
						ExeptionLevel.Error,
						"Failed to get Lot Elements. Aborting."
					)
				);
				return;
			}

			// for each lot table...
			foreach ( HtmlNode lot in lot_tables )
			{
				// trying to get all the cool informations.
				// 1. URL.
				Uri lot_url = null;
				
				// (just in case)
				string lot_img = null;
				// The image anchor supplies both the lot link and the image.
				HtmlNode lot_img_node = lot.SelectSingleNode( "./div[@class='lot-img']/a" );
				// Without the anchor the lot is still kept, with null URL and image.
				if ( lot_img_node == null )
				{
					SetStatus(
						new ParseExeption(
							ExeptionLevel.Warning,
							"Unable to get Lot Url. Ignoring."
						)
					);
				}
				else
				{
					HtmlAttribute lot_img_attr = lot_img_node.Attributes["href"];
				
					// if the link is missing, abort; if it is invalid, skip.
					if ( lot_img_attr == null )
					{
						// Returning here skips the assignment of lots and the Success status, so
						// every lot gathered so far is dropped.
						SetStatus(
							new ParseExeption(
								ExeptionLevel.Error,
								"Failed to get Lot Url. Aborting."
							)
						);
						// This is serious, lot urls must exist. Abort.
						return;
					}
					else if ( !Uri.TryCreate(
						Url.Scheme + "://" + this.Url.Host + lot_img_attr.Value,
						UriKind.Absolute,
						out lot_url
						)
					)
					{
						SetStatus(
							new ParseExeption(
								ExeptionLevel.Error,
								"Unable to get Lot Uri. Skipping."
							)
						);
						continue;
					}

					// (just in case)
					HtmlNode lot_img_nd = lot_img_node.SelectSingleNode( "img" );
					if ( lot_img_nd == null )
					{
						SetStatus(
							new ParseExeption(
								ExeptionLevel.Warning,
								"Unable to get Lot Image. Ignoring."
							)
						);
					}
					else
					{
						HtmlAttribute lot_img_attrn = lot_img_nd.Attributes["src"];

						if ( lot_img_attrn == null )
						{
							SetStatus(
								new ParseExeption(
									ExeptionLevel.Warning,
									"Unable to get Lot Image Link. Ignoring."
								)
							);
						}
						else
						{
							lot_img = lot_img_attrn.Value;
						}
					}
				}

                // get the lot info element, it must be present.
                HtmlNode lotDetail = lot.SelectSingleNode( "./div[@class='lot-info']" );
				// Like a missing href, this ends the whole event without assigning lots.
				if ( lotDetail == null )
				{
					SetStatus(
						new ParseExeption(
							ExeptionLevel.Error,
							"Failed to get Lot Info Element. Aborting."
						)
					);
					// This is serious, lot info must exist. Abort.
					return;
				}

				// get lot num
				HtmlNode lotNumNode = lotDetail.SelectSingleNode( "./p[@class='lot-number']" );
				if ( lotNumNode == null )
				{
					SetStatus(
						new ParseExeption(
							ExeptionLevel.Error,
							"Failed to get Lot Number Element. Aborting."
						)
					);
					// This is serious, lot numbers must exist. Abort.
					return;
				}
                // The raw inner text is used untrimmed.
                string lot_num = lotNumNode.InnerText;

                // get price realized
                string price_realized = null;
				bool skip_this_lot = false;
                
				HtmlNode realizedNode = lotDetail.SelectSingleNode( "./p[@class='lot-detail']" );
				if ( realizedNode == null )
				{
					SetStatus(
						new ParseExeption(
							ExeptionLevel.Warning,
							"Unable to get Lot Details Element. Ignoring."
						)
					);
				}
				else
				{
					// a RAGO Arts website exploit. ignore these lots, they have no relavence to the 
					// results.
					string detail_string = realizedNode.InnerHtml;
					// Splits into trimmed, non-empty lines. "\n Sale Price: $1,000\n\tNO LOT"
					// gives ["Sale Price: $1,000", "NO LOT"].
					List<string> detail_lines = (from s in Regex.Split(detail_string, @"\r|\n|\t") select s.Trim()).Where( (s) => s != "" ).ToList();
 
					foreach ( string s in detail_lines )
					{
						// empty lot, skip it.
						if ( s == "NO LOT" )
						{
							SetStatus( new ParseExeption( ExeptionLevel.Warning, "Lot: " + lot_num + " is empty. Skipping." ) );
							// Scanning continues after the skip flag is set. The lot is dropped
							// whatever else the lines hold.
							skip_this_lot = true;
						}
						else
						{
							Match realized_match = Regex.Match(
								s,
								@"^\s*Sale Price:\s+(?<price>.+)$"
							);
							
							if ( realized_match.Success && price_realized == null )
							{
								// The first Sale Price line wins. "Sale Price:  $1,200" gives
								// "$1,200". At least one space must follow the colon.
								price_realized = realized_match.Groups["price"].Value.Trim();
							}
						}
					}
                }

				if ( skip_this_lot ) continue;

                RagoartsLot evt_lot = new RagoartsLot( 
                    lot_num, 
                    lot_url, 
                    lot_img,
                    price_realized
                );

                event_lots.Add(evt_lot);

                // MaxLotsCount 0 means no limit. Only kept lots count toward it.
                if ( MaxLotsCount != 0 && event_lots.Count >= MaxLotsCount )
                    break;
			}

            // Reached only after every block is read; an early return leaves lots null.
            lots = event_lots;
            SetStatus( ParseStatus.Success );
		}

        public IEnumerable<ILot> Lots
        { 
            get
            {
                return from lot in lots select (ILot)lot; 
            }
        }

        public bool HasLots
        {
            get
            {
                return Lots.Count() > 0;
            }
        }

        public int MaxLotsCount { get; set; }

        public override bool CanParseThisURL(SiteCrawlParams crawlParam)
        {
            return crawlParam.Type == CrawlType.Details && RagoartsHelper.IsRagoartsEventPage(crawlParam);
        }

        public override string ToolName
        {
            get { return "Ragoarts Event Crawling New Tool"; }
        }

        public event Events.ErrorEventHandler OnCrawlError;
    }
}
