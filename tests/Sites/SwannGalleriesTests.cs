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

        public void Dispose()
        {
            GeneralHelper.lots_per_page = lots_per_page;
        }

        static string Row(int lot)
        {
            return "<div class='wrdLatest'><li><div><ul><li><a href='https://catalogue.swanngalleries.com/Asp/FullCatalogue.asp?salelot=2502-" + lot
                + "&refno=8" + lot + "'><img class='lot_img'></a></li><li><p class='list_lot_num'></p><p>Lot " + lot + "</p></li></ul></div></li></div>";
        }

        // A listing page whose pager links pages 2..pages and then "next".
        static string Page(int first, int count, int pages)
        {
            var html = new StringBuilder("<div class='catalogue-pager'><table><tr><td><span><b>Page:</b><u><i>1</i></u>");
            for (int pg = 2; pg <= pages; pg++) html.Append("<a>" + pg + "</a>");
            html.Append(pages > 1 ? "<a title='Jump to next page'>&gt;</a>" : "").Append("</span></td></tr></table></div><div class='lot-list-container'><ul>");
            for (int i = first; i < first + count; i++) html.Append(Row(i));
            return html.Append("</ul></div>").ToString();
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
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
            Cache.Put(sale + "&ps=200&pg=1", Page(1, 200, 3));
            Cache.Put(sale + "&ps=200&pg=2", Page(201, 200, 0));
            Cache.Put(sale + "&ps=200&pg=3", Page(401, 1, 0));
            var lots = ((IEvent)Run(sale, CrawlType.Details)).Lots;
            Assert.Equal(401, lots.Count());
            Assert.Equal("401", lots.Last().LotNum);

            Cache.Put(sale + "&ps=200&pg=1", Page(1, 199, 3));
            var parser = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, parser.Status);
            Assert.Equal("number of lots found in Event page is not equal to lots_per_page", parser.Errors.Single().UserMessage);
        }
    }
}
