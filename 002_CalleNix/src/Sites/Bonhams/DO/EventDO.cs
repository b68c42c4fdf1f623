using Newtonsoft.Json.Linq;

namespace CalleNix.Sites.Bonhams.DO
{
    /// <summary>
    /// Mirrors one lot entry of the event JSON, as in the sample below. Property names must match
    /// the JSON keys for default Json.NET binding.
    /// </summary>
    public class LotDO
    {
        /*
        "auction_id" : "18098",
		"high_low_estimates" : {
			"prices" : [
				{
					"high" : 5000000,
					"low" : 3000000,
					"currency" : "USD"
				}
			],
			"currency" : "USD"
		},
		"bidholder_id" : "",
		"bidholder_name" : "",
		"iSaleLotNo" : 64,
		"local_ip_id" : "1",
		"sWebNoHammerPriceComment" : null,
		"sale_type" : "HYBRID",
		"sale_id" : "15006",
		"image" : {
			"url" : "http:\/\/assets.bonhams.com\/asset\/47056051?width=600&crop=1,1,1,0&width=800&q=85&auto=format"
		},
		"iSaleItemNo" : "801",
		"main_currency" : "USD",
		"sTimedAuctionClosing" : "Lots close Wednesday 10 June, 2015 in a staggered schedule starting around 9.30am (PDT)",
		"show_bid_button" : "0",
		"color" : "#cccccc",
		"url" : "\/COLLECTIONS_AUCTIONS\/LOT_DETAIL.asp?iSaleLotNo=5d66h64a28f9c0m7&dtSaleDate=11-JUN-2015",
		"hammer_prices" : {
			"prices" : [
				{
					"value" : "2,260,000",
					"currency" : "USD"
				}
			],
			"currency" : "USD"
		},
		"client_highest_bid" : {
			"prices" : []
		},
        "sDesc" : "PIERRE-AUGUSTE RENOIR (b.1841)\n<i>Le Printemps</i>,  par 1871\nsigned 'Renoir.' (lower right)\noil on canvas\n<div class=\"dimensions\">18 x 13¾ in.; 45.5 x 32.5 cm</div>",
		"lot_id_combined" : "644",
		"sale_status" : "CLOSED",
		"sSaleLotNoA" : "",
		"banners" : {
			"raw" : "",
			"formatted" : ""
		},
		"lAddendum" : false,
		"sLotStatus" : "SOLD",
		"item_flags" : {
			"icons" : [],
			"captions" : []
		},
		"lot_sale_no" : 64,
		"styled_title" : "PIERRE-AUGUSTE RENOIR (b.1841)\nâLe Printempsâ<br /> par 1871"
        */
        public JObject high_low_estimates { get; set; }
        /// <summary>
        /// A JSON number; its decimal string becomes LotNum.
        /// </summary>
        public int iSaleLotNo { get; set; }
        public string iSaleItemNo { get; set; }
        public string sLotStatus { get; set; }
        public JObject image { get; set; }
        public string main_currency { get; set; }
        public string show_bid_button { get; set; }
        public string url { get; set; }
        /// <summary>
        /// Holds a "prices" array of {value, currency}; the first entry is read as the hammer
        /// price.
        /// </summary>
        public JObject hammer_prices { get; set; }
        public JObject client_highest_bid { get; set; }
        public string sDesc { get; set; }
        public string lot_id_combined { get; set; }
        public string sale_status { get; set; }
        public JObject banners { get; set; }
        public JObject item_flags { get; set; }
        public string sSaleLotNoA { get; set; }
        public string styled_title { get; set; }
        public bool lAddendum { get; set; }
    }
    /// <summary>
    /// One page of event JSON. The counts and page number are kept as strings, exactly as received.
    /// </summary>
    public class EventDO
    {
        public string max_lot { get; set; }
        public JObject[] lots { get; set; }
        public string total_lots { get; set; }
        public string page { get; set; }
    }
}
