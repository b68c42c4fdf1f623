/*
 * Checks the site's parser on a sale URL and on catalogue URLs whose #large/ fragment names one
 * lot, for both details and results crawls. PutSale caches the catalogue page and the JSON of its
 * lots. The JSON's auctionId differs from the catalogue's own number, so the parser has to read it
 * from the catalogue page. A page without it gives the id error.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class ArtAndObjectTests
    {
        const string Sale = "https://www.artandobject.co.nz/auction/1101/modern-art";
        /// <summary>
        /// The fragment's 902 is the id of the second lot in the JSON, whose lot number is 2.
        /// </summary>
        const string Lot = "https://www.artandobject.co.nz/catalogue/1101/modern-art#large/902";

        static void PutSale()
        {
            Cache.PutPage("https://www.artandobject.co.nz/catalogue/1101/modern-art", "ArtAndObject/catalogue.html");
            Cache.PutPage("https://www.artandobject.co.nz/handlers/AuctionServices.ashx?auctionId=4455", "ArtAndObject/lots.json");
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Details)).Lots.Cast<ILotDetails>().ToList();
            Assert.Equal(new[] { "1", "2" }, lots.Select(l => l.LotNum));
            // A lot's URL is the catalogue path plus #large/ and its id, so lot 1 gets 901.
            Assert.Equal(new Uri("https://www.artandobject.co.nz/catalogue/1101/modern-art#large/901"), lots[0].URL);
            Assert.Equal("Kauri Light", lots[0].Name);
            Assert.Equal("1965", lots[0].Created);
            Assert.Equal("Collection of Hemi Tane, Auckland", lots[0].Provenance);
            Assert.Equal("City Gallery, 1970", lots[0].ExhibitionHistory);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            PutSale();
            var lot = (ILotDetails)Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("2", lot.LotNum);
            Assert.Equal("Ana Moetu", lot.Artist.FullSourceName);
            Assert.Equal("Tide Study", lot.Name);
            Assert.Equal("watercolour on paper", lot.Medium);
            // The signature holds no date, so the medium's date stays.
            Assert.Equal("circa 1958", lot.Created);
            Assert.True(lot.Signed);
            Assert.Equal("300 x 400mm", lot.Measure);
            Assert.Equal("2,000-3,000", lot.Estimate);
            Assert.Equal("https://www.artandobject.co.nz/images/lots/902.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_the_result_lots()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Results)).Lots.ToList();
            Assert.Equal(new[] { "1", "2" }, lots.Select(l => l.LotNum));
            // In a results crawl the second lot has no realized price, and it gives null rather
            // than an empty string.
            Assert.Equal("12,500", lots[0].Realized);
            Assert.Equal("NZD", lots[0].Currency);
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            PutSale();
            // A results crawl on a fragment URL reads that one lot from the same JSON: here id
            // 901, lot 1.
            var lot = (ILot)Run("https://www.artandobject.co.nz/catalogue/1101/modern-art#large/901", CrawlType.Results);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("12,500", lot.Realized);
            Assert.Equal("NZD", lot.Currency);
        }

        [Fact]
        public void A_catalogue_without_its_id_or_without_the_lot_is_an_error()
        {
            Cache.Put("https://www.artandobject.co.nz/catalogue/1102/prints", "<html></html>");
            var parser = Run("https://www.artandobject.co.nz/catalogue/1102/prints", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, parser.Status);
            // The page holds no id, so the parser stops before reading any lot. It records exactly
            // one error, with this message.
            Assert.Equal("Failed to get catalog catalog_json_id.", parser.Errors.Single().UserMessage);

            PutSale();
            // No lot in the JSON has id 999, so the lookup fails after the catalogue has been
            // read.
            parser = Run("https://www.artandobject.co.nz/catalogue/1101/modern-art#large/999", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, parser.Status);
            Assert.Equal("Didn't find Lot_id.", parser.Errors.Single().UserMessage);
        }

        [Fact]
        public void Results_event_reports_the_sale_error_and_passes_on_the_lot_limit()
        {
            Cache.Put("https://www.artandobject.co.nz/catalogue/1102/prints", "<html></html>");
            var parser = Run("https://www.artandobject.co.nz/catalogue/1102/prints", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, parser.Status);
            Assert.Contains(parser.Errors, e => e.UserMessage == "Failed to get catalog catalog_json_id.");

            PutSale();
            // RunWithMax caps the run at one lot. The results event must pass that cap on, so only
            // lot 1 comes back.
            var ev = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "1" }, ev.Lots.Select(l => l.LotNum));
        }
    }
}
