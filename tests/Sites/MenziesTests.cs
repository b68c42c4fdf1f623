/*
 * Tests the Menzies parsers. The event requests the sale URL with ?all=1 and reads a grid of
 * cells, each holding a lot number, an artist and a title link. When a pager-last link is present,
 * it reads the following pages up to the page that link names. Listing cells carry the realized
 * price in both crawl types. Cell builds a synthetic grid cell for the paging and warning tests.
 * Lot tests use the stored lot page, or a copy of it with the lot number removed.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class MenziesTests
    {
        const string Host = "https://www.menziesartbrands.com";

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            // The event requests the sale URL with ?all=1 added, so the fixture is stored under
            // that URL.
            Cache.PutPage(Host + "/catelogue-details/sale-101?all=1", "Menzies/event.html");
            var ev = (IEvent)Run(Host + "/catelogue-details/sale-101", CrawlType.Details);
            var lots = ev.Lots.ToList();
            Assert.Equal(2, lots.Count);
            Assert.Equal(Host + "/items/harbour-at-dusk", lots[0].URL.ToString());
            Assert.Equal("12", lots[0].LotNum);
            // The price and currency come from the listing, even in a Details crawl.
            Assert.Equal("$12,500", lots[0].Realized);
            Assert.Equal("$", lots[0].Currency);
            Assert.Equal("13A", lots[1].LotNum);
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Host + "/items/harbour-at-dusk", "Menzies/lot.html");
            var lot = (ILotDetails)Run(Host + "/items/harbour-at-dusk", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("Mara Quell", lot.Artist.FullSourceName);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("1925", lot.Created);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("60 x 90 cm", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("Estate of the artist", lot.Provenance);
            Assert.Equal("$10,000 - $15,000", lot.Estimate);
            Assert.Equal("$12,500", lot.Realized);
            Assert.Equal("https://img.example/harbour.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_result_lots()
        {
            Cache.PutPage(Host + "/catelogue-details/sale-101?all=1", "Menzies/event.html");
            var ev = (IEvent)Run(Host + "/catelogue-details/sale-101", CrawlType.Results);
            Assert.Equal(new[] { "12", "13A" }, ev.Lots.Select(l => l.LotNum));
            Assert.Equal("$12,500", ev.Lots.First().Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            Cache.PutPage(Host + "/items/harbour-at-dusk", "Menzies/lot.html");
            var lot = (ILot)Run(Host + "/items/harbour-at-dusk", CrawlType.Results);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("$12,500", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        /// <summary>
        /// Builds one grid cell with the lot number, an optional artist link and a title link to
        /// /items/lot-{lot}. For example, Cell("3", null) leaves out the artist block entirely.
        /// </summary>
        static string Cell(string lot, string artist)
        {
            return "<div class=\"grid views-col col-1\"><div>"
                + "<div class=\"views-field views-field-field-external-lot-number\"><div class=\"field-content\">Lot " + lot + "</div></div>"
                + (artist == null ? "" : "<div class=\"views-field views-field-field-artistname\"><a>" + artist + "</a></div>")
                + "<div><div class=\"artwork-title\"><a href=\"/items/lot-" + lot + "\">Untitled</a></div></div></div></div>";
        }

        [Fact]
        public void A_sale_is_read_up_to_the_last_pager_page()
        {
            // The pager-last link names page=2, and its &amp; is the HTML form of &. The event
            // then reads ?all=1&page=2.
            Cache.Put(Host + "/catelogue-details/sale-202?all=1",
                Cell("1", "Ida Berg") + "<li class=\"pager-last\"><a href=\"/catelogue-details/sale-202?all=1&amp;page=2\">last</a></li>");
            Cache.Put(Host + "/catelogue-details/sale-202?all=1&page=2", Cell("2", "Ida Berg") + Cell("3", null));
            var ev = (IEvent)Run(Host + "/catelogue-details/sale-202", CrawlType.Details);
            // Lot 3 on page two has no artist, so only lots 1 and 2 are kept.
            Assert.Equal(new[] { "1", "2" }, ev.Lots.Select(l => l.LotNum));
            Assert.Equal(Host + "/items/lot-2", ev.Lots.Last().URL.ToString());
            // A cell without its artist is left out with a warning.
            Assert.Contains(((IParser)ev).Errors, e => e.Level == ExeptionLevel.Warning && e.UserMessage == "Artist element not found. ignoring Lot.");
        }

        [Fact]
        public void A_lot_page_without_its_details_reports_an_error()
        {
            Cache.Put(Host + "/items/empty", "<html><body></body></html>");
            var lot = Run(Host + "/items/empty", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, lot.Status);
            // Without the details block, the parse stops with this exact message.
            Assert.Contains(lot.Errors, e => e.UserMessage == "Failed to get lot_details_el");
        }
    

        [Fact]
        public void A_one_page_listing_has_no_pager_and_MaxLotsCount_ends_the_paging()
        {
            // With no pager, only the ?all=1 page is read, and both of its cells become lots.
            Cache.Put(Host + "/catelogue-details/sale-303?all=1", Cell("1", "Ida Berg") + Cell("2", "Ida Berg"));
            Assert.Equal(new[] { "1", "2" }, ((IEvent)Run(Host + "/catelogue-details/sale-303", CrawlType.Details)).Lots.Select(l => l.LotNum));

            Cache.Put(Host + "/catelogue-details/sale-505?all=1",
                Cell("1", "Ida Berg") + "<li class=\"pager-last\"><a href=\"/catelogue-details/sale-505?all=1&amp;page=2\">last</a></li>");
            Cache.Put(Host + "/catelogue-details/sale-505?all=1&page=2", Cell("2", "Ida Berg"));
            foreach (CrawlType type in new[] { CrawlType.Details, CrawlType.Results })
            {
                // With a maximum of 1, the first page's single lot ends the crawl before page two,
                // in both crawl types.
                var ev = RunWithMax(Host + "/catelogue-details/sale-505", type, 1);
                Assert.Equal(new[] { "1" }, ev.Lots.Select(l => l.LotNum));
            }
        }

        [Fact]
        public void Results_event_hands_on_the_error_of_a_listing_without_lots()
        {
            // A pager with no grid: the Results event passes on the listing error, which names
            // page 1.
            Cache.Put(Host + "/catelogue-details/sale-404?all=1", "<ul class=\"pager\"><li class=\"pager-item\">1</li></ul>");
            var ev = Run(Host + "/catelogue-details/sale-404", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Failed to get lots_el_col on page = 1");
        }

        [Fact]
        public void A_lot_page_without_its_lot_number_still_gives_its_fields()
        {
            string page = System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pages", "Menzies", "lot.html"));
            // Removing the lot number element from the stored lot page leaves every other field in
            // place.
            Cache.Put(Host + "/items/no-number", page.Replace("<div class=\"field-content\">Lot 12</div>", ""));
            var lot = (ILotDetails)Run(Host + "/items/no-number", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            // A missing lot number is recorded in Errors but does not change the status from
            // Success.
            Assert.Contains(((IParser)lot).Errors, e => e.UserMessage == "Failed to get lot_n_el");
            Assert.Null(lot.LotNum);
            Assert.Equal("Mara Quell", lot.Artist.FullSourceName);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("60 x 90 cm", lot.Measure);
            Assert.True(lot.Signed);
        }
    }
}
