/*
 * Tests of the parser for a paged sale listing and its lot pages, served from stored fixtures.
 * PutSale stores both listing pages and PutLot stores the lot page with its separate picture page,
 * and each test calls the helper it needs before Run. Details and Results runs over the listing
 * give lot URLs, numbers, prices and currencies, and the lot runs give the fields and the price.
 * The error tests show a listing without its lot-count cell ending with Error status, and a lot
 * limit cutting the results short.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class PolyTests
    {
        const string Host = "http://www.polypm.com.cn/english";
        const string Sale = Host + "/pre71.php?period=18";
        const string Lot = Host + "/pmwp71.php?pmnum=9001";

        static void PutSale()
        {
            // 31 lots make two pages of 30; the second is asked for with np=30.
            Cache.PutPage(Sale, "Poly/event1.html");
            // Both pages must be stored, or the run would stop at the first page's lots.
            Cache.PutPage(Sale + "&np=30", "Poly/event2.html");
        }

        static void PutLot()
        {
            Cache.PutPage(Lot, "Poly/lot.html");
            // The image comes from a separate picture page keyed by the same pmnum, so the lot
            // tests need both pages.
            Cache.PutPage(Host + "/pic.php?pmnum=9001", "Poly/pic.html");
        }

        [Fact]
        public void Catalogue_event_gives_the_lots_of_every_page()
        {
            PutSale();
            var ev = Run(Sale, CrawlType.Details);
            var lots = ((IEvent)ev).Lots.ToList();
            // The URLs follow page order, lots from the first page before the one from the second.
            Assert.Equal(new[] { Lot, Host + "/pmwp71.php?pmnum=9002", Host + "/pmwp71.php?pmnum=9003" }, lots.Select(l => l.URL.ToString()));
            Assert.Equal(new[] { "2051", "2052", "2053" }, lots.Select(l => l.LotNum));
            // The listing counts 31 lots but holds three.
            Assert.Contains(ev.Errors, e => e.UserMessage == "n_lots is diffenent than total_lots.");
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            PutLot();
            var parser = Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("2051", lot.LotNum);
            Assert.Equal("Spring Mountains", lot.Name);
            Assert.Equal("1965", lot.Created);
            Assert.Equal("Ink and color on paper", lot.Medium);
            Assert.Equal("Wu Ping", lot.Artist.FullSourceName);
            Assert.Equal("68x45cm", lot.Measure);
            Assert.Equal("800,000-1,000,000", lot.Estimate);
            // The image URL is kept as the picture page gives it, query string included.
            Assert.Equal("http://pic.polypm.com.cn/getpic.php?type=b&logo=0&picid=77&remote=1&hash=a+b", lot.Image);
        }

        [Fact]
        public void Results_event_gives_the_prices_of_the_listing()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Results)).Lots.ToList();
            Assert.Equal(new[] { "2051", "2052", "2053" }, lots.Select(l => l.LotNum));
            // Lot 2052 has neither price nor currency, and currencies differ per lot: lot 2051 has
            // RMB and lot 2053 has HKD.
            Assert.Equal(new[] { "1,104,000", null, "80,000" }, lots.Select(l => l.Realized));
            Assert.Equal(new[] { "RMB", null, "HKD" }, lots.Select(l => l.Currency));
        }

        [Fact]
        public void Results_lot_gives_its_price()
        {
            PutLot();
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("2051", lot.LotNum);
            Assert.Equal("1,104,000", lot.Realized);
            Assert.Equal("RMB", lot.Currency);
        }

        [Fact]
        public void A_listing_without_its_lot_count_is_an_error()
        {
            const string url = Host + "/pre71.php?period=19";
            Cache.Put(url, "<html><body><table><tr><td>No lots</td></tr></table></body></html>");
            var ev = Run(url, CrawlType.Details);
            // A listing without the lot-count cell ends with Error status and a recorded message,
            // not an exception.
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "could not get pages_info_td.");
        }

        [Fact]
        public void Results_event_keeps_the_listing_errors_and_passes_on_the_lot_limit()
        {
            const string url = Host + "/pre71.php?period=19";
            Cache.Put(url, "<html><body><table><tr><td>No lots</td></tr></table></body></html>");
            var ev = Run(url, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "could not get pages_info_td.");

            PutSale();
            // The Results run keeps the same lot-count message as the Details run.
            Assert.Contains(Run(Sale, CrawlType.Results).Errors, e => e.UserMessage == "n_lots is diffenent than total_lots.");
            // With a limit of 1, only the first lot of the first page is returned.
            var limited = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "2051" }, limited.Lots.Select(l => l.LotNum));
        }
    }
}
