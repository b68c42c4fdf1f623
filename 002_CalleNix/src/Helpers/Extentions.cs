using System;
using System.Net;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Newtonsoft.Json;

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
        /// Decodes twice, for text that was encoded twice, and makes non-breaking spaces plain.
        /// </summary>
        public static string HtmlFixAndDecode(this string txt)
        {
            return txt.HtmlDecode().HtmlDecode().Replace('\u00a0', ' ');
        }

        public static string HtmlToText(this string html)
        {
            return html.ClearHTML(true);
        }

        /// <summary>
        /// Drops the tags and keeps their text, trimmed. keep_lines turns line breaks and block
        /// ends into new lines first; html_decode decodes the entities.
        /// </summary>
        public static string ClearHTML(this string html, bool keep_lines = false, bool html_decode = true)
        {
            if (html == null) return null;
            if (keep_lines)
                html = Regex.Replace(html, @"<\s*br\s*/?\s*>|</\s*(p|div|li|tr|h\d)\s*>", "\n", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<[^>]*>", "");
            return (html_decode ? html.HtmlDecode() : html).Trim();
        }

        public static string[] split_br(this string html)
        {
            return Regex.Split(html, @"<\s*br\s*/?\s*>", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Trims and folds every run of white space into one space.
        /// </summary>
        public static string Trim2(this string txt)
        {
            return txt.Shrink_WhiteSpaces();
        }

        /// <summary>
        /// Null, empty or blank text gives null; anything else is trimmed.
        /// </summary>
        public static string TrimIfNotEmpty(this string txt)
        {
            return string.IsNullOrWhiteSpace(txt) ? null : txt.Trim();
        }

        /// <summary>
        /// Drops the punctuation and white space at the end.
        /// </summary>
        public static string truncate_punctuation(this string txt)
        {
            return txt == null ? null : Regex.Replace(txt, @"[\s.,;:]+$", "");
        }

        public static bool Contains(this string txt, string part, StringComparison comparison)
        {
            return txt.IndexOf(part, comparison) >= 0;
        }

        public static bool IsNullOrEmpty(this HtmlNodeCollection col)
        {
            return col == null || col.Count == 0;
        }

        public static T JsonToObject<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Runs action on obj and hands obj on, so a call chain can set a property.
        /// </summary>
        public static T Set<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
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
            return txt.Contains(part, StringComparison.OrdinalIgnoreCase);
        }
    }
}
