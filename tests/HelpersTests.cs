/*
 * Checks the shared helpers on small fixed inputs: the HTTP helper's TLS setup and JSON post,
 * edition and medium detection, medium typing, estimate splitting, the null results of the text
 * helpers, and line splitting. Each test calls a static helper directly. Tests whose helpers can
 * report warnings get a parser from Parser() and check its Errors afterwards.
 */
using System;
using System.Net;
using CalleNix;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Xunit;

namespace Tests
{
    public class HelpersTests
    {
        // A fresh parser to take the helpers' warnings, as a site parser passes itself.
        static ParserBase Parser()
        {
            // Built through CalleNixFactory from a details-crawl URL. The cast gives the
            // ParserBase type that the helpers take for reporting.
            return (ParserBase)CalleNixFactory.CreateObject(new SiteCrawlParams { Url = new Uri("https://www.skinnerinc.com/auctions/2718/lots/12"), Type = CrawlType.Details });
        }

        [Fact]
        public void HTTP_leaves_SSL3_off_and_posts_JSON_as_UTF8()
        {
            // The third argument is the same body that is posted below. Its non-ASCII character
            // lets the test check that the body goes out as UTF-8.
            Cache.Put("https://json.test/api", "{\"ok\":1}", "{\"name\":\"Müller\"}");
            Assert.Equal("{\"ok\":1}", HTTPHelper.get_json_with_post_data(new Uri("https://json.test/api"), null, "{\"name\":\"Müller\"}"));
            // Masking with each flag isolates it, whatever other protocols are on. Ssl3 must be
            // clear and Tls12 set once the helper has run.
            Assert.Equal((SecurityProtocolType)0, ServicePointManager.SecurityProtocol & SecurityProtocolType.Ssl3);
            Assert.NotEqual((SecurityProtocolType)0, ServicePointManager.SecurityProtocol & SecurityProtocolType.Tls12);
        }

        [Fact]
        public void A_bare_edition_number_is_found()
        {
            // With no parser passed, a bare 12/50 at the end of the line is returned as written. A
            // line with no number pair gives null.
            Assert.Equal("12/50", EditionHelper._get_Edition(null, "Lithograph in colours, 12/50"));
            Assert.Null(EditionHelper._get_Edition(null, "one of two panels"));
        }

        [Fact]
        public void Untranslated_words_are_not_repeated()
        {
            // Italian "a" is "on": repeating "paper" after it read as "paper a paper on paper".
            Assert.False(MediumHelper.is_medium_line("studio a paper"));
        }

        [Fact]
        public void Medium_types_reach_their_own_entries()
        {
            // Each phrase must reach its own category string. The two print processes both map to
            // Photography, while silkscreen maps to prints.
            Assert.Equal("Film, Video & Digital Media", MediumType.get_Medium_Type("16mm film"));
            Assert.Equal("Photography", MediumType.get_Medium_Type("gelatin silver print"));
            Assert.Equal("Photography", MediumType.get_Medium_Type("chromogenic print"));
            Assert.Equal("Prints & Graphic Art", MediumType.get_Medium_Type("silkscreen"));
        }

        [Fact]
        public void Estimates_with_one_currency_symbol_or_spaced_dashes_are_read()
        {
            var pb = Parser();
            string estimate, currency;
            // The symbol is split off as the currency, and the range keeps its commas and dash. In
            // the spaced form the currency may keep padding, so it is trimmed before comparing.
            // Neither call may add a warning to pb.Errors.
            ParserHelper.get_estimate(pb, "$5,000-7,000", out estimate, out currency);
            Assert.Equal("5,000-7,000", estimate);
            Assert.Equal("$", currency);
            ParserHelper.get_estimate(pb, "$ 2500 - 3000", out estimate, out currency);
            Assert.Equal("2500 - 3000", estimate);
            Assert.Equal("$", currency.Trim());
            Assert.Empty(pb.Errors);
        }

        [Fact]
        public void Text_helpers_give_null_for_no_text()
        {
            var div = ParserHelper.HtmlNode_from_String("<div><b>bold</b></div>");
            // The div has only an element child and no text of its own, so the first-text helper
            // gives null. The following-text helper gives null too, because nothing follows the
            // <b>.
            Assert.Null(ParserHelper.get_inner_first_text_only(div));
            Assert.Null(ParserHelper.get_folowing_text(div.FirstChild));
        }

        [Fact]
        public void Lines_split_at_periods_but_not_at_non_breaking_delimiters()
        {
            // A period followed by a space splits the line. In the second call the cm. pattern
            // protects that period, so the line stays whole.
            Assert.Equal(new[] { "Oil on canvas", "Signed lower right" }, SplitterHelper.resplit_desc_lines(new[] { "Oil on canvas. Signed lower right" }));
            Assert.Equal(new[] { "30 CM. Oil on canvas" }, SplitterHelper.split_not_inside_brackets(Parser(), "30 CM. Oil on canvas", new[] { @"\. " }, new[] { @"cm\." }));
        }
    }
}
