/*
 * Checks the site's parser on a sale page, the JSON batches loaded after it, and single lot pages,
 * for both crawls. The sale page gives its first lots and the values for the load-more request.
 * Batches are then requested until one marks itself as the last. Results lots read their own lot
 * page only when Init is called on them, which one test does by hand.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class ArtcurialTests
    {
        const string Host = "https://www.artcurial.com";

        static void PutSale()
        {
            Cache.PutPage(Host + "/en/sale-4100", "Artcurial/event.html");
            // The load-more batch after the sale page's two lots; pos 0 marks the last batch.
            Cache.PutPage(Host + "/en/ajax/load-more?_format=json&nid=4100&context=sale&pos=2&range=48", "Artcurial/more.json");
        }

        [Fact]
        public void Catalogue_event_gives_its_lots_from_the_page_and_the_load_more_batches()
        {
            PutSale();
            var ev = (IEvent)Run(Host + "/en/sale-4100", CrawlType.Details);
            // Two lots come from the sale page and the third from the batch, in page order.
            Assert.Equal(new[] { Host + "/en/lot-4100-12", Host + "/en/lot-4100-13", Host + "/en/lot-4100-14" },
                ev.Lots.Select(l => l.URL.ToString()));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Host + "/en/lot-4100-12", "Artcurial/lot.html");
            var lot = (ILotDetails)Run(Host + "/en/lot-4100-12", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal(Host + "/files/full/4100-12.jpg", lot.Image);
            Assert.Equal("Mara Quell (1890-1960)", lot.Artist.FullSourceName);
            Assert.Equal("Le Port", lot.Name);
            Assert.Equal("1925", lot.Created);
            Assert.Equal("Oil on canvas", lot.Medium);
            Assert.True(lot.Signed);
            Assert.Equal("65 x 81 cm", lot.Measure);
            // The estimate keeps its spaced dash, and the realized price has no separators. The
            // currency is the euro sign itself, not a code.
            Assert.Equal("8000 - 12000", lot.Estimate);
            Assert.Equal("15600", lot.Realized);
            Assert.Equal("\u20ac", lot.Currency);
            Assert.Equal("Collection Vidal, Nantes", lot.Provenance);
        }

        [Fact]
        public void Results_event_gives_result_lots_that_read_their_own_page()
        {
            PutSale();
            Cache.PutPage(Host + "/en/lot-4100-12", "Artcurial/lot.html");
            var ev = (IEvent)Run(Host + "/en/sale-4100", CrawlType.Results);
            Assert.Equal(3, ev.Lots.Count());
            Assert.Equal(Host + "/en/lot-4100-14", ev.Lots.Last().URL.ToString());
            ILot lot = ev.Lots.First();
            ((IParser)lot).Init(new SiteCrawlParams { Url = lot.URL, Type = CrawlType.Results });
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("15600", lot.Realized);
            Assert.Equal("\u20ac", lot.Currency);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            Cache.PutPage(Host + "/en/lot-4100-12", "Artcurial/lot.html");
            var lot = (ILot)Run(Host + "/en/lot-4100-12", CrawlType.Results);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("15600", lot.Realized);
            Assert.Equal("\u20ac", lot.Currency);
        }

        [Fact]
        public void A_lot_page_without_its_number_reports_an_error()
        {
            // The page shows "Lot 99" as plain text but lacks the number element, so LotNum fails
            // and the status is Error.
            Cache.Put(Host + "/en/lot-4100-99", "<html><body><p>Lot 99</p></body></html>");
            var lot = Run(Host + "/en/lot-4100-99", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, lot.Status);
            Assert.Contains(lot.Errors, e => e.UserMessage == "Failed to retrieve LotNum.");
        }

        [Fact]
        public void A_description_of_one_line_is_reported_and_the_lot_kept()
        {
            // The number element is present, but the description holds a single line. The details
            // error is added while LotNum stays set.
            Cache.Put(Host + "/en/lot-4100-15", "<html><body><p class=\"product-features__number\">Lot 15</p>"
                + "<div class=\"product-visuals__description\"><p>Mara Quell (1890-1960)</p></div></body></html>");
            var lot = Run(Host + "/en/lot-4100-15", CrawlType.Details);
            Assert.Equal("15", ((ILot)lot).LotNum);
            Assert.Contains(lot.Errors, e => e.UserMessage == "Failed to retrieve Lot details.");
        }

        [Fact]
        public void Results_event_reports_the_sale_error()
        {
            // The page gives no nid, so the results event stops with the abort message.
            Cache.Put(Host + "/en/sale-4101", "<html><head><link rel=\"shortlink\" href=\"/en/sale-4101\"></head></html>");
            var ev = Run(Host + "/en/sale-4101", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Couldn't get nid. Aborting.");
        }
    }
}
