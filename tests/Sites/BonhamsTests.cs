/*
 * Checks the site's parser on a sale URL, which is read through a paged JSON lot feed, and on lot
 * pages, for both crawls. The static constructor caches two feed pages and the first lot page of
 * sale 25001. Other tests cache HTML for further lots, or a second sale whose feed is short. The
 * event reads feed pages in turn and checks the lots it got against the feed's total_lots. Lot
 * pages are read from their lotNo, LotName, LotDesc and footnote elements.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class BonhamsTests
    {
        const string Sale = "https://www.bonhams.com/auctions/25001/";
        const string Lot1 = Sale + "lot/1/";

        /// <summary>
        /// The sale's lot feed page that the event reads.
        /// </summary>
        static string Feed(int sale, int page)
        {
            // The http scheme and the order of the query parameters are part of the key. The
            // parser has to request this same string, 50 lots per page, with pages counted from 1.
            return "http://www.bonhams.com/api/v1/lots/" + sale + "/?category=list&length=50&minimal=false&page=" + page + "&sort_type=lot_number_asc";
        }

        static BonhamsTests()
        {
            Cache.PutPage(Feed(25001, 1), "Bonhams/lots_page1.json");
            Cache.PutPage(Feed(25001, 2), "Bonhams/lots_page2.json");
            Cache.PutPage(Lot1, "Bonhams/lot.html");
        }

        [Fact]
        public void Catalogue_event_gives_its_lots_from_every_page()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            // Lots from both feed pages are joined in lot-number order as absolute lot URLs.
            Assert.Equal(new[] { Lot1, Sale + "lot/2/", Sale + "lot/3/" }, ev.Lots.Select(l => l.URL.ToString()));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lot = (ILotDetails)Run(Lot1, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("MARTA VELLEN (born 1931)", lot.Artist.FullSourceName);
            Assert.Equal("Evening Tide", lot.Name);
            Assert.Equal("10,000 - 15,000", lot.Estimate);
            Assert.Equal("oil on canvas", lot.Medium);
            // The measure keeps the page's trailing period, and the image URL keeps its width
            // query.
            Assert.Equal("61 x 76 cm.", lot.Measure);
            Assert.Equal("1968", lot.Created);
            Assert.True(lot.Signed);
            Assert.Equal("The artist's studio", lot.Provenance);
            Assert.Equal("https://img.bonhams.test/a/1.jpg?width=600", lot.Image);
        }

        [Fact]
        public void Results_event_gives_its_result_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            Assert.Equal(new[] { "1", "2", "3" }, ev.Lots.Select(l => l.LotNum));
            // Only lot 1 has a price in the feed, so the others give null for both price and
            // currency.
            Assert.Equal(new[] { "12,500", null, null }, ev.Lots.Select(l => l.Realized));
            Assert.Equal(new[] { "USD", null, null }, ev.Lots.Select(l => l.Currency));
        }

        [Fact]
        public void Results_lot_gives_its_realized_price()
        {
            var lot = (ILot)Run(Lot1, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("12,500", lot.Realized);
            Assert.Equal("USD", lot.Currency);
        }

        [Fact]
        public void A_withdrawn_lot_is_reported_as_withdrawn()
        {
            Cache.Put(Sale + "lot/2/", "<div class=\"lotNo\">Lot 2</div><div class=\"lot_caption_status\">Withdrawn</div>"
                + "<div class=\"LotName\">A. POTTER</div><div class=\"LotDesc\">Blue Vase</div>");
            // From the feed ("Lot withdrawn" title) and from the page's caption.
            var from_event = (IParser)((IEvent)Run(Sale, CrawlType.Details)).Lots.ElementAt(1);
            // Init reads the page cached above for the same URL, and withdrawn must still hold
            // after it.
            from_event.Init(new SiteCrawlParams { Url = new Uri(Sale + "lot/2/"), Type = CrawlType.Details });
            Assert.True(((ILot)from_event).IsWithdrawn);
            // A results crawl of the page alone finds the withdrawn status in its caption.
            Assert.True(((ILot)Run(Sale + "lot/2/", CrawlType.Results)).IsWithdrawn);
        }

        [Fact]
        public void Missing_lots_or_elements_are_errors()
        {
            // The feed says two lots but its second page is empty.
            Cache.Put(Feed(25002, 1), "{\"total_lots\":\"2\",\"lots\":[{\"iSaleLotNo\":1,\"url\":\"/auctions/25002/lot/1/\"}]}");
            // The first page gives one of two lots, so page 2 is requested. Its empty list leaves
            // the count at 1, and the total check fails.
            Cache.Put(Feed(25002, 2), "{\"total_lots\":\"2\",\"lots\":[]}");
            var ev = Run("https://www.bonhams.com/auctions/25002", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "total_lots != n_lots");

            const string lot = "https://www.bonhams.com/auctions/25002/lot/1/";
            // The page lacks the lotNo element, so the lot aborts even though a description is
            // present.
            Cache.Put(lot, "<html><body><div class=\"LotDesc\">Blue Vase</div></body></html>");
            var p = Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, p.Status);
            Assert.Contains(p.Errors, e => e.UserMessage == "Failed to get lotNo element. Aborting.");
        }

        [Fact]
        public void A_nationality_line_joins_the_artist_and_leaves_the_title_and_footnote_lines()
        {
            // The first description line is a nationality, so it is joined to LotName with a
            // comma. The next lines become the title and the medium. Provenance spans are joined
            // by newlines, with the trailing breaks dropped.
            Cache.Put(Sale + "lot/4/", "<div class=\"lotNo\">Lot 4</div><div class=\"LotName\">MARTA VELLEN</div>"
                + "<div class=\"LotDesc\">American<br>Evening Tide<br>oil on canvas</div>"
                + "<ul id=\"footnotes_list\"><li><b>Provenance:</b><br>\n<span>Collection A</span><br>\n<span>Collection B</span><br><br></li></ul>");
            var lot = (ILotDetails)Run(Sale + "lot/4/", CrawlType.Details);
            Assert.Equal("MARTA VELLEN, American", lot.Artist.FullSourceName);
            Assert.Equal("Evening Tide", lot.Name);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("Collection A\nCollection B", lot.Provenance);

            // Without a LotName there is nothing to join the nationality to, so Artist is null.
            // The nationality line is still not taken as the title.
            Cache.Put(Sale + "lot/5/", "<div class=\"lotNo\">Lot 5</div><div class=\"LotDesc\">American<br>Evening Tide</div>");
            lot = (ILotDetails)Run(Sale + "lot/5/", CrawlType.Details);
            Assert.Null(lot.Artist);
            Assert.Equal("Evening Tide", lot.Name);
        }

        [Fact]
        public void Results_event_reports_the_sale_error()
        {
            Cache.Put(Feed(25002, 1), "{\"total_lots\":\"2\",\"lots\":[{\"iSaleLotNo\":1,\"url\":\"/auctions/25002/lot/1/\"}]}");
            Cache.Put(Feed(25002, 2), "{\"total_lots\":\"2\",\"lots\":[]}");
            // The same short feed in a results crawl fails with the same count error.
            var ev = Run("https://www.bonhams.com/auctions/25002", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "total_lots != n_lots");
        }
    }
}
