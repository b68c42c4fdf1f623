/*
 * Checks the parser for a seller's CSV product export, which turns each semicolon-separated row
 * into a lot. Run builds the parser through the factory and calls Init itself, always for a
 * details crawl. Lots caches the export before reading it. The tests cover the fields of a row,
 * falling back to the description for empty columns, rows with a wrong column count or an unclosed
 * quote, and quoted line breaks or CRLF line ends.
 */
using System;
using System.Linq;
using CalleNix;
using CalleNix.Interfaces;
using Xunit;

namespace Tests.Sites
{
    public class Catawiki_csvTests
    {
        const string Export = "https://export.net.catawiki.com/seller-7/api/productdataexport?key=abc";

        /// <summary>
        /// Creates the parser for the URL through the factory and calls Init with the same params.
        /// The returned parser has therefore already read the export.
        /// </summary>
        static IParser Run(string url)
        {
            var p = new SiteCrawlParams { Url = new Uri(url), Type = CrawlType.Details };
            var parser = CalleNixFactory.CreateObject(p);
            parser.Init(p);
            return parser;
        }

        static ILotDetails[] Lots()
        {
            Cache.PutPage(Export, "Catawiki_csv/export.csv");
            // Each call caches the export again, so every call starts from the same rows.
            return ((IEvent)Run(Export)).Lots.Cast<ILotDetails>().ToArray();
        }

        [Fact]
        public void Export_gives_a_lot_for_each_row()
        {
            var lots = Lots();
            Assert.Equal(new[] { "https://auction.catawiki.com/kavels/5551-blue-field", "https://auction.catawiki.com/kavels/5552-red-boat" },
                lots.Select(l => l.URL.ToString()));
            // The lot numbers are 1 and 2 while the links carry 5551 and 5552, so the number does
            // not come from the link.
            Assert.Equal(new[] { "1", "2" }, lots.Select(l => l.LotNum));
            Assert.Equal(new[] { "Blue Field", "Red Boat" }, lots.Select(l => l.Name));
        }

        [Fact]
        public void A_row_gives_the_lots_fields()
        {
            var lot = Lots()[0];
            Assert.Equal("Mara Velde", lot.Artist.FullSourceName);
            Assert.Equal("Acrylic on canvas", lot.Medium);
            Assert.Equal("1000 - 1500", lot.Estimate);
            Assert.Equal("1200", lot.Realized);
            // The currency here is the code EUR, and the estimate keeps the export's unseparated
            // numbers.
            Assert.Equal("EUR", lot.Currency);
            Assert.True(lot.Signed);
            Assert.Equal("2011", lot.Created);
            Assert.Equal("50 x 40 cm", lot.Measure);
            Assert.Equal("https://images.catawiki.com/5551.jpg", lot.Image);
            // A quoted field keeps its quotes in Description.
            Assert.Equal("\"A calm field; signed, 50 x 40 cm\"", lot.Description);
            // The second row has no Technique and no Signed: both come from the description.
            var second = Lots()[1];
            Assert.Equal("oil on board", second.Medium);
            Assert.False(second.Signed);
        }

        [Fact]
        public void A_broken_row_stops_the_export_with_an_error()
        {
            const string columns = "https://export.net.catawiki.com/seller-7/api/productdataexport?key=cols";
            // The header has two columns and the row has three, so the export stops at that row.
            Cache.Put(columns, "Link;Title\nhttps://auction.catawiki.com/kavels/1-a;A;extra\n");
            var ev = Run(columns);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Unexpected number of columns. Aborting.");

            const string quote = "https://export.net.catawiki.com/seller-7/api/productdataexport?key=quote";
            // The quote opened in the Title field is never closed before the data ends, so the
            // columns cannot be split.
            Cache.Put(quote, "Link;Title\nhttps://auction.catawiki.com/kavels/1-a;\"A; never closed\n");
            ev = Run(quote);
            Assert.Equal(ParseStatus.Error, ev.Status);
            Assert.Contains(ev.Errors, e => e.UserMessage == "Failed to extract columns. Aborting.");
        }

        [Fact]
        public void A_quoted_line_break_or_crlf_line_ends_keep_the_rows_whole()
        {
            const string breaks = "https://export.net.catawiki.com/seller-7/api/productdataexport?key=breaks";
            // The newline inside quotes belongs to the field. The row ends at the next unquoted
            // newline, which gives two lots.
            Cache.Put(breaks, "Link;Title;Description\nhttps://auction.catawiki.com/kavels/1-a;A;\"First line\nsecond line\"\nhttps://auction.catawiki.com/kavels/2-b;B;plain\n");
            var lots = ((IEvent)Run(breaks)).Lots.Cast<ILotDetails>().ToArray();
            Assert.Equal(new[] { "1", "2" }, lots.Select(l => l.LotNum));
            Assert.Equal("\"First line\nsecond line\"", lots[0].Description);
            Assert.Equal("B", lots[1].Name);

            const string crlf = "https://export.net.catawiki.com/seller-7/api/productdataexport?key=crlf";
            // CRLF line ends and a semicolon inside quotes must add neither a column nor an empty
            // row, and no error may be recorded.
            Cache.Put(crlf, "Link;Title;Description\r\nhttps://auction.catawiki.com/kavels/1-a;A;\"calm; blue\"\r\n");
            var ev = Run(crlf);
            Assert.Equal(ParseStatus.Success, ev.Status);
            Assert.Empty(ev.Errors);
            Assert.Equal("\"calm; blue\"", ((IEvent)ev).Lots.Cast<ILotDetails>().Single().Description);
        }
    }
}
