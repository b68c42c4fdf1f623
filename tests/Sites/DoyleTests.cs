/*
 * Checks the Doyle parser. The event reads a header of the form "Displaying Results a - b of
 * total" and a pager, then lists lots page by page. Catalogue lots keep the listing's values in
 * event_ fields, while the lot page supplies the lot's own values. Page builds a listing of any
 * size, so paging and the count check can be shown with 181 lots over two pages of 180. Inline
 * pages show the abort on a missing header and a title read from the last line.
 */
using System;
using System.Linq;
using System.Text;
using CalleNix;
using CalleNix.Interfaces;
using CalleNix.Sites.Doyle;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class DoyleTests
    {
        const string Sale = "https://doyle.com/auctions/19001/catalogue";
        const string Lot = "https://doyle.com/auctions/19001/catalogue/12-otto-brandl-harbor-at-dusk";

        /// <summary>
        /// The same stored listing is cached under both the bare address and ?page=0.
        /// </summary>
        static void PutSale()
        {
            Cache.PutPage(Sale, "Doyle/event.html");
            Cache.PutPage(Sale + "?page=0", "Doyle/event.html");
        }

        [Fact]
        public void Catalogue_event_gives_its_lots()
        {
            PutSale();
            // The cast to DoyleLot is needed to reach the event_ fields, which the interface does
            // not expose.
            var lots = ((IEvent)Run(Sale, CrawlType.Details)).Lots.Cast<DoyleLot>().ToList();
            Assert.Equal(new[] { Lot, "https://doyle.com/auctions/19001/catalogue/13-ana-moetu-tide-study" }, lots.Select(l => l.URL.ToString()));
            // The listing's values wait in the event_ fields; the lot page gives the lot's own.
            Assert.Equal(new[] { "12", "13" }, lots.Select(l => l.event_LotNum));
            Assert.Equal("$800 - $1,200", lots[1].event_Estimate);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Lot, "Doyle/lot.html");
            var lot = (ILotDetails)Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, ((IParser)lot).Status);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("Otto Brandl (Norwegian, 1890-1961)", lot.Artist.FullSourceName);
            Assert.Equal("Harbor at Dusk", lot.Name);
            Assert.Equal("1931", lot.Created);
            Assert.Equal("Oil on canvas", lot.Medium);
            Assert.Equal("24 x 30 inches", lot.Measure);
            Assert.True(lot.Signed);
            Assert.Equal("Private Collection, Oslo", lot.Provenance);
            Assert.Equal("Harbor Society, Oslo", lot.ExhibitionHistory);
            Assert.Equal("$3,000-5,000", lot.Estimate);
            Assert.Equal("Minor wear to the frame.", lot.Condition);
            Assert.Equal("https://doyle.com/sites/default/files/lots/19001-12.jpg", lot.Image);
        }

        [Fact]
        public void Results_event_gives_the_result_lots_and_none_for_an_unsold_lot()
        {
            PutSale();
            var lots = ((IEvent)Run(Sale, CrawlType.Results)).Lots.ToList();
            Assert.Equal(new[] { "12", "13" }, lots.Select(l => l.LotNum));
            Assert.Equal("4,375", lots[0].Realized);
            Assert.Equal("$", lots[0].Currency);
            // Lot 13 has no price in the listing, so its realized price is null.
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Results_lot_gives_realized_and_currency()
        {
            Cache.PutPage(Lot, "Doyle/lot.html");
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("4,375", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        /// <summary>
        /// Every built page carries the header with total 181 and a "Last" link to ?page=1. It then
        /// adds count article rows numbered from first.
        /// </summary>
        static string Page(int first, int count)
        {
            var html = new StringBuilder("<div class='view-header'>Displaying Results 1 - 180 of 181</div><ul><li class='pager__item'><a href='?page=1'>Last</a></li></ul><div class='lot-row row'>");
            for (int i = first; i < first + count; i++)
                html.Append("<article><h4>Lot " + i + "</h4><h3><a href='/auctions/19002/catalogue/" + i + "'>x</a></h3><div class='col-sm-12'></div></article>");
            return html.Append("</div>").ToString();
        }

        [Fact]
        public void A_sale_is_paged_through_and_a_missing_header_is_an_error()
        {
            const string sale = "https://doyle.com/auctions/19002/catalogue";
            // The bare address holds the header and pager but no rows; the rows come from the
            // items_per_page=180 pages.
            Cache.Put(sale, Page(1, 0));
            Cache.Put(sale + "?page=0&items_per_page=180", Page(1, 180));
            // Page 1 holds the 181st lot, so 180 + 1 = 181 lots match the header total and no
            // error is logged.
            Cache.Put(sale + "?page=1&items_per_page=180", Page(181, 1));
            var parser = Run(sale, CrawlType.Results);
            var lots = ((IEvent)parser).Lots;
            Assert.Equal(181, lots.Count());
            Assert.Equal("181", lots.Last().LotNum);
            Assert.Empty(parser.Errors);

            // A page without the header aborts the event.
            Cache.Put("https://doyle.com/auctions/19003/catalogue", "<html></html>");
            parser = Run("https://doyle.com/auctions/19003/catalogue", CrawlType.Details);
            Assert.Equal(ParseStatus.Error, parser.Status);
            Assert.Equal("Couldn't get total_el. Aborting.", parser.Errors.Single().UserMessage);
        }

        [Fact]
        public void A_lot_number_followed_by_words_and_a_title_on_the_last_line_are_read()
        {
            const string lot = "https://doyle.com/auctions/19001/catalogue/14-ana-moetu-tide-study";
            // "Lot 14 Property of a Lady" yields only the number 14. The artist comes from the
            // next line and the title from the last line.
            Cache.Put(lot, "<p class='lot-details-p'>Lot 14 Property of a Lady<br>Ana Moetu<br>Tide Study</p>");
            var parser = (ILotDetails)Run(lot, CrawlType.Details);
            Assert.Equal("14", parser.LotNum);
            Assert.Equal("Ana Moetu", parser.Artist.FullSourceName);
            Assert.Equal("Tide Study", parser.Name);
        }

        [Fact]
        public void A_page_without_lot_rows_and_a_results_event_whose_sale_fails_are_reported()
        {
            const string sale = "https://doyle.com/auctions/19004/catalogue";
            // The header total is 2, but there is no lot-row div, so 0 lots are found and the
            // count mismatch is logged.
            Cache.Put(sale, "<div class='view-header'>Displaying Results 1 - 2 of 2</div>");
            Cache.Put(sale + "?page=0", "<div class='view-header'>Displaying Results 1 - 2 of 2</div>");
            var parser = Run(sale, CrawlType.Details);
            Assert.Empty(((IEvent)parser).Lots);
            Assert.Contains(parser.Errors, e => e.UserMessage == "n_lots (0) != total_lots (2)");

            Cache.Put("https://doyle.com/auctions/19003/catalogue", "<html></html>");
            parser = Run("https://doyle.com/auctions/19003/catalogue", CrawlType.Results);
            Assert.Equal(ParseStatus.Error, parser.Status);
            Assert.Contains(parser.Errors, e => e.UserMessage == "Couldn't get total_el. Aborting.");

            PutSale();
            // A limit of 1 keeps only lot 12.
            var limited = RunWithMax(Sale, CrawlType.Results, 1);
            Assert.Equal(new[] { "12" }, limited.Lots.Select(l => l.LotNum));
        }
    }
}
