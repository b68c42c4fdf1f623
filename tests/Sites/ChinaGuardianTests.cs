/*
 * Checks the China Guardian site parser against cached pages. Each test puts pages under the
 * addresses the parser reads, runs it with Run or RunWithMax for a crawl type, and asserts on the
 * parsed event or lot. Catalogue (Details) and Results crawls share the same two listing pages and
 * one lot page, so one set of fixtures proves both paths. The last two tests build small inline
 * listings to show which missing elements become errors, and that a lot limit trims the results
 * event.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class ChinaGuardianTests
    {
        /// <summary>
        /// The listing is cached with "&amp;pagenum=100&amp;page=N" added to this address, so any
        /// fixture for it must carry that exact suffix.
        /// </summary>
        const string Sale = "https://english.cguardian.com/search.php?auctionid=301";
        const string Lot = "https://english.cguardian.com/categories/301-1201.html";

        /// <summary>
        /// Caches both listing pages. The event tests expect lots from page 2 as well, so page 2
        /// must be present before Run.
        /// </summary>
        static void PutSale()
        {
            Cache.PutPage(Sale + "&pagenum=100&page=1", "ChinaGuardian/event.html");
            Cache.PutPage(Sale + "&pagenum=100&page=2", "ChinaGuardian/event_page2.html");
        }

        [Fact]
        public void Catalogue_event_gives_the_lots_of_both_pages()
        {
            PutSale();
            // The three lots of both pages come back in order. The third lot's URL is checked as a
            // full absolute address.
            var lots = ((IEvent)Run(Sale, CrawlType.Details)).Lots.ToList();
            Assert.Equal(new[] { "1201", "1202", "1203" }, lots.Select(l => l.LotNum));
            Assert.Equal(new Uri("https://english.cguardian.com/categories/301-1203.html"), lots[2].URL);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Lot, "ChinaGuardian/lot.html");
            var lot = (ILotDetails)Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("1201", lot.LotNum);
            Assert.Equal("Lin Quanshu", lot.Artist.FullSourceName);
            Assert.Equal("Mountain Pavilion in Autumn", lot.Name);
            Assert.Equal("96 x 45 cm", lot.Measure);
            Assert.Equal("800,000-1,200,000", lot.Estimate);
            Assert.Equal("ink and color on paper", lot.Medium);
            Assert.Equal("https://english.cguardian.com/img/1201.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_the_result_lots()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Results)).Lots.ToList();
            // The second lot has no realized price, so null sits in the middle. The currency is
            // checked on the third lot, which was sold.
            Assert.Equal(new[] { "1,150,000", null, "460,000" }, lots.Select(l => l.Realized));
            Assert.Equal("RMB", lots[2].Currency);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            Cache.PutPage(Lot, "ChinaGuardian/lot.html");
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("1201", lot.LotNum);
            Assert.Equal("1,150,000", lot.Realized);
            Assert.Equal("RMB", lot.Currency);
        }

        [Fact]
        public void A_row_without_its_image_link_and_a_lot_without_its_description_are_errors()
        {
            // This is a filter.php address rather than search.php, yet it takes the same
            // pagenum/page suffix.
            const string sale = "https://english.cguardian.com/filter.php?auctionid=302";
            // Lot 7's row has no tw01_img link and lot 8's row has one. So only lot 8 is kept, and
            // exactly one lot_img error is logged.
            Cache.Put(sale + "&pagenum=100&page=1", "<div class='tw_list01'><div><div id='brief'><a>Lot No. 7</a></div></div>"
                + "<div><div class='tw01_img'><table><tr><td><a href='/categories/302-8.html'></a></td></tr></table></div><div id='brief'><a>Lot No. 8</a></div></div></div>");
            var parser = Run(sale, CrawlType.Details);
            Assert.Equal("8", ((IEvent)parser).Lots.Single().LotNum);
            Assert.Equal("could not get lot_img.", parser.Errors.Single().UserMessage);

            // Lot 8's page has an image but no description element, which turns the whole lot
            // parse into an error.
            Cache.Put("https://english.cguardian.com/categories/302-8.html", "<img class='gallery' src='/img/8.jpg'>");
            parser = Run("https://english.cguardian.com/categories/302-8.html", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, parser.Status);
            Assert.Equal("could not get lot_description_div.", parser.Errors.Single().UserMessage);
        }

        [Fact]
        public void A_page_without_lots_is_an_error_and_the_results_event_keeps_the_sale_errors_and_lot_limit()
        {
            const string empty = "https://english.cguardian.com/search.php?auctionid=303";
            // A list container with no rows in it.
            Cache.Put(empty + "&pagenum=100&page=1", "<div class='tw_list01'></div>");
            // Both crawl types must report the same lot_items error for an empty listing.
            foreach (var type in new[] { CrawlType.Details, CrawlType.Results })
            {
                var ev = Run(empty, type);
                Assert.Equal(ParseStatus.Error, ev.Status);
                Assert.Contains(ev.Errors, e => e.UserMessage == "could not get lot_items.");
            }

            const string sale = "https://english.cguardian.com/filter.php?auctionid=302";
            Cache.Put(sale + "&pagenum=100&page=1", "<div class='tw_list01'><div><div id='brief'><a>Lot No. 7</a></div></div>"
                + "<div><div class='tw01_img'><table><tr><td><a href='/categories/302-8.html'></a></td></tr></table></div><div id='brief'><a>Lot No. 8</a></div></div></div>");
            // The results event passes on the row-level lot_img error raised while reading the
            // listing.
            Assert.Contains(Run(sale, CrawlType.Results).Errors, e => e.UserMessage == "could not get lot_img.");

            PutSale();
            // With a limit of 1, only the first of the three lots, 1201, is returned.
            var limited = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "1201" }, limited.Lots.Select(l => l.LotNum));
        }
    }
}
