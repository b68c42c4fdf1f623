/*
 * Checks the site's parser on a paged sale and its lot pages, for both crawls. PutSale caches two
 * sale pages, two lot pages and a lot page without an estimate. In a details crawl the event gives
 * filled lots and keeps only those with an estimate. In a results crawl it gives
 * CatawikiResultsLot objects that are read one by one. A sale page with no lot links is an error
 * for both crawls.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using CalleNix.Sites.Catawiki;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class CatawikiTests
    {
        const string Host = "https://auction.catawiki.com";
        const string Sale = Host + "/kunst/1234-spring-sale";
        const string Lot = Host + "/kavels/5551-blue-field";

        static void PutSale()
        {
            Cache.PutPage(Sale, "Catawiki/event1.html");
            Cache.PutPage(Sale + "?page=2", "Catawiki/event2.html");
            Cache.PutPage(Lot, "Catawiki/lot.html");
            Cache.PutPage(Host + "/kavels/5552-red-boat", "Catawiki/lot2.html");
            // Without an estimate the lot is left out of the sale.
            Cache.Put(Host + "/kavels/5554-no-estimate", "<html><body><div class=\"cw-lot-reference\">Lot reference 5554</div>"
                + "<a class=\"cw-image-big-link\" href=\"https://images.catawiki.com/5554.jpg\"></a></body></html>");
        }

        [Fact]
        public void Catalogue_event_gives_the_lots_of_every_page_that_have_an_estimate()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Details)).Lots.Cast<ILotDetails>().ToList();
            // The lot without an estimate is dropped, and the order follows the sale pages.
            Assert.Equal(new[] { Lot, Host + "/kavels/5552-red-boat" }, lots.Select(l => l.URL.ToString()));
            Assert.Equal(new[] { "5551", "5552" }, lots.Select(l => l.LotNum));
            Assert.Equal(new[] { "Blue Field", "Red Boat" }, lots.Select(l => l.Name));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Lot, "Catawiki/lot.html");
            var parser = Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("5551", lot.LotNum);
            Assert.Equal("Mara Velde", lot.Artist.FullSourceName);
            Assert.Equal("Blue Field", lot.Name);
            Assert.Equal("Acrylic on canvas", lot.Medium);
            Assert.True(lot.Signed);
            Assert.Equal("50 x 40 cm.", lot.Measure);
            Assert.Equal("2011", lot.Created);
            Assert.Equal("1,000 - 1,500", lot.Estimate);
            // The currency keeps the trailing space from the page text.
            Assert.Equal("€ ", lot.Currency);
            Assert.Equal("https://images.catawiki.com/5551.jpg", lot.Image);
            // The heading and the body text are joined by a blank line with CRLF line ends.
            Assert.Equal("Mara Velde - Blue Field\r\n\r\nA calm field in blue.", lot.Description);
        }

        [Fact]
        public void Results_event_gives_the_lots_to_read_one_by_one()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Results)).Lots.ToList();
            // Results lots come as their own type rather than filled lots, and their prices are
            // read only later.
            Assert.All(lots, l => Assert.IsType<CatawikiResultsLot>(l));
            Assert.Equal(new[] { Lot, Host + "/kavels/5552-red-boat" }, lots.Select(l => l.URL.ToString()));
        }

        [Fact]
        public void Results_lot_gives_its_winning_bid()
        {
            Cache.PutPage(Lot, "Catawiki/lot.html");
            Cache.PutPage(Host + "/kavels/5552-red-boat", "Catawiki/lot2.html");
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("5551", lot.LotNum);
            // The winning bid keeps its separator. The second lot has no bid, so its Realized is
            // null.
            Assert.Equal("1,200", lot.Realized);
            Assert.Equal("€ ", lot.Currency);
            Assert.Null(((ILot)Run(Host + "/kavels/5552-red-boat", CrawlType.Results)).Realized);
        }

        [Fact]
        public void A_results_lot_without_an_estimate_is_an_error_without_values()
        {
            PutSale();
            var lot = Run(Host + "/kavels/5554-no-estimate", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, lot.Status);
            // Compared with the public constant on CatawikiLot, so the test follows its text. The
            // failed lot gives no number.
            Assert.Contains(lot.Errors, e => e.UserMessage == CatawikiLot.no_estimate_message);
            Assert.Null(((ILot)lot).LotNum);
        }

        [Fact]
        public void A_sale_page_without_lot_links_is_an_error_for_both_crawls()
        {
            const string sale = Host + "/kunst/1235-empty-sale";
            Cache.Put(sale, "<html><body><p>No lots</p></body></html>");
            // Both crawl types search the sale page for lot links and fail with the same message.
            foreach (var type in new[] { CrawlType.Details, CrawlType.Results })
            {
                var ev = Run(sale, type);
                Assert.Equal(ParseStatus.Error, ev.Status);
                Assert.Contains(ev.Errors, e => e.UserMessage == "Could not retrieve more_As. Aborting.");
            }
        }
    }
}
