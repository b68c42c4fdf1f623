using System;
using System.Net;
using System.Text.RegularExpressions;

namespace CalleNix.Helpers
{
    public static class Extentions
    {
        public static HttpRequest CreateRequest(this Uri uri)
        {
            return new HttpRequest(uri);
        }

        public static HttpResponse GetHttpResponse(this HttpRequest req)
        {
            return HTTPHelper.GetString(req);
        }

        public static string HtmlDecode(this string txt)
        {
            return WebUtility.HtmlDecode(txt);
        }

        /// <summary>
        /// Line breaks and block ends become new lines, other tags are dropped and entities
        /// decoded.
        /// </summary>
        public static string HtmlToText(this string html)
        {
            if (html == null) return null;
            string txt = Regex.Replace(html, @"<\s*br\s*/?\s*>|</\s*(p|div|li|tr|h\d)\s*>", "\n", RegexOptions.IgnoreCase);
            return ClearHTML(txt).HtmlDecode();
        }

        /// <summary>
        /// Drops the tags and keeps their text.
        /// </summary>
        public static string ClearHTML(this string html)
        {
            if (html == null) return null;
            return Regex.Replace(html, @"<[^>]*>", "");
        }

        /// <summary>
        /// only_year: the text is a year and nothing else, with an optional qualifier such as
        /// circa, 's, or a range end. Otherwise the first four digits in the text are read. Either
        /// way the year must lie from 1000 to the current year.
        /// </summary>
        public static bool IsValidYear(this string txt, bool only_year)
        {
            if (txt == null) return false;
            if (only_year && !Regex.IsMatch(txt, @"^\s*((" + CreatedHelper.pre_year_keyword_re + @"|early)[\s\-]*)*\d{4}['s]*(\s?(-|to)\s?(\d{4}|\d{1,2}))?\s*$", RegexOptions.IgnoreCase))
                return false;
            return ParserHelper.is_valid_year(txt);
        }

        public static string JoinArray(this string[] arr, string separator)
        {
            return string.Join(separator, arr);
        }

        /// <summary>
        /// Escapes the regex metacharacters so the text matches itself; white space is kept as it
        /// is, so callers can still widen it.
        /// </summary>
        public static string to_regex_string(this string txt)
        {
            return Regex.Replace(txt, @"[\\^$.|?*+()\[\]{}]", @"\$0");
        }

        public static string TrimApostrophe(this string txt)
        {
            return txt.Trim('\'', '’', '‘');
        }

        /// <summary>
        /// Case-insensitive: whether part appears inside txt.
        /// </summary>
        public static bool is_contained(this string txt, string part)
        {
            return txt.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
