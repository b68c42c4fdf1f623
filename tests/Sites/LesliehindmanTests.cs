/*
 * Tests the Leslie Hindman parsers. The event first requests the sale URL as rewritten by
 * LesliehindmanEvent.update_url_for_max_lots_per_page, so the local Run helper stores sale1.html
 * under that rewritten URL before each crawl. Later listing pages are requested with pg=N, and lot
 * pages carry salelot and refno. The static constructor stores page two and the lot page once.
 * Inline pages check two title-and-date layouts and the errors for a missing catalogue or a wrong
 * first info element.
 */
using System;
using System.IO;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using CalleNix.Sites.Lesliehindman;
using Xunit;

namespace Tests.Sites
{
    public class LesliehindmanTests
    {
        const string Sale = "https://www.lesliehindman.com/asp/searchresults.asp?sale=701";
        const string Lot = "https://www.lesliehindman.com/asp/fullcatalogue.asp?salelot=701-1&refno=1001";

        static LesliehindmanTests()
        {
            // Page two is requested with &pg=2 appended to the plain sale URL, not to the
            // rewritten one.
            Cache.PutPage("https://www.lesliehindman.com/asp/searchresults.asp?sale=701&pg=2", "Lesliehindman/sale2.html");
            Cache.PutPage(Lot, "Lesliehindman/lot.html");
        }

        /// <summary>
        /// Hides Cache.Run inside this class. Calls written as Cache.Run or Cache.RunWithMax skip
        /// the storing step below.
        /// </summary>
        static IParser Run(string url, CrawlType type)
        {
            // The event asks for the first page with the page size in force (a shared setting).
            Cache.PutPage(LesliehindmanEvent.update_url_for_max_lots_per_page(new Uri(Sale)).AbsoluteUri, "Lesliehindman/sale1.html");
            return Cache.Run(url, type);
        }

        [Fact]
        public void Catalogue_event_gives_its_lots_from_every_page()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            // Lot 3A keeps its letter both in LotNum and in the salelot of its URL.
            Assert.Equal(new[] { "1:salelot=701-1&refno=1001", "2:salelot=701-2&refno=1002", "3A:salelot=701-3A&refno=1003" },
                ev.Lots.Select(l => l.LotNum + ":" + l.URL.Query.TrimStart('?')).ToArray());
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lot = (ILotDetails)Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("KESTEL, Mara (1901-1980)", lot.Artist.FullSourceName);
            Assert.Equal("Harbour at Dusk", lot.Name);
            Assert.Equal("1955", lot.Created);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("24 x 30 inches", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("Private collection, Chicago", lot.Provenance);
            Assert.Equal("1,000-2,000", lot.Estimate);
            Assert.Equal("1,200", lot.Realized);
            Assert.Equal("$", lot.Currency);
            Assert.Equal("https://www.lesliehindman.com/images/full/1001.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_result_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Results);
            Assert.Equal(new[] { "1:$:1,200", "2::", "3A:$:950" }, ev.Lots.Select(l => l.LotNum + ":" + l.Currency + ":" + l.Realized).ToArray());
        }

        [Fact]
        public void Results_lot_gives_its_price()
        {
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("1,200", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void A_later_page_without_its_catalogue_keeps_the_lots_before_it()
        {
            const string sale = "https://www.lesliehindman.com/asp/searchresults.asp?sale=703";
            // Reuses the sale1 fixture for sale 703. The rewrite targets the pg=2 link, written
            // with &amp; in the HTML, so it points at this sale's page two.
            Cache.Put(LesliehindmanEvent.update_url_for_max_lots_per_page(new Uri(sale)).AbsoluteUri,
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pages", "Lesliehindman/sale1.html")).Replace("?sale=701&amp;pg=2", "?sale=703&amp;pg=2"));
            // Page two has no catalogue. The crawl still succeeds with the two lots from page one.
            Cache.Put(sale + "&pg=2", "<html><body><p>Sale 703</p></body></html>");
            var ev = (IEvent)Cache.Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            Assert.Equal(new[] { "1", "2" }, ev.Lots.Select(l => l.LotNum).ToArray());
        }

        [Fact]
        public void Results_event_keeps_the_event_errors_and_MaxLotsCount()
        {
            // A search.asp URL whose first page has no catalogue_lots element.
            const string sale = "https://www.lesliehindman.com/asp/search.asp?sale=702";
            Cache.Put(LesliehindmanEvent.update_url_for_max_lots_per_page(new Uri(sale)).AbsoluteUri, "<div>Sale 702</div>");
            var failed = Run(sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, failed.Status);
            Assert.Contains(failed.Errors, e => e.UserMessage == "Could not retrieve catalogue_lots element.");

            // This call stores sale1 under the rewritten URL. RunWithMax goes through Cache
            // directly and would otherwise find nothing stored for this sale.
            Run(Sale, CrawlType.Results);
            var ev = Cache.RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "1" }, ev.Lots.Select(l => l.LotNum).ToArray());
        }

        [Theory]
        [InlineData("<b>KESTEL</b> Mara (1901-1980)<br><i>Harbour at Dusk</i>", "Harbour at Dusk", null, null)]
        [InlineData("<b>Harbour at Dusk, 1955</b><br>oil on canvas<br>unsigned<br>Estimate $1,000-2,000", "Harbour at Dusk", "1955", false)]
        public void The_title_and_date_follow_the_layout(string info, string name, string created, bool? signed)
        {
            const string lot = "https://www.lesliehindman.com/asp/fullcatalogue.asp?salelot=701-5&refno=1005";
            Cache.Put(lot, "<div class=\"container\"><table><tr><td><p>Lot 5</p><p>" + info + "</p></td></tr></table></div>");
            var l = (ILotDetails)Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)l).Status);
            Assert.Equal(name, l.Name);
            Assert.Equal(created, l.Created);
            if (signed != null) Assert.Equal(signed, l.Signed);
        }

        [Fact]
        public void A_page_without_its_catalogue_or_info_reports_an_Error()
        {
            const string sale = "https://www.lesliehindman.com/asp/search.asp?sale=702";
            Cache.Put(LesliehindmanEvent.update_url_for_max_lots_per_page(new Uri(sale)).AbsoluteUri, "<div>Sale 702</div>");
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not retrieve catalogue_lots element.");

            const string lot = "https://www.lesliehindman.com/asp/fullcatalogue.asp?salelot=702-1&refno=2001";
            // The info paragraph starts with plain text instead of a b tag, so the lot parse
            // fails.
            Cache.Put(lot, "<div class=\"container\"><table><tr><td><p>Lot 1</p><p>Harbour at Dusk<br><b>KESTEL</b></p></td></tr></table></div>");
            var l = Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, l.Status);
            Assert.Contains(l.Errors, e => e.UserMessage == "First element info is expected to be b tag.");
        }
    }
}
