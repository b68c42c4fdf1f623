/*
 * Checks a third auction site's parser. It reads a sale and its lots either from HTML pages or,
 * when the URL carries use_graphql=true, from one GraphQL endpoint. The static constructor
 * registers the sale page, the first lot page and two GraphQL answers. Both answers share the
 * endpoint URL and differ only by the request body passed as the third argument, so each query
 * must match what the parser posts. Tests then run catalogue and results crawls and assert on lot
 * URLs, numbers, prices and errors.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class SothebysTests
    {
        const string Sale = "https://www.sothebys.com/en/auctions/2019/test-sale-n01.html";
        const string Lot1 = "https://www.sothebys.com/en/auctions/ecatalogue/2019/test-sale-n01/lot.1.html";
        const string Lot2 = "https://www.sothebys.com/en/auctions/ecatalogue/2019/test-sale-n01/lot.2.html";
        const string GraphQL = "https://www.sothebys.com/graphql";
        /// <summary>
        /// The path variable is the sale URL's path without the host. A different sale needs the
        /// same text with only that path changed.
        /// </summary>
        const string EventQuery = "{\"query\":\"query Auction($path: String!) { auction(path: $path) { lots { url lotNumber realized currency } } }\",\"variables\":{\"path\":\"/en/auctions/2019/test-sale-n01.html\"}}";
        const string LotQuery = "{\"query\":\"query Lot($path: String!) { lot(path: $path) { lotNumber title artist description estimateLow estimateHigh realized currency image } }\",\"variables\":{\"path\":\"/en/auctions/ecatalogue/2019/test-sale-n01/lot.1.html\"}}";

        /// <summary>
        /// Runs once before any test in the class, so every test can rely on these entries; tests
        /// that need other sales add their own.
        /// </summary>
        static SothebysTests()
        {
            Cache.PutPage(Sale, "Sothebys/event.html");
            Cache.PutPage(Lot1, "Sothebys/lot.html");
            Cache.PutPage(GraphQL, "Sothebys/graphql_event.json", EventQuery);
            Cache.PutPage(GraphQL, "Sothebys/graphql_lot.json", LotQuery);
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            Assert.Equal(new[] { Lot1, Lot2 }, ev.Lots.Select(l => l.URL.ToString()));
            Assert.Equal(new[] { "1", "2" }, ev.Lots.Select(l => l.LotNum));
            // Lot 2 is unsold, so its Realized is null; the catalogue event already carries
            // prices.
            Assert.Equal(new[] { "12500", null }, ev.Lots.Select(l => l.Realized));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lot = (ILotDetails)Run(Lot1, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("Jane Doe (1900-1980)", lot.Artist.FullSourceName);
            Assert.Equal("10000-15000", lot.Estimate);
            Assert.Equal("https://www.sothebys.com/images/lot1.jpg", lot.Image);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("50 x 60 cm", lot.Measure);
            Assert.Equal("1950", lot.Created);
        }

        [Fact]
        public void Results_event_gives_its_result_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            Assert.Equal(new[] { Lot1, Lot2 }, ev.Lots.Select(l => l.URL.ToString()));
        }

        [Fact]
        public void Results_lot_gives_its_realized_price()
        {
            var lot = (ILot)Run(Lot1, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("12500", lot.Realized);
            Assert.Equal("USD", lot.Currency);
        }

        [Fact]
        public void With_use_graphql_the_event_and_the_lot_are_read_from_the_endpoint()
        {
            var ev = (IEvent)Run(Sale + "?use_graphql=true", CrawlType.Details);
            Assert.Equal(new[] { "12500", null }, ev.Lots.Select(l => l.Realized));
            // Both lots get USD even though only the first has a price.
            Assert.Equal(new[] { "USD", "USD" }, ev.Lots.Select(l => l.Currency));

            // A lot URL with the flag goes to the lot parsers, not to the event ones listed first.
            var lot = (ILotDetails)Run(Lot1 + "?use_graphql=true", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("50 x 60 cm", lot.Measure);
            var result = (ILot)Run(Lot1 + "?use_graphql=true", CrawlType.Results);
            Assert.Equal("12500", result.Realized);
            Assert.Equal("USD", result.Currency);
        }

        [Fact]
        public void A_result_lot_of_a_graphql_event_reads_through_graphql_on_its_own()
        {
            // Only the GraphQL answers of this sale are cached, not its pages.
            const string lot = "/en/auctions/ecatalogue/2019/graphql-sale-n03/lot.5.html";
            // The event answer lists one lot by relative path and number only, so its price must
            // come from a second query. Both bodies are built from the shared query text with only
            // the sale or lot path swapped, so they match what the parser sends for this sale.
            Cache.Put(GraphQL, "{\"data\":{\"auction\":{\"lots\":[{\"url\":\"" + lot + "\",\"lotNumber\":\"5\"}]}}}",
                EventQuery.Replace("test-sale-n01", "graphql-sale-n03"));
            // realized is a JSON number here, and the lot must turn it into the string "900".
            Cache.Put(GraphQL, "{\"data\":{\"lot\":{\"lotNumber\":\"5\",\"realized\":900,\"currency\":\"USD\"}}}",
                LotQuery.Replace("/en/auctions/ecatalogue/2019/test-sale-n01/lot.1.html", lot));
            var result = ((IEvent)Run("https://www.sothebys.com/en/auctions/2019/graphql-sale-n03.html?use_graphql=true", CrawlType.Results)).Lots.Single();
            ((IParser)result).Init(new SiteCrawlParams { Url = result.URL, Type = CrawlType.Results });
            Assert.Equal(ParseStatus.Success, ((IParser)result).Status);
            Assert.Equal("900", result.Realized);
            Assert.Equal("USD", result.Currency);
        }

        [Fact]
        public void A_page_without_its_lot_elements_is_an_error()
        {
            const string sale = "https://www.sothebys.com/en/auctions/2019/empty-sale-n02.html";
            const string lot = "https://www.sothebys.com/en/auctions/ecatalogue/2019/empty-sale-n02/lot.1.html";
            // A lots container with no lot elements, and a lot page with a title but no number
            // element, must both end in Error.
            Cache.Put(sale, "<html><body><div class=\"lots\"></div></body></html>");
            Cache.Put(lot, "<html><body><h1 class=\"title\">Untitled</h1></body></html>");
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Failed to get lots_el_col");
            var p = Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, p.Status);
            Assert.Contains(p.Errors, e => e.UserMessage == "Failed to get lot_num_el");
        }

        [Fact]
        public void The_results_event_reports_the_event_errors_and_keeps_its_lot_limit()
        {
            const string sale = "https://www.sothebys.com/en/auctions/2019/empty-sale-n04.html";
            Cache.Put(sale, "<html><body><div class=\"lots\"></div></body></html>");
            var ev = Run(sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Failed to get lots_el_col");
            // The Results event passes on the event's errors and leaves Lots empty.
            Assert.Empty(((IEvent)ev).Lots);

            // With a limit of 1, only the first lot URL is returned.
            var limited = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { Lot1 }, limited.Lots.Select(l => l.URL.ToString()));
        }
    }
}
