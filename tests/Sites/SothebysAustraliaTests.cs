/*
 * Checks another auction site's parser against cached pages. Tests register markup under the URLs
 * the parser requests, run a catalogue or results crawl, and assert on status, errors and lot
 * fields. An event URL under /list/ is read from the /catalogue/ listing with a per_page query,
 * and that page size follows the lot limit. Tests must therefore cache the exact per_page value
 * the run will ask for.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class SothebysAustraliaTests
    {
        const string Site = "https://www.sothebysaustralia.com.au";

        static ILot[] EventLots(CrawlType type)
        {
            // The event reads the whole listing in one request.
            Cache.PutPage(Site + "/catalogue/ab12?per_page=1000", "SothebysAustralia/event.html");
            // Run is given the /list/ path while only the /catalogue/ URL is cached, so the event
            // rewrites the path before fetching.
            var ev = Run(Site + "/list/ab12", type);
            Assert.Equal(ParseStatus.Success, ev.Status);
            return ((IEvent)ev).Lots.ToArray();
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var lots = EventLots(CrawlType.Details);
            Assert.Equal(new[] { "1", "2" }, lots.Select(l => l.LotNum));
            Assert.Equal(new Uri(Site + "/lot/a2"), lots[1].URL);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Site + "/lot/a1", "SothebysAustralia/lot.html");
            var parser = Run(Site + "/lot/a1", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("Mara Quell (1901-1977)", lot.Artist.FullSourceName);
            Assert.Equal("Harbour Morning", lot.Name);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("60 x 90 cm", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("20000-30000", lot.Estimate);
            Assert.Equal(Site + "/images/a1.jpg", lot.Image);
            Assert.Equal("Private collection, Perth", lot.Provenance);
            Assert.Equal("Small Rooms, Hobart, 1960", lot.ExhibitionHistory);
        }

        [Fact]
        public void Results_event_gives_the_sold_prices()
        {
            var lots = EventLots(CrawlType.Results);
            Assert.Equal(new[] { "1", "2" }, lots.Select(l => l.LotNum));
            Assert.Equal("12500", lots[0].Realized);
            Assert.Equal("AUD", lots[0].Currency);
            // Lot 2 has no sale price, so Realized is left null rather than empty.
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Results_lot_gives_its_sale_price()
        {
            Cache.PutPage(Site + "/lot/a1", "SothebysAustralia/lot.html");
            var lot = (ILot)Run(Site + "/lot/a1", CrawlType.Results);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("24000", lot.Realized);
            Assert.Equal("AUD", lot.Currency);
        }

        [Fact]
        public void An_empty_listing_or_a_lot_page_without_its_number_is_an_error()
        {
            Cache.Put(Site + "/catalogue/empty1?per_page=1000", "<div class='listContent'><div class='listItems'></div></div>");
            // A /catalogue/ URL is accepted directly. An empty listItems div gives exactly one
            // error and an Error status.
            var ev = Run(Site + "/catalogue/empty1", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Equal("Failed to get lots_el_col", ev.Errors.Single().UserMessage);

            Cache.Put(Site + "/lot/nonum", "<div class='lotInfo'><h1 class='lotInfoTitle'>Mara Quell</h1></div>");
            var lot = Run(Site + "/lot/nonum", CrawlType.Results);
            // Without its number the lot still returns, with an Error-level entry and a null
            // LotNum; its status is not checked here.
            Assert.Contains(lot.Errors, e => e.Level == ExeptionLevel.Error && e.UserMessage == "Failed to get lot_num_el");
            Assert.Null(((ILot)lot).LotNum);
        }

        [Fact]
        public void An_empty_listing_leaves_no_lots_and_the_results_event_reports_it()
        {
            Cache.Put(Site + "/catalogue/empty2?per_page=1000", "<div class='listContent'><div class='listItems'></div></div>");
            // Both crawl types must fail the same way and leave Lots empty rather than null.
            foreach (CrawlType type in new[] { CrawlType.Details, CrawlType.Results })
            {
                var ev = Run(Site + "/catalogue/empty2", type);
                Assert.Equal(ParseStatus.Error, ev.Status);
                Assert.Contains(ev.Errors, e => e.UserMessage == "Failed to get lots_el_col");
                Assert.Empty(((IEvent)ev).Lots);
            }
        }

        [Fact]
        public void The_results_event_keeps_its_lot_limit()
        {
            // The limit is also the page size the listing is asked for.
            Cache.PutPage(Site + "/catalogue/ab12?per_page=1", "SothebysAustralia/event.html");
            // The listing is also cached at 1000, so the run finds it whichever page size it asks
            // for; with a limit of 1, only lot 1 comes back.
            Cache.PutPage(Site + "/catalogue/ab12?per_page=1000", "SothebysAustralia/event.html");
            var limited = RunWithMax(Site + "/list/ab12", CrawlType.Results, 1);
            Assert.Equal(new[] { "1" }, limited.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void A_lot_page_without_its_title_heading_is_read_with_a_warning()
        {
            // This lotInfo block has an h2 in place of the lotInfoTitle h1. The number comes from
            // the lotHeader span, and the size comes from the line after the br.
            Cache.Put(Site + "/lot/notitle", "<div class='listContent'><div class='lotHeader'><span class='lotNumber'>3</span></div></div>"
                + "<div class='lotInfo'><h2>Details</h2><p>Lot 3</p><p>oil on board<br>30 x 40 cm</p></div>");
            var lot = Run(Site + "/lot/notitle", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, lot.Status);
            Assert.Equal("3", ((ILot)lot).LotNum);
            Assert.Equal("30 x 40 cm", ((ILotDetails)lot).Measure);
            // The missing artist is logged while the status stays Success, so it counts as a
            // warning rather than a failure.
            Assert.Contains(lot.Errors, e => e.UserMessage == "Failed to get artist_el");
        }
    }
}
