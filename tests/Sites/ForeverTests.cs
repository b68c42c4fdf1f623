using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using CalleNix.Sites.Forever;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class ForeverTests
    {
        const string Sale = "https://www.forever-auction.com/auction/77";
        const string Lot = "https://www.forever-auction.com/auction/77/701";

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            Cache.PutPage(Sale + "?auction_p=results", "Forever/event.html");
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(new[] { Lot, Sale + "/702" }, ev.Lots.Select(l => l.URL.ToString()));
            Assert.Equal(new[] { "701", "702" }, ev.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Lot, "Forever/lot.html");
            var parser = Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("701", lot.LotNum);
            Assert.Equal("Plum Blossoms", lot.Name);
            Assert.Equal("Li Meng", lot.Artist.FullSourceName);
            Assert.Equal("ink on paper", lot.Medium);
            Assert.Equal("1958", lot.Created);
            Assert.Equal("800,000 - 1,200,000", lot.Estimate);
            Assert.Equal("Private collection, Hangzhou", lot.Provenance);
            Assert.True(lot.Signed);
            Assert.Equal("https://img.forever-auction.com/multimedia-image-448x264/701.jpg", lot.Image);
            Assert.Equal(Units.Cm, lot.Dimension.Unit);
            Assert.Equal(54.2f, lot.Dimension.H);
            Assert.Equal(60.5f, lot.Dimension.W);
        }

        [Fact]
        public void Results_event_gives_the_sold_prices()
        {
            Cache.PutPage(Sale + "?auction_p=results", "Forever/event.html");
            var ev = Run(Sale, CrawlType.Results);
            Assert.IsType<ForeverResultsEvent>(ev);
            var lots = ((IEvent)ev).Lots.ToList();
            Assert.Equal(new[] { "701", "702" }, lots.Select(l => l.LotNum));
            Assert.Equal(new[] { "1,150,000", null }, lots.Select(l => l.Realized));
            Assert.Equal(new[] { "RMB", null }, lots.Select(l => l.Currency));
        }

        [Fact]
        public void Results_lot_gives_its_price()
        {
            Cache.PutPage(Lot, "Forever/lot.html");
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("701", lot.LotNum);
            Assert.Equal("1,150,000", lot.Realized);
            Assert.Equal("RMB", lot.Currency);
        }

        [Fact]
        public void An_empty_listing_gives_no_lots_and_the_results_event_keeps_its_warning()
        {
            const string empty = "https://www.forever-auction.com/auction/78";
            Cache.Put(empty + "?auction_p=results", "<html><body><ul id=\"lot-wrapper-ul\"></ul></body></html>");
            var ev = (IEvent)Run(empty, CrawlType.Details);
            Assert.Empty(ev.Lots);
            var res = Run(empty, CrawlType.Results);
            Assert.Empty(((IEvent)res).Lots);
            Assert.Contains(res.Errors, e => e.Level == ExeptionLevel.Warning && e.UserMessage == "No lot entries found in the listing.");
        }

        [Fact]
        public void Results_event_stops_at_MaxLotsCount()
        {
            Cache.PutPage(Sale + "?auction_p=results", "Forever/event.html");
            var ev = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "701" }, ev.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void A_label_with_no_text_after_it_is_read()
        {
            const string url = "https://www.forever-auction.com/auction/77/703";
            Cache.Put(url, "<html><body><div class=\"title clearfix\"><p><strong>703</strong></p></div>"
                + "<ul class=\"tabs\"><li><p><strong>Signature:</strong></p><p><strong>Date:</strong> 1960</p></li></ul></body></html>");
            var parser = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.True(lot.Signed);
            Assert.Equal("1960", lot.Created);
        }

        [Fact]
        public void A_lot_page_without_a_lot_number_is_an_error()
        {
            const string url = "https://www.forever-auction.com/auction/77/799";
            Cache.Put(url, "<html><body><div class=\"sl-content\"><h2>Lost</h2></div></body></html>");
            var lot = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, lot.Status);
            Assert.Contains(lot.Errors, e => e.UserMessage == "Failed to retrieve LotNum.");
        }
    }
}
