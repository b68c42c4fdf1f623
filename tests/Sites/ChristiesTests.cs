/*
 * Checks the Christie's parser against cached pages and API replies. An event crawl reads the sale
 * page with "&pg=all", the lot list page and the print page, then posts to the lot API once per
 * page. EventLots caches all of these before Run and is shared by the Details and Results tests.
 * Lot pages are read with "&lid=1&sc_lang=en" added and also use the print page. The remaining
 * tests use inline HTML to show the withdrawn case, the abort messages and picking the medium out
 * of plain lines.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class ChristiesTests
    {
        const string Sale = "https://www.christies.com/lotfinder/searchresults.aspx?intsaleid=2734";
        const string Lot = "https://www.christies.com/lotfinder/lot_details.aspx?objectid=501";

        /// <summary>
        /// The print page of the sale, read by the event and by a lot page that links the sale.
        /// </summary>
        static void PutPrintPage()
        {
            Cache.PutPage("http://www.christies.com/lotfinder/print_sale.aspx?saleid=2734&lid=1", "Christies/print.html");
        }

        /// <summary>
        /// Two API replies share one address and differ only by this body. So the body must match
        /// what the parser sends character for character, including the sid and the page number.
        /// </summary>
        static string ApiPost(int page)
        {
            return "{ 'StrUrl' : 'http://www.christies.com/Salelanding/index.aspx?intSaleID=2734&sc_lang=en&sid=5f2c-77a1&action=paging&pg=" + page
                + "&selectedids=', 'PageSize' :'30', 'ClientGuid' :'','GeoCountryCode' :'IL' ,'LanguageID' :'1', 'IsLoadAll' :'1' , 'SearchType' : 'salebrowse' }";
        }

        /// <summary>
        /// The sale page, the lot list page holding the sid, the print page and the two pages of
        /// the lot API: TotalRecords is 3 and the first page holds 2, so the event asks for page 2.
        /// </summary>
        static ILot[] EventLots(CrawlType type)
        {
            Cache.PutPage(Sale + "&pg=all", "Christies/sale.html");
            Cache.PutPage("http://www.christies.com/AjaxPages/SaleLanding/DisplayLotList.aspx?intsaleid=2734&lid=1", "Christies/lotlist.html");
            PutPrintPage();
            const string api = "http://www.christies.com/interfaces/LotFinderAPI/SearchResults.asmx/GetSaleLandingLots";
            // Pages 1 and 2 are cached under the same URL and told apart only by the POST body.
            Cache.PutPage(api, "Christies/lots1.json", ApiPost(1));
            Cache.PutPage(api, "Christies/lots2.json", ApiPost(2));
            var ev = Run(Sale, type);
            Assert.Equal(ParseStatus.Success, ev.Status);
            return ((IEvent)ev).Lots.ToArray();
        }

        [Fact]
        public void Catalogue_event_gives_the_lots_of_both_api_pages()
        {
            var lots = EventLots(CrawlType.Details);
            Assert.Equal(new[] { "1", "2", "3" }, lots.Select(l => l.LotNum));
            // The first lot's URL equals the lot_details address for objectid 501 that the lot
            // tests use.
            Assert.Equal(new Uri(Lot), lots[0].URL);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            PutPrintPage();
            // The lot page is cached under the address with the appended suffix, while Run is
            // given the bare address.
            Cache.PutPage(Lot + "&lid=1&sc_lang=en", "Christies/lot.html");
            var parser = Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("Mara Quell (1901-1977)", lot.Artist.FullSourceName);
            Assert.Equal("Harbour Morning", lot.Name);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("24 x 36 in. (61 x 91.5 cm.)", lot.Measure);
            Assert.Equal("1952", lot.Created);
            Assert.True(lot.Signed);
            Assert.Equal("10,000 - 15,000", lot.Estimate);
            Assert.Equal("https://www.christies.com/img/lotimages/501x.jpg", lot.Image);
            Assert.Equal("Private collection, Leeds", lot.Provenance);
            Assert.Equal("A calm sea.", lot.CatalogueNotes);
            Assert.Equal("Good", lot.Condition);
        }

        [Fact]
        public void Results_event_keeps_the_realized_prices_and_withdrawals_of_the_api()
        {
            var lots = EventLots(CrawlType.Results);
            Assert.Equal(new[] { "1", "2", "3" }, lots.Select(l => l.LotNum));
            // The dollar price in brackets is preferred to the sale's own currency.
            Assert.Equal("12,500", lots[0].Realized);
            Assert.Equal("USD", lots[0].Currency);
            // Lot 2 is withdrawn in the API data, so it carries no realized price.
            Assert.True(lots[1].IsWithdrawn);
            Assert.Null(lots[1].Realized);
            Assert.Equal("2,500", lots[2].Realized);
        }

        [Fact]
        public void Results_lot_gives_its_realized_price()
        {
            PutPrintPage();
            Cache.PutPage(Lot + "&lid=1&sc_lang=en", "Christies/lot.html");
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("1", lot.LotNum);
            Assert.Equal("12,500", lot.Realized);
            // The lot page gives the currency as the symbol "$", unlike the event's "USD".
            Assert.Equal("$", lot.Currency);
            Assert.False(lot.IsWithdrawn);
        }

        [Fact]
        public void A_withdrawn_lot_page_has_no_price()
        {
            const string lot = "https://www.christies.com/lotfinder/lot_details.aspx?objectid=502";
            // The page holds only the lot number, the title and the withdrawal text, which is
            // enough for a Results lot with no price.
            Cache.Put(lot + "&lid=1&sc_lang=en", "<h6 id='lotNumber'>Lot 2</h6><h2 id='main_center_0_lblLotSecondaryTitle'>Dune</h2><p>This lot has been withdrawn</p>");
            var res = (ILot)Run(lot, CrawlType.Results);
            Assert.Equal("2", res.LotNum);
            Assert.True(res.IsWithdrawn);
            Assert.Null(res.Realized);
        }

        [Fact]
        public void A_sale_page_without_its_id_or_a_lot_page_without_its_number_is_an_error()
        {
            const string sale = "https://www.christies.com/salelanding/index.aspx?sid=1";
            // The form action has no intsaleid, so the event aborts with that single error.
            Cache.Put(sale + "&pg=all", "<form id='mainform' action='/salelanding/index.aspx'></form>");
            var ev = Run(sale, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Equal("Could Not get intsaleid. Aborting", ev.Errors.Single().UserMessage);

            const string lot = "https://www.christies.com/lotfinder/lot_details.aspx?objectid=599";
            // The page has a title but no lotNumber element, which aborts the lot.
            Cache.Put(lot + "&lid=1&sc_lang=en", "<h2 id='main_center_0_lblLotSecondaryTitle'>Dune</h2>");
            var res = Run(lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Error, res.Status);
            Assert.Equal("lot_number_el Not Found. Aborting.", res.Errors.Single().UserMessage);
        }

        [Fact]
        public void Results_event_reports_the_sale_error()
        {
            const string sale = "https://www.christies.com/salelanding/index.aspx?sid=1";
            Cache.Put(sale + "&pg=all", "<form id='mainform' action='/salelanding/index.aspx'></form>");
            // The Results event reports the same abort as the catalogue event.
            var ev = Run(sale, CrawlType.Results);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Could Not get intsaleid. Aborting");
        }

        [Fact]
        public void The_medium_is_found_from_the_lines_alone()
        {
            // The helper type is loaded by name from the parser's assembly. It is created with
            // nonPublic set to true, so a non-public constructor can be used. get_Medium is then
            // called directly.
            var fields = (ILotFields)Activator.CreateInstance(typeof(IParser).Assembly.GetType("CalleNix.Sites.Christies.ChristiesHelperRegFields"), true);
            // Given a title line, a medium line and a size line, only the medium line is returned.
            Assert.Equal("oil on canvas", fields.get_Medium(new[] { "Harbour Morning", "oil on canvas", "24 x 36 in." }));
        }
    }
}
