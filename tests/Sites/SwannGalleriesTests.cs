/*
 * Checks a site whose sale listing is fetched in pages of 200 lots, named by the ps and pg query
 * parameters. Row and Page build synthetic listing markup with a pager. Tests use it to cover
 * following several pages, a short page before the last, missing lot numbers and missing lot
 * elements. The event also writes the shared GeneralHelper.lots_per_page, so the class saves that
 * value in a field when each test instance is built and restores it in Dispose.
 */
using System;
using System.Linq;
using System.Text;
using CalleNix;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class SwannGalleriesTests : IDisposable
    {
        const string Sale = "https://catalogue.swanngalleries.com/asp/searchresults.asp?sale_no=2501";
        const string Lot = "https://catalogue.swanngalleries.com/Asp/FullCatalogue.asp?salelot=2501-12&refno=700012";
        // The event sets the shared page size to 200; other sites' tests read it too.
        readonly int lots_per_page = GeneralHelper.lots_per_page;

        /// <summary>
        /// xUnit builds a fresh instance per test and disposes it after the test, so this runs
        /// after every test. Without it, the value the event set would carry into later tests in
        /// any class.
        /// </summary>
        public void Dispose()
        {
            GeneralHelper.lots_per_page = lots_per_page;
        }

        static string Row(int lot)
        {
            // The link carries salelot 2502-n and refno 8 followed by n; for example, Row(12)
            // links salelot=2502-12&refno=812. The lot number sits in the "Lot n" paragraph after
            // the empty list_lot_num one.
            return "<div class='wrdLatest'><li><div><ul><li><a href='https://catalogue.swanngalleries.com/Asp/FullCatalogue.asp?salelot=2502-" + lot
                + "&refno=8" + lot + "'><img class='lot_img'></a></li><li><p class='list_lot_num'></p><p>Lot " + lot + "</p></li></ul></div></li></div>";
        }

        // A listing page whose pager links pages 2..pages and then "next".
        static string Page(int first, int count, int pages)
        {
            var html = new StringBuilder("<div class='catalogue-pager'><table><tr><td><span><b>Page:</b><u><i>1</i></u>");
            // Page 1 is the current page in the i tag, so links start at 2. With pages 0 or 1, no
            // links and no next arrow are written.
            for (int pg = 2; pg <= pages; pg++) html.Append("<a>" + pg + "</a>");
            html.Append(pages > 1 ? "<a title='Jump to next page'>&gt;</a>" : "").Append("</span></td></tr></table></div><div class='lot-list-container'><ul>");
            // Writes rows first to first+count-1; for example, Page(201, 200, 0) gives lots 201 to
            // 400 with no pager.
            for (int i = first; i < first + count; i++) html.Append(Row(i));
            return html.Append("</ul></div>").ToString();
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            // The event asks for page 1 with ps=200, so the fixture must be cached under that
            // exact URL.
            Cache.PutPage(Sale + "&ps=200&pg=1", "SwannGalleries/event.html");
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(new[] { "12", "13" }, ev.Lots.Select(l => l.LotNum));
            Assert.Equal(new Uri("https://catalogue.swanngalleries.com/Asp/FullCatalogue.asp?salelot=2501-13&refno=700013"), ev.Lots.Last().URL);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Lot, "SwannGalleries/lot.html");
            var lot = (ILotDetails)Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("OTTO BRANDL", lot.Artist.FullSourceName);
            Assert.Equal("Harbor at Dusk", lot.Name);
            Assert.Equal("Etching and aquatint on cream wove paper", lot.Medium);
            Assert.Equal("11 x 14 inches; 280 x 355 mm", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("Collection of Ilse Marr", lot.Provenance);
            Assert.Equal("Harbor Society, Oslo", lot.ExhibitionHistory);
            Assert.Equal("3000-4000", lot.Estimate);
            Assert.Equal("https://catalogue.swanngalleries.com/full/2501_12.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_the_result_lots()
        {
            Cache.PutPage(Sale + "&ps=200&pg=1", "SwannGalleries/event.html");
            var lots = ((IEvent)Run(Sale, CrawlType.Results)).Lots.ToList();
            Assert.Equal(new[] { "12", "13" }, lots.Select(l => l.LotNum));
            Assert.Equal("1200", lots[0].Realized);
            Assert.Equal("$", lots[0].Currency);
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            Cache.PutPage(Lot, "SwannGalleries/lot.html");
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("1200", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void A_sale_is_paged_through_and_a_short_page_before_the_last_is_an_error()
        {
            const string sale = "https://catalogue.swanngalleries.com/asp/searchresults.asp?sale_no=2502";
            // Page 1's pager names three pages, while pages 2 and 3 carry no pager. 200 + 200 + 1
            // lots gives 401, with the short page last.
            Cache.Put(sale + "&ps=200&pg=1", Page(1, 200, 3));
            Cache.Put(sale + "&ps=200&pg=2", Page(201, 200, 0));
            Cache.Put(sale + "&ps=200&pg=3", Page(401, 1, 0));
            var lots = ((IEvent)Run(sale, CrawlType.Details)).Lots;
            Assert.Equal(401, lots.Count());
            Assert.Equal("401", lots.Last().LotNum);

            // Page 1 now has 199 rows while more pages follow, which breaks the full-page rule and
            // gives one error and an Error status.
            Cache.Put(sale + "&ps=200&pg=1", Page(1, 199, 3));
            var parser = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, parser.Status);
            Assert.Equal("number of lots found in Event page is not equal to lots_per_page", parser.Errors.Single().UserMessage);
        }

        [Fact]
        public void The_results_event_reports_the_event_errors_and_keeps_its_lot_limit()
        {
            const string sale = "https://catalogue.swanngalleries.com/asp/searchresults.asp?sale_no=2503";
            // A page with no catalogue lots container fails the Results event, which then has no
            // lots.
            Cache.Put(sale + "&ps=200&pg=1", "<html><body><p>No such sale</p></body></html>");
            var ev = Run(sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not retrieve catalogue_lots element.");
            Assert.Empty(((IEvent)ev).Lots);

            Cache.PutPage(Sale + "&ps=200&pg=1", "SwannGalleries/event.html");
            var limited = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "12" }, limited.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void Listing_pages_without_lots_or_a_lot_number_are_reported()
        {
            const string sale = "https://catalogue.swanngalleries.com/asp/searchresults.asp?sale_no=2504";
            // Page 2 of two has no lots, and the whole event ends with none, so page 1's 200 lots
            // are not returned either.
            Cache.Put(sale + "&ps=200&pg=1", Page(1, 200, 2));
            Cache.Put(sale + "&ps=200&pg=2", "<html><body><p>Page not found</p></body></html>");
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not retrieve lot elements.");
            Assert.Empty(((IEvent)ev).Lots);

            // A single page with zero rows is also an Error.
            Cache.Put(sale + "&ps=200&pg=1", Page(1, 0, 1));
            Assert.Equal(ParseStatus.Error, Run(sale, CrawlType.Details).Status);

            // Dropping the list_lot_num marker of lot 1 skips that lot only; the event stays
            // Success and logs the miss.
            Cache.Put(sale + "&ps=200&pg=1", Page(1, 2, 1).Replace("<p class='list_lot_num'></p><p>Lot 1</p>", "<p>Lot 1</p>"));
            ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ev.Status);
            Assert.Equal(new[] { "2" }, ((IEvent)ev).Lots.Select(l => l.LotNum));
            Assert.Contains(ev.Errors, e => e.UserMessage == "could not find: lot_num element");
        }

        [Fact]
        public void A_lot_page_missing_its_description_or_ending_at_the_lot_line_is_reported()
        {
            const string lot = "https://catalogue.swanngalleries.com/Asp/FullCatalogue.asp?salelot=2501-14&refno=700014";
            // The lot line sits outside any lot-general-info div, so the lot page fails.
            Cache.Put(lot, "<html><body><div>Sale 2501 Lot 14</div></body></html>");
            var p = Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, p.Status);
            Assert.Contains(p.Errors, e => e.UserMessage == "Could not retrieve lot-general-info element.");

            // With nothing after the lot line, or only a role line, the number is still taken from
            // "Sale 2501 Lot 14". The run succeeds with a warning.
            foreach (string tail in new[] { "", "<p>(Printmaker)</p>" })
            {
                Cache.Put(lot, "<html><body><div class='lot-general-info'><div>Sale 2501 Lot 14</div>" + tail + "</div></body></html>");
                p = Run(lot, CrawlType.Details);
                Assert.Equal(ParseStatus.Success, p.Status);
                Assert.Equal("14", ((ILot)p).LotNum);
                Assert.Contains(p.Errors, e => e.UserMessage == "Not much info to parse...");
            }
        }

        [Fact]
        public void A_lot_url_with_sale_number_and_sale_lot_is_parsed()
        {
            // This lot URL form names the sale and lot in the SaleNo and SaleLot parameters, and
            // the same fixture must parse for both crawl types.
            const string lot = "https://catalogue.swanngalleries.com/BidNow/Asp/FullCatalogue.asp?Datapage=1&SaleNo=2501&SaleLot=12";
            Cache.PutPage(lot, "SwannGalleries/lot.html");
            var details = Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, details.Status);
            Assert.Equal("Harbor at Dusk", ((ILotDetails)details).Name);
            Assert.Equal("1200", ((ILot)Run(lot, CrawlType.Results)).Realized);
        }
    }
}
