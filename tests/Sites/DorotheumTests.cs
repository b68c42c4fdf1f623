/*
 * Checks the Dorotheum parser. The event takes its numeric id from the start of the sale slug, for
 * example 12345 from 12345-old-masters. It then asks a JSON endpoint for the lot list in pages of
 * 1000, and the "result" field holds the list HTML. Lot pages are plain HTML. Tests cover both
 * crawl types, moving on past a full page, the abort when no id can be read, and a lot without an
 * image that still succeeds.
 */
using System;
using System.Linq;
using System.Text;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class DorotheumTests
    {
        const string Sale = "https://www.dorotheum.com/en/kataloge/list-lots/12345-old-masters/";
        const string Lot = "https://www.dorotheum.com/en/kataloge/list-lots-detail/auktion/12345-old-masters/lot/101/";

        /// <summary>
        /// The address of a page of the lot list that the event asks for, 1000 lots a page.
        /// </summary>
        static string ListPage(string auction_id, int page)
        {
            // listLotsEidParams is URL-encoded: %26 is "&" and %3D is "=", giving
            // &auctionID={id}&id=211. count=1000 fixes the page size that the paging test depends
            // on.
            return "https://www.dorotheum.com/index.php?eID=loadlots&listLotsEidParams=%26auctionID%3D" + auction_id
                + "%26id%3D211&count=1000&mode=desktop&plugin=onlinekatalog&L=1&currentPage=" + page;
        }

        static ILot[] EventLots(CrawlType type)
        {
            // Only page 1 is cached and the event still succeeds, so a first page holding two lots
            // ends the paging.
            Cache.PutPage(ListPage("12345", 1), "Dorotheum/lots.json");
            var ev = Run(Sale, type);
            Assert.Equal(ParseStatus.Success, ev.Status);
            return ((IEvent)ev).Lots.ToArray();
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var lots = EventLots(CrawlType.Details);
            Assert.Equal(new[] { "101", "102" }, lots.Select(l => l.LotNum));
            Assert.Equal(new Uri(Lot), lots[0].URL);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Lot, "Dorotheum/lot.html");
            var parser = Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("101", lot.LotNum);
            Assert.Equal("Mara Quell (Graz 1880 - 1950 Vienna)", lot.Artist.FullSourceName);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("1921", lot.Created);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("60 x 80 cm", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("10,000-15,000", lot.Estimate);
            Assert.Equal("https://www.dorotheum.com/img/101.jpg", lot.Image);
            Assert.Equal("Private collection, Vienna", lot.Provenance);
            Assert.Equal("Small Hall, Graz, 1950", lot.ExhibitionHistory);
            Assert.Equal("A fine example.", lot.CatalogueNotes);
        }

        [Fact]
        public void Results_event_gives_the_realized_prices()
        {
            var lots = EventLots(CrawlType.Results);
            Assert.Equal(new[] { "101", "102" }, lots.Select(l => l.LotNum));
            Assert.Equal("12,000", lots[0].Realized);
            Assert.Equal("EUR", lots[0].Currency);
            // Lot 102 has no realized price.
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Results_lot_gives_its_realized_price()
        {
            Cache.PutPage(Lot, "Dorotheum/lot.html");
            var lot = Run(Lot, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, lot.Status);
            Assert.Equal("101", ((ILot)lot).LotNum);
            Assert.Equal("12,000", ((ILot)lot).Realized);
            Assert.Equal("EUR", ((ILot)lot).Currency);
        }

        [Fact]
        public void A_full_page_of_lots_is_followed_by_the_next()
        {
            var page = new StringBuilder();
            // Exactly 1000 items fill page 1, which makes the event read page 2. Page 2 holds one
            // more lot, so 1000 + 1 = 1001.
            for (int i = 1; i <= 1000; i++)
                page.Append("<div class=\\\"lot-list-item\\\"><a class=\\\"linkToDetail\\\" href=\\\"https://www.dorotheum.com/en/kataloge/list-lots-detail/auktion/54321-toys/lot/")
                    .Append(i).Append("/\\\"></a><div class=\\\"headline h2\\\">Lot ").Append(i).Append("</div></div>");
            Cache.Put(ListPage("54321", 1), "{\"result\":\"" + page + "\"}");
            Cache.Put(ListPage("54321", 2), "{\"result\":\"<div class=\\\"lot-list-item\\\"><a class=\\\"linkToDetail\\\" href=\\\"https://www.dorotheum.com/en/kataloge/list-lots-detail/auktion/54321-toys/lot/1001/\\\"></a><div class=\\\"headline h2\\\">Lot 1001</div></div>\"}");
            var lots = ((IEvent)Run("https://www.dorotheum.com/en/kataloge/list-lots/54321-toys/", CrawlType.Details)).Lots.ToArray();
            Assert.Equal(1001, lots.Length);
            Assert.Equal("1001", lots.Last().LotNum);
        }

        [Fact]
        public void Missing_event_id_or_lot_number_is_an_error()
        {
            // The slug has no leading number, so no id can be read. Nothing is cached for this
            // address, and the single error is the abort.
            var ev = Run("https://www.dorotheum.com/en/kataloge/list-lots/old-masters/", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Equal("Could not read the event id. Aborting.", ev.Errors.Single().UserMessage);

            const string lot = "https://www.dorotheum.com/en/kataloge/list-lots-detail/auktion/12345-old-masters/lot/103/";
            // The h2 reads "Lot 103", not the "Lot No." form that the image test below uses, and
            // the lot aborts.
            Cache.Put(lot, "<h2 class='title'>Lot 103</h2>");
            var res = Run(lot, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, res.Status);
            Assert.Equal("Lot No Not Found. Aborting.", res.Errors.Single().UserMessage);
        }

        [Fact]
        public void A_lot_page_without_any_image_warns_and_goes_on()
        {
            const string lot = "https://www.dorotheum.com/en/kataloge/list-lots-detail/auktion/12345-old-masters/lot/104/";
            // The detail-images div is empty, which only warns. The anhang span holds the
            // provenance between "Provenance:" and the blank line before "Literature:".
            Cache.Put(lot, "<h2 class=\"title\">Lot No. 104</h2><h1 class=\"titleDisplay1\">Mara Quell</h1>"
                + "<div><div class=\"detail-images\"></div><p>Dunes<br>oil on canvas</p></div>"
                + "<span class=\"anhang\">Provenance:<br>Private collection, Vienna<br><br>Literature:</span>");
            var parser = Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            Assert.Contains(parser.Errors, e => e.UserMessage == "Failed to Get Image.");
            Assert.Null(((ILotDetails)parser).Image);
            Assert.Equal("Private collection, Vienna", ((ILotDetails)parser).Provenance);
        }

        [Fact]
        public void Results_event_reports_the_sale_error_and_passes_on_the_lot_limit()
        {
            var ev = Run("https://www.dorotheum.com/en/kataloge/list-lots/old-masters/", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not read the event id. Aborting.");

            Cache.PutPage(ListPage("12345", 1), "Dorotheum/lots.json");
            // A limit of 1 returns lot 101 only.
            var limited = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "101" }, limited.Lots.Select(l => l.LotNum));
        }
    }
}
