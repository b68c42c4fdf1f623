using System;
using System.IO;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class HeritageTests
    {
        const string Sale = "https://fineart.ha.com/c/search-results.zx?saleNo=5001";
        const string Lot = "https://fineart.ha.com/itm/paintings/a-quiet-harbor/a/5001-12.s";
        const string Login = "https://fineart.ha.com/c/login.zx";
        const string LoginForm = "validCheck=valid&source=nav&forceLogin=&loginAction=log-in&username=YOUR_USERNAME&password=YOUR_PASSWORD&chkRememberPassword=1&loginButton=Sign+in";
        const string Welcome = "<ul><li><span>Welcome, <span>Dana</span></span></li></ul>";

        static void PutSale()
        {
            Cache.PutPage(Sale + "&erpp=50&No=0&searchView=list", "Heritage/event.html");
            Cache.PutPage(Sale + "&erpp=50&No=50&searchView=list", "Heritage/event_page2.html");
        }

        static void PutLot()
        {
            Cache.PutPage(Lot, "Heritage/lot.html");
            Cache.PutPage("https://fineart.ha.com/c/lot-image.zx?saleNo=5001&lotNo=12", "Heritage/lot_image.html");
        }

        [Fact]
        public void Catalogue_event_gives_the_lots_of_both_pages()
        {
            PutSale();
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(new[] { "12", "13A", "60" }, ev.Lots.Select(l => l.LotNum));
            Assert.Equal(new Uri("https://fineart.ha.com/itm/paintings/red-fields/a/5001-13.s"), ev.Lots.ElementAt(1).URL);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            PutLot();
            var lot = (ILotDetails)Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("Mara Vellin (American, 1901-1975)", lot.Artist.FullSourceName);
            Assert.Equal("A Quiet Harbor", lot.Name);
            Assert.Equal("1948", lot.Created);
            Assert.Equal("Oil on canvas", lot.Medium);
            Assert.Equal("24 x 30 inches (61.0 x 76.2 cm)", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("Estate of the artist.", lot.Provenance);
            Assert.Equal("2000 - 3000", lot.Estimate);
            Assert.Equal("https://images.ha.com/5001-12.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_the_result_lots()
        {
            PutSale();
            var ev = (IEvent)Run(Sale, CrawlType.Results);
            Assert.Equal(new[] { "1,500", "900", "2,250" }, ev.Lots.Select(l => l.Realized));
            Assert.All(ev.Lots, l => Assert.Equal("$", l.Currency));
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            PutLot();
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("1,500", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void A_sale_not_signed_in_signs_in_and_reads_the_signed_in_page()
        {
            const string sale = "https://fineart.ha.com/c/search-results.zx?saleNo=5002";
            Cache.Put(sale + "&erpp=50&No=0&searchView=list", "<span class='number-archive-results'>1 Results</span>");
            Cache.Put(Login, "<form></form>");
            Cache.Put(Login, Welcome + "<ul class='auction-items'><li><div class='item-info'>Lot 7</div>"
                + "<a class='item-title' href='https://fineart.ha.com/itm/prints/blue-dune/a/5002-7.s'>Blue Dune</a></li></ul>", LoginForm);
            var ev = (IEvent)Run(sale, CrawlType.Details);
            Assert.Equal("7", ev.Lots.Single().LotNum);
        }

        [Fact]
        public void A_count_with_a_thousands_separator_reads_the_later_pages()
        {
            const string sale = "https://fineart.ha.com/c/search-results.zx?saleNo=5006";
            Cache.Put(sale + "&erpp=50&No=0&searchView=list", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pages", "Heritage/event.html")).Replace("51 Results", "1,000 Results"));
            Cache.PutPage(sale + "&erpp=50&No=50&searchView=list", "Heritage/event_page2.html");
            Assert.Equal(new[] { "12", "13A", "60" }, RunWithMax(sale, CrawlType.Details, 3).Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void A_later_page_without_its_lot_list_keeps_the_lots_before_it()
        {
            const string sale = "https://fineart.ha.com/c/search-results.zx?saleNo=5005";
            Cache.PutPage(sale + "&erpp=50&No=0&searchView=list", "Heritage/event.html");
            Cache.Put(sale + "&erpp=50&No=50&searchView=list", Welcome);
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(new[] { "12", "13A" }, ((IEvent)ev).Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void Another_account_name_counts_as_signed_in()
        {
            const string sale = "https://fineart.ha.com/c/search-results.zx?saleNo=5007";
            Cache.Put(sale + "&erpp=50&No=0&searchView=list", "<ul><li><span>Welcome, <span>Sam</span></span></li></ul><span class='number-archive-results'>1 Results</span>"
                + "<ul class='auction-items'><li><div class='item-info'>Lot 8</div><a class='item-title' href='https://fineart.ha.com/itm/prints/red-dune/a/5007-8.s'>Red Dune</a></li></ul>");
            Assert.Equal("8", ((IEvent)Run(sale, CrawlType.Details)).Lots.Single().LotNum);
        }

        [Fact]
        public void Results_event_keeps_the_event_errors_and_MaxLotsCount()
        {
            Cache.Put("https://fineart.ha.com/c/search-results.zx?saleNo=5004&erpp=50&No=0&searchView=list", Welcome);
            var parser = Run("https://fineart.ha.com/c/search-results.zx?saleNo=5004", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, parser.Status);
            Assert.Contains(parser.Errors, e => e.UserMessage == "Failed to get total_lots element.");

            PutSale();
            Assert.Equal(new[] { "12" }, RunWithMax(Sale, CrawlType.Results, 1).Lots.Select(l => l.LotNum));
        }

        [Theory]
        [InlineData("<p>No description</p>")]
        [InlineData("<div class='description-block'>Mara Vellin<br>A Quiet Harbor<br>Condition Report:</div>")]
        public void A_lot_without_a_description_or_with_a_last_label_is_read(string body)
        {
            const string lot = "https://fineart.ha.com/itm/paintings/a-quiet-harbor/a/5001-14.s";
            Cache.Put(lot, Welcome + "<div class='item-carousel'><span>#14</span></div>" + body);
            var parser = Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            Assert.Equal("14", ((ILot)parser).LotNum);
        }

        [Fact]
        public void A_search_page_is_followed_to_its_results_and_a_missing_count_is_an_error()
        {
            PutSale();
            Cache.Put("https://fineart.ha.com/c/search.zx?saleNo=5001", "<html></html>", null, "ResponseUri: " + Sale);
            Assert.Equal(3, ((IEvent)Run("https://fineart.ha.com/c/search.zx?saleNo=5001", CrawlType.Details)).Lots.Count());

            Cache.Put("https://fineart.ha.com/c/search.zx?saleNo=5003", "<html></html>", null, "ResponseUri: https://fineart.ha.com/c/search.zx?saleNo=5003");
            var parser = Run("https://fineart.ha.com/c/search.zx?saleNo=5003", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, parser.Status);

            Cache.Put("https://fineart.ha.com/c/search-results.zx?saleNo=5004&erpp=50&No=0&searchView=list", Welcome);
            parser = Run("https://fineart.ha.com/c/search-results.zx?saleNo=5004", CrawlType.Details);
            Assert.Equal("Failed to get total_lots element.", parser.Errors.Single().UserMessage);
        }
    }
}
