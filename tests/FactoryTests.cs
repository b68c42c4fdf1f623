/*
 * Checks CalleNixFactory.CreateObject. The same sale URL gives a different parser type for each
 * crawl type, each call gives a new instance, a lot URL gives the lot parser, and a URL that no
 * site claims gives null for both crawl types.
 */
using System;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;

namespace Tests
{
    public class FactoryTests
    {
        static IParser Create(string url, CrawlType type)
        {
            return CalleNixFactory.CreateObject(new SiteCrawlParams { Url = new Uri(url), Type = type });
        }

        [Fact]
        public void A_url_and_crawl_type_give_a_fresh_parser_of_the_site()
        {
            const string sale = "https://www.christies.com/lotfinder/searchresults.aspx?intsaleid=2734";
            var details = Create(sale, CrawlType.Details);
            Assert.IsType<CalleNix.Sites.Christies.ChristiesEvent>(details);
            // Each call gives a new instance, so two crawls of the same URL never share parser
            // state.
            Assert.NotSame(details, Create(sale, CrawlType.Details));
            // The Results parser for this sale is the type in the Auctionata namespace.
            Assert.IsType<CalleNix.Sites.Auctionata.ChristiesResultsEvent>(Create(sale, CrawlType.Results));
            Assert.IsType<CalleNix.Sites.Christies.ChristiesLot>(Create("https://www.christies.com/lotfinder/lot_details.aspx?objectid=5", CrawlType.Details));
        }

        [Fact]
        public void A_url_that_no_site_claims_gives_null()
        {
            Assert.Null(Create("https://example.org/auction/1", CrawlType.Details));
            Assert.Null(Create("https://example.org/auction/1", CrawlType.Results));
        }
    }
}
