/*
 * Tests of the lot and sale parser for one auction site. Pages come from the cache: a stored sale
 * page and lot page, plus inline React render scripts whose JSON lot objects set up the edge
 * cases. EventLots stores the sale fixture, runs it in the given crawl type, checks for success
 * and returns the lots, so the catalogue and results tests take the same path. Details runs are
 * checked for descriptive fields and Results runs for price and currency. The last two tests show
 * how null JSON fields, a missing maker list and a lot absent from the JSON come out: as null
 * fields, as a warning, or as an exception.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;
using static Tests.Cache;

namespace Tests.Sites
{
    public class PhillipsTests
    {
        const string Sale = "https://www.phillips.com/auctions/auction/NY010117";
        const string Lot = "https://www.phillips.com/detail/mara-quell/NY010117/12";

        /// <summary>
        /// The fixture must be stored before Run, since Run reads the sale page under the same URL.
        /// The cast to IEvent comes only after the Success check.
        /// </summary>
        static ILot[] EventLots(CrawlType type)
        {
            Cache.PutPage(Sale, "Phillips/event.html");
            var ev = Run(Sale, type);
            Assert.Equal(ParseStatus.Success, ev.Status);
            return ((IEvent)ev).Lots.ToArray();
        }

        [Fact]
        public void Catalogue_event_gives_its_lots_but_no_placeholders()
        {
            var lots = EventLots(CrawlType.Details);
            // Only lots 12 and 14 come back, in page order. The first lot's URL equals the Lot
            // constant, which ties the sale fixture to the lot fixture used below.
            Assert.Equal(new[] { "12", "14" }, lots.Select(l => l.LotNum));
            Assert.Equal(new Uri(Lot), lots[0].URL);
        }

        [Fact]
        public void Catalogue_lot_gives_its_fields()
        {
            Cache.PutPage(Lot, "Phillips/lot.html");
            var parser = Run(Lot, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, parser.Status);
            var lot = (ILotDetails)parser;
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("Mara Quell", lot.Artist.FullSourceName);
            // SourceUniqueID is a sequence, and this lot page yields exactly one ID.
            Assert.Equal(new[] { "4711" }, lot.Artist.SourceUniqueID);
            Assert.Equal("Blue Chair", lot.Name);
            Assert.Equal("oil on canvas", lot.Medium);
            Assert.Equal("24 x 30 in. (61 x 76.2 cm)", lot.Measure);
            Assert.Equal("circa 1965", lot.Created);
            Assert.True(lot.Signed);
            // The estimate is expected as the low and high values joined by a bare hyphen, with no
            // separators or currency.
            Assert.Equal("10000-15000", lot.Estimate);
            Assert.Equal("https://www.phillips.com/xigen/lotimg/mara-quell/NY010117/12", lot.Image);
            Assert.Equal("Good", lot.Condition);
            Assert.Equal("Private collection, Boston", lot.Provenance);
            Assert.Equal("Small Hall, Boston, 1966", lot.ExhibitionHistory);
            Assert.Equal("A late work.", lot.CatalogueNotes);
        }

        [Fact]
        public void Results_event_gives_the_prices_of_the_sale_page()
        {
            var lots = EventLots(CrawlType.Results);
            Assert.Equal(new[] { "12", "14" }, lots.Select(l => l.LotNum));
            // On the sale page the price is a plain digit string and the currency is the sign "$",
            // not a code.
            Assert.Equal("15000", lots[0].Realized);
            Assert.Equal("$", lots[0].Currency);
            // A hammerPlusBP of 0 is an unsold lot.
            Assert.Null(lots[1].Realized);
        }

        [Fact]
        public void Results_lot_gives_its_price()
        {
            Cache.PutPage(Lot, "Phillips/lot.html");
            // The Results run is cast straight to ILot without a status check; its number, price
            // and currency match those that the sale page gave for lot 12.
            var lot = (ILot)Run(Lot, CrawlType.Results);
            Assert.Equal("12", lot.LotNum);
            Assert.Equal("15000", lot.Realized);
            Assert.Equal("$", lot.Currency);
        }

        [Fact]
        public void A_lot_with_null_maker_medium_dimensions_and_sigEdtMan_gives_null_fields()
        {
            const string url = "https://www.phillips.com/detail/ivo-brandt/HK000118/5";
            // The render script holds one lot under auction.lots, with a detailLink equal to the
            // URL. Its maker, medium, dimensions and sigEdtMan are JSON nulls.
            Cache.Put(url, "ReactDOM.render(React.createElement(PhillipsReact.LotPage, {\"auction\":{\"lots\":[{\"lotNumberFull\":\"5\",\"detailLink\":\"" + url + "\",\"description\":\"Dune\",\"maker\":null,\"medium\":null,\"dimensions\":null,\"sigEdtMan\":null,\"currencySign\":\"HK$\",\"lowEstimate\":null,\"hammerPlusBP\":0,\"imagePath\":\"https://img.test/5.jpg\"}]}}), document.getElementById(\"react_lot\"));");
            var lot = Run(url, CrawlType.Details);
            Assert.Equal(ParseStatus.Success, lot.Status);
            Assert.Null(((ILotDetails)lot).Medium);
            Assert.Null(((ILotDetails)lot).Measure);
            Assert.Null(((ILotDetails)lot).Edition);
            // Artist is still created, since it is dereferenced here, but its name stays null.
            Assert.Null(((ILotDetails)lot).Artist.FullSourceName);
        }

        [Fact]
        public void A_lot_page_without_the_maker_list_warns_and_one_without_the_lot_throws()
        {
            // This page has a maker string but no maker list, an empty sigEdtMan, a null
            // lowEstimate and a hammerPlusBP of 0. Its only lot links to /3.
            const string page = "ReactDOM.render(React.createElement(PhillipsReact.LotPage, {\"auction\":{\"lots\":[{\"lotNumberFull\":\"3\",\"detailLink\":\"https://www.phillips.com/detail/ivo-brandt/HK000118/3\",\"description\":\"Dune\",\"maker\":\"Ivo Brandt\",\"sigEdtMan\":\"\",\"currencySign\":\"HK$\",\"lowEstimate\":null,\"hammerPlusBP\":0,\"imagePath\":\"https://img.test/3.jpg\"}]}}), document.getElementById(\"react_lot\"));";
            Cache.Put("https://www.phillips.com/detail/ivo-brandt/HK000118/3", page);
            var lot = Run("https://www.phillips.com/detail/ivo-brandt/HK000118/3", CrawlType.Details);
            Assert.Equal(ParseStatus.Success, lot.Status);
            // The failed MakerId lookup is kept as the only error, and the status stays Success.
            Assert.Equal("Failed to get Json data to extract MakerId.", lot.Errors.Single().UserMessage);
            // A null lowEstimate gives a null Estimate, and a hammerPlusBP of 0 gives a null
            // Realized.
            Assert.Null(((ILotDetails)lot).Estimate);
            Assert.Null(((ILotDetails)lot).Realized);

            Cache.Put("https://www.phillips.com/detail/ivo-brandt/HK000118/4", page);
            // The same page stored under /4 holds no lot for that URL, so the Results run throws
            // instead of recording an error; ThrowsAny accepts any exception type.
            var ex = Assert.ThrowsAny<Exception>(() => Run("https://www.phillips.com/detail/ivo-brandt/HK000118/4", CrawlType.Results));
            Assert.Equal("Couldn't find Lot in react_json.", ex.Message);
        }
    }
}
