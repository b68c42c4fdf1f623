/*
 * Static, stateless helpers that pull lot fields out of scraped HTML nodes and text lines: names
 * with a trailing year removed, artist names, living-year ranges, description lines split at line
 * breaks, following or leading text of a node, and price estimates with their currency. Most
 * string work runs through RegexHelper, so those patterns share its case-insensitive, single-line
 * options. match_living_years produces the Match that is_match_living_years judges, and that in
 * turn uses is_valid_year. get_estimate is the only method that reports back, sending a warning to
 * the given ParserBase when the two currency parts differ.
 */
using HtmlAgilityPack;
using CalleNix;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace CalleNix.Helpers
{
    public static class ParserHelper
    {
        /// <summary>
        /// Currency is the non-digit run before a final digits-and-commas price, so "USD 12,000"
        /// gives currency "USD " with its space.
        /// </summary>
        public const string realized_re = @"(?<currency>[^\d]+)\s*(?<price>[\d,]+)\s*$";

        /// <summary>
        /// Matches a known section word followed by a colon anywhere in a line; case sensitivity
        /// depends on the caller's options.
        /// </summary>
        public const string description_headers_re = @"(provenance|exhibitions?|report|note|publisher|literature|printer|ward):";

        #region  Lot Name
        public static string fix_name(string name)
        {
            name = name.HtmlDecode().Trim();
            // remove the right handler of the name
            string toRemove = RegexHelper.GetValue(@"(?<name>[\s,\.]*[\d]{4}[\s,\.]*$)", name, "name");
            if (toRemove != null)
                name = name.Substring(0, name.Length - toRemove.Length);

            return name;
        }
        #endregion

        #region artist-year
        public static string remove_artist_year(string artist_line)
        {
            // Keeps text up to the first "(" or digit, so "Artist Name (1900-1980)" gives "Artist
            // Name"; a line starting with a digit or "(" has no match, and Trim on the null result
            // throws.
            return RegexHelper.GetValue(@"(?<artist>[^(\d]+)", artist_line, "artist").Trim();
        }
        #endregion

        #region Created
        public static bool extract_Created_from_Field(ref string line, out string created, ILotDetails lot = null)
        {
            bool ok;
            // CreatedHelper may change line through ref as well as setting created.
            ok = CreatedHelper.extract_Created_from_Field(ref line, out created, lot);
            return ok;
        }
        #endregion

        #region next_br
        public static List<string> get_description_list(HtmlNode lot_description_el)
        {
            var description_list = new List<string>();
            bool is_br = false;
            // is_br is true when the previous child was not a <br>, so adjacent non-br nodes join
            // into one entry and each <br> starts the next; "a<b>b</b><br>c" gives "ab" and "c",
            // and repeated <br> tags add no empty entries.
            foreach (HtmlNode line in lot_description_el.ChildNodes)
            {
                if (line.Name == "br")
                {
                    is_br = false;
                    continue;
                }
                var desc = line.InnerText.HtmlDecode();
                if (is_br)
                {
                    description_list[description_list.Count - 1] += desc;
                }
                else
                {
                    description_list.Add(desc.TrimStart());
                }
                is_br = true;
            }
            // Only the first piece of each entry is start-trimmed, so the last entry gets a full
            // Trim here.
            if (description_list.Count > 0)
                description_list[description_list.Count - 1] = description_list[description_list.Count - 1].Trim();
            return description_list;
        }
        #endregion

        public static string StripSlashes(string InputTxt)
        {
            string Result = InputTxt;
            try
            {
                // Removes a backslash placed before any character of the listed class and keeps
                // that character; on any exception, including null input, the message is printed
                // and the input is returned unchanged.
                Result = System.Text.RegularExpressions.Regex.Replace(InputTxt, @"(\\)([\000\010\011\012\015\032\042\047\134\140])", "$2");
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return Result;
        }
        #region get folowing text
        public static string get_folowing_text(HtmlNode el)
        {
            string str = null;
            bool ve = false;
            // When a nested div/div/div follows, only that first one is read (ve forces a single
            // pass); otherwise sibling nodes are read one after another.
            var ve_el = el.SelectSingleNode(@"./following-sibling::div/div/div");
            if (ve_el != null)
            {
                el = ve_el;
                ve = true;
            }
            else
            {
                el = el.NextSibling;
            }
            // Walking stops at the first sibling whose name fails this pattern or at the end of
            // the siblings.
            while (el != null && Regex.IsMatch(el.Name, @"^#text|br|em|i|p|div$"))
            {
                var t = el.InnerHtml.HtmlDecode().HtmlToText();

                if (t != "")
                {
                    str += t;
                }
                else if (Regex.IsMatch(el.Name, @"^br|div$"))
                {
                    str += "\n";
                }
                el = el.NextSibling;
                if (ve) break;
            }
            // Null means nothing was collected, which differs from an empty string.
            return str == null ? null : str.Trim();
        }



        public static string get_inner_first_text(HtmlNode el)
        {
            int i = 1;
            while (true)
            {
                // XPath text() positions start at 1; whitespace-only direct text nodes are
                // skipped, and null comes back once they run out.
                var node = el.SelectSingleNode(string.Format(@"./text()[{0}]", i));
                if (node == null)
                {
                    return null;
                }
                var str = node.InnerText.Trim();
                if (str != "")
                {
                    return str;
                }
                ++i;
            }
        }
        public static string get_inner_first_text_only(HtmlNode el)
        {
            string str = null;
            // Gathers leading direct text, turning <br> into a newline and stopping at the first
            // other element, so "Foo<br>Bar<span>x</span>" gives "Foo\nBar".
            foreach (var item in el.ChildNodes)
            {
                if (Regex.IsMatch(item.Name, "^#text$"))
                {
                    str += item.InnerText;
                }
                else if (Regex.IsMatch(item.Name, "^br$"))
                {
                    str += "\n";
                }
                else
                {
                    break;
                }
            }
            return str == null ? null : str.Trim();
        }
        #endregion
        public static Match match_living_years(string artist_city_and_living_years)
        {
            // Case-insensitive; it accepts "date unknown", "century", an optional
            // born/b./circa/around prefix with a four-digit birthday and an optional dash range
            // ending in two or four digits, or "B."/"N." before four digits; on "Paris, 1850-1920"
            // it gives living_years "1850-1920" and birthday "1850".
            string re = @"(^|\W)(?<living_years>((date unknown)|century|((((((born|b\.)(\s+\w+){0,2}))|circa|around)\s+)?(?<birthday>\d{4}(/\d{1,2}|\(\?\))?))(\s*(-|–)\s*((died|after|before|circa|c\.)\s+)?(\d{2}|\d{4}))?)|((B|N)\.\s*(?<birthday>\d{4})))(\W|$)";
            Match m = Regex.Match(artist_city_and_living_years, re, RegexOptions.IgnoreCase);
            return m;
        }

        public static bool is_match_living_years(Match match)
        {
            if (!match.Success) return false;
            var all = match.Groups["living_years"].Value;
            var birthday = match.Groups["birthday"].Value;
            // A birthday in range settles it at once; otherwise, the text must pass the
            // IsValidYear checks and must not be only two to four digits.
            if (is_valid_year(birthday))
            {
                return true;
            }
            if (all.IsValidYear(true) || !all.IsValidYear(false))
            {
                return false;
            }
            if (Regex.IsMatch(all, @"^\d{2,4}$"))
            {
                return false;
            }
            return true;
        }

        public static bool is_valid_year(string year)
        {
            int year_int;
            // Takes the first four-digit run, so "c. 1875" gives 1875; 875 and any year after the
            // current one are rejected, and an input with no four digits fails the parse.
            bool ok = int.TryParse(RegexHelper.GetValue(@"(?<year_4_digits>\d{4})", year, "year_4_digits"), out year_int);
            if (!ok) return false;
            if (year_int < 1000 || year_int > DateTime.Now.Year) return false;
            return true;
        }

        public static HtmlNode HtmlNode_from_String(string s)
        {
            HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(s);
            // Returns the document's first child, which can be a text node when the string starts
            // with text or whitespace, and null for an empty string.
            return htmlDoc.DocumentNode.FirstChild;
        }

        // "?$5,000-7,000", "$ 2500 - 3000", "?€450-650"
        // "€40-Є60", "€4.000-6.000", "US$20,000 - 30,000"
        public static void get_estimate(ParserBase pb, string estimate_txt, out string estimate, out string currency, string prec_str = "")
        {
            // Both outputs stay null when the text does not fit "currency, price, dash, optional
            // currency, optional price"; a single price with no dash does not match.
            estimate = currency = null;
            // prec_str is put into the pattern as raw regex, so its metacharacters act as pattern
            // syntax.
            var estimate_m = Regex.Match(estimate_txt,
                @"^" + prec_str + @"\s*" +
                @"(?<cur1>[^\d]+)" +
                @"(?<price1>[\d,]+)" +
                @"(?<dash>\s*\-\s*)" +
                @"(?<cur2>[^\d]*)" +
                @"(?<price2>[\d,]*)$");
            if (estimate_m.Success)
            {
                // The dash keeps its spaces: "US$20,000 - 30,000" gives estimate "20,000 - 30,000"
                // and currency "US$".
                estimate = estimate_m.Groups["price1"].Value + estimate_m.Groups["dash"].Value + estimate_m.Groups["price2"].Value;
                var cur1 = estimate_m.Groups["cur1"].Value;
                var cur2 = estimate_m.Groups["cur2"].Value;
                // The second currency wins when present, so "€40-Є60" gives "Є" and the warning
                // below.
                currency = cur2 == "" ? cur1 : cur2;
                if (currency != null && currency != cur1)
                {
                    pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Unexpected Currency values."));
                }
            }
        }
    }
}
