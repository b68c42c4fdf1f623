using System;
using System.IO;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class WrightTests
    {
        const string Sale = "https://www.wright20.com/auctions/2019/05/modern-design-sale";
        const string Lot12 = Sale + "/12-walnut-table";

        /// <summary>
        /// The lot page fixture with its is_withdrawn value replaced.
        /// </summary>
        static string LotPage(string is_withdrawn)
        {
            string page = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pages", "Wright", "lot.html"));
            return page.Replace("\"is_withdrawn\":0", "\"is_withdrawn\":" + is_withdrawn);
        }

        static WrightTests()
        {
            Cache.PutPage(Sale, "Wright/event.html");
            Cache.PutPage(Lot12, "Wright/lot.html");
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            Assert.Equal(new[] { Lot12, Sale + "/13-glass-lamp" }, ev.Lots.Select(l => l.URL.ToString()));
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            var lot = (ILotDetails)Run(Lot12, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("Walnut Table", lot.Name);
            Assert.Equal("Ada Fenwick (1910-1985)", lot.Artist.FullSourceName);
            Assert.Equal("5000\u20137000", lot.Estimate);
            Assert.Equal("walnut, brass", lot.Medium);
            Assert.Equal("28 x 60 x 30 in", lot.Measure);
            Assert.Equal("1958", lot.Created);
            Assert.Equal("Private collection, Chicago", lot.Provenance);
            Assert.Equal("https://www.wright20.com/images/12.jpg", lot.Image);
            Assert.True(lot.Signed);
        }

        [Fact]
        public void Results_event_gives_its_result_lots()
        {
            var ev = (IEvent)Run(Sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            Assert.Equal(new[] { Lot12, Sale + "/13-glass-lamp" }, ev.Lots.Select(l => l.URL.ToString()));
            Assert.Equal(new[] { "12", "13" }, ev.Lots.Select(l => l.LotNum));
        }

        [Fact]
        public void Results_lot_gives_its_realized_price()
        {
            var lot = (ILot)Run(Lot12, CrawlType.Results);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("6250", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void A_result_lot_of_the_event_takes_its_price_from_the_event_page()
        {
            // The lot page is not in the cache: the price comes from the event page alone.
            const string sale = "https://www.wright20.com/auctions/2019/06/lighting-sale";
            Cache.Put(sale, "<div class=\"inner-container\"><div class=\"item\" data-index-type=\"grid\">"
                + "<a class=\"link\" href=\"/auctions/2019/06/lighting-sale/4-floor-lamp\">lamp</a><div class=\"text\">"
                + "<span class=\"lot_no\">4</span><div class=\"name\">Floor Lamp</div>"
                + "<div class=\"result\"><span class=\"caption_numberic_value\">$1,300</span></div></div></div></div>");
            var lot = ((IEvent)Run(sale, CrawlType.Results)).Lots.Single();
            ((IParser)lot).Init(new SiteCrawlParams { Url = lot.URL, Type = CrawlType.Results });
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("4", lot.LotNum);
            Assert.Equal("1300", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void A_view_event_url_with_a_five_character_id_is_parsed()
        {
            const string sale = "https://www.wright20.com/auctions/view/F00K6/F00K6";
            Cache.Put(sale, "<div class=\"inner-container\"><div class=\"item\" data-index-type=\"grid\">"
                + "<a class=\"link\" href=\"/auctions/view/F00K6/F00K6/7-bench\">bench</a><div class=\"text\">"
                + "<span class=\"lot_no\">7</span><div class=\"name\">Bench</div></div></div></div>");
            var ev = (IEvent)Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)ev).Status);
            Assert.Equal(sale + "/7-bench", ev.Lots.Single().URL.ToString());
        }

        [Fact]
        public void A_withdrawn_lot_is_reported_as_withdrawn()
        {
            const string url = Sale + "/14-side-chair";
            Cache.Put(url, LotPage("1"));
            Assert.True(((ILotDetails)Run(url, CrawlType.Details)).IsWithdrawn);
            Assert.True(((ILot)Run(url, CrawlType.Results)).IsWithdrawn);
        }

        [Fact]
        public void A_page_the_parser_cannot_read_is_an_error()
        {
            const string sale = "https://www.wright20.com/auctions/2019/07/empty-sale";
            const string lot = Sale + "/15-stool";
            Cache.Put(sale, "<html><body><div class=\"inner-container\"></div></body></html>");
            Cache.Put(lot, LotPage("\"yes\""));
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could not retrieve lots_col. Aborting.");
            var p = Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, p.Status);
            Assert.Contains(p.Errors, e => e.UserMessage == "Unexpected is_withdrawn value. Aborting.");
        }
    }
}
