/*
 * Checks the Deutscher and Hackett parser. One event page lists lots together with their numbers
 * and realized prices, so even the catalogue event carries results. One lot page gives the full
 * fields. Inline pages show that a missing field element and an unknown field class are both
 * logged as errors. They also show that an event page without a lots column fails with no lots.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class DeutscherAndHackettTests
    {
        const string Host = "https://www.deutscherandhackett.com";

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            Cache.PutPage(Host + "/62-important-art", "DeutscherAndHackett/event.html");
            var ev = (IEvent)Run(Host + "/62-important-art", CrawlType.Details);
            var lots = ev.Lots.ToList();
            Assert.Equal(2, lots.Count);
            Assert.Equal(Host + "/auction/lot/harbour-at-dusk", lots[0].URL.ToString());
            Assert.Equal("12", lots[0].LotNum);
            // The event listing itself supplies the realized price and the "$" symbol. Lot 13 has
            // no price, so it is null.
            Assert.Equal("12,000", lots[0].Realized);
            Assert.Equal("$", lots[0].Currency);
            Assert.Equal("13", lots[1].LotNum);
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Host + "/auction/lot/harbour-at-dusk", "DeutscherAndHackett/lot.html");
            var lot = (ILotDetails)Run(Host + "/auction/lot/harbour-at-dusk", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            // This rules out only error-level entries; entries at other levels may still be
            // present.
            Assert.DoesNotContain(((IParser)lot).Errors, e => e.Level == ExeptionLevel.Error);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("https://images.example/dh-12.jpg", lot.Image);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("Mara Quell (1890-1960)", lot.Artist.FullSourceName);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("60 x 90 cm", lot.Measure);
            Assert.Equal("10,000-15,000", lot.Estimate);
            Assert.Equal("12,000", lot.Realized);
            Assert.Equal("$", lot.Currency);
            Assert.True(lot.Signed);
            Assert.Equal("Estate of the artist", lot.Provenance);
        }

        [Fact]
        public void Results_event_gives_result_lots()
        {
            Cache.PutPage(Host + "/62-important-art", "DeutscherAndHackett/event.html");
            var ev = (IEvent)Run(Host + "/62-important-art", CrawlType.Results);
            Assert.Equal(new[] { "12", "13" }, ev.Lots.Select(l => l.LotNum));
            Assert.Equal("12,000", ev.Lots.First().Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            Cache.PutPage(Host + "/auction/lot/harbour-at-dusk", "DeutscherAndHackett/lot.html");
            var lot = (ILot)Run(Host + "/auction/lot/harbour-at-dusk", CrawlType.Results);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("12,000", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void A_missing_field_and_a_field_not_handled_are_reported()
        {
            // Each field is a div with a field-name-field-lot-* class. This page lacks the medium
            // field and adds a glaze field.
            Cache.Put(Host + "/auction/lot/odd", "<div><div class=\"field field-name-field-lot-number\">14</div>"
                + "<div class=\"field field-lot-title\">Bowl</div><div class=\"field field-name-field-lot-artist\">Ida Berg</div>"
                + "<div class=\"field field-name-field-lot-size\">20 cm</div><div class=\"field field-name-field-lot-glaze\">celadon</div></div>");
            var lot = Run(Host + "/auction/lot/odd", CrawlType.Details);
            Assert.Equal("14", ((ILot)lot).LotNum);
            // The missing medium is logged at error level, while the lot number is still read.
            Assert.Contains(lot.Errors, e => e.Level == ExeptionLevel.Error && e.UserMessage == "Failed to get lot_medium_el");
            // The unrecognised glaze field produces the general "might not be processed" error.
            Assert.Contains(lot.Errors, e => e.Level == ExeptionLevel.Error && e.UserMessage == "Some Fields might not be processed.");
        }

        [Fact]
        public void The_results_event_reports_the_event_errors_and_keeps_its_lot_limit()
        {
            // A summary div with no lots column inside it.
            Cache.Put(Host + "/63-empty-sale", "<html><body><div class=\"summary\"></div></body></html>");
            var ev = Run(Host + "/63-empty-sale", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Failed to get lots_el_col");
            Assert.Empty(((IEvent)ev).Lots);

            Cache.PutPage(Host + "/62-important-art", "DeutscherAndHackett/event.html");
            // A limit of 1 keeps only lot 12 of the two.
            var limited = RunWithMax(Host + "/62-important-art", CrawlType.Results, 1);
            Assert.Equal(new[] { "12" }, limited.Lots.Select(l => l.LotNum));
        }
    }
}
