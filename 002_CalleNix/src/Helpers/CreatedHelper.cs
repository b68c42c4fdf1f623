/*
 * Extracts a creation date or year string for an auction lot from free description text, titles
 * and name fields. get_Created_form_Description_string splits the text into lines and tries
 * several year matchers on each line in a fixed order. Each hit goes into a shared result list as
 * "text-*-prefix". The list is then normalised with fix_Year, filtered and merged by the keywords
 * seen, and stripped of a shared leading keyword. If nothing is found, a "dated ... year (YYYY)"
 * search runs, then a line-based pattern. extract_Dates_from_Field parses "name, circa 1960-65"
 * style fields and also supplies the artist's own dates for two-digit year expansion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using CalleNix.Interfaces;
using System.Collections.Specialized;

namespace CalleNix.Helpers
{
    public class CreatedHelper
    {
        /// <summary>
        /// Qualifiers that may come right before a year; "ca?\." covers both "c." and "ca.".
        /// </summary>
        public const string pre_year_keyword_re = @"(um|circa|ca?\.|vers|late|before|after)";
        /// <summary>
        /// Accepts a four-digit year, a split form like "(19)65", or a standalone two-digit number,
        /// then optional apostrophes or "s", then an optional range end after "-" or "to" of four
        /// or one to two digits.
        /// </summary>
        private const string only_years_re = @"(\d{4}|\(\d{2}\)\d{2}|((?<!\d)\d{2}(?!\w)))['s]*(\s?(-|to)\s?(\d{4}|\d{1,2}))?";
        private const string only_4_digits_years_re = @"\d{4}['s]*(\s?(-|to)\s?(\d{4}|\d{1,2}))?";
        /// <summary>
        /// Captures any qualifier in pre_year_keyword, lazily skips non-digit text or isolated
        /// two-digit numbers, then captures the year in year_only_numbers, optionally wrapped in
        /// single quotes; doubled braces survive String.Format as literal quantifier braces.
        /// </summary>
        static string year_with_preceding_keyword_re = String.Format(@"(?<pre_year_keyword>({0}|(\s*early[-]*))*)?(([^,\n\d]|(?<!\d)\d{{2}}(?![\w\d]))*?)?(?<year_only_numbers>({1})|('{1}'))", pre_year_keyword_re, only_years_re);
        /// <summary>
        /// Either a qualified year bounded by start or whitespace before and by whitespace, end, or
        /// a character other than a digit, hyphen or ')' after, or a bare four-digit year in
        /// parentheses; both branches fill created_year.
        /// </summary>
        public static string year_in_a_sentence_re = String.Format(@"(^|\s)(?<created_year>{0})(\s+|[^\d\-)]|$)|(\((?<created_year>\d{{4}})\))", year_with_preceding_keyword_re);
        private static string is_dated_year_re = "dated.+year\\s+\\((?<year>\\d{4})\\)";
        private static string preceding_keyword_re = @"Cast|Painted|Drawn|screenprint|Peint|Dated?|Executed|réalisé|Exécuté|Conceived|DESIGNED|Conçu|daté|inscribed|assembled|printed|published|modeled|Signed|Gezeichnet";
        /// <summary>
        /// A creation keyword, then at most ten words taken lazily, then the qualified year, then a
        /// space, comma or end-style boundary so that a year is not cut from a longer number.
        /// </summary>
        public static string created_with_preceding_keyword_re = String.Format(@"((?<created_phrase>{0})([^\w]+[a-zA-Z]+){{0,10}}?\s+?(?<created_year>{1}))(\s|,|\.?(['\s]|$))", preceding_keyword_re, String.Format(@"({0})", year_with_preceding_keyword_re));
        /// <summary>
        /// Keyword plus up to ten words, then a year inside quotes or parentheses, for example
        /// "Signed and dated ('1965')"; the text before the digits must end in a non-digit.
        /// </summary>
        private static string created_with_preceding_keyword_year_inside_brackets_re = String.Format(@"(?<preceding_keyword>{0})\s+([a-zA-Z]+[^\w]+){{0,10}}['(]([^')]*[^\d])?(?<only_years>\d{{4}})[^\s\d""]*[')]", preceding_keyword_re);
        /// <summary>
        /// The {0} slot is filled with "|^" or with nothing, which decides whether a match may
        /// start at the line start with no keyword at all.
        /// </summary>
        private const string created_from_line_re = @"((executed|dated|produced|designed|painted)(\s+in\s+\w+)?[\s\.\-]+{0})(?<created>(\w+[\s\.\-]+){{0,2}}((in|on|(?<circa>circa|vers))\s+)?(\w+\s+(\d+,?\s+)?)?(\(?\d{{2}}\)?\d{{2}}|\d{{2}})(s|(-(\d{{4}}|\d{{2}})))?)(?!\d)";

        /// <summary>
        /// Returns the best creation date text for desc, or null. lot must not be null, because its
        /// Name, Artist and Medium are read, and it must be a ParserBase for the splitter call.
        /// With do_remove_preceding_keyword_if_needed false, the first surviving entry is returned
        /// as it stands, keyword included.
        /// </summary>
        public static string get_Created_form_Description_string(string desc, ILotDetails lot, bool do_remove_preceding_keyword_if_needed=true)
        {
            if (desc == null) return null;

            string title = lot.Name;
            string artist = null;
            if (lot.Artist != null && lot.Artist.FullSourceName != null)
            {
                // An artist field that is only "Workshop of" or "studio of" counts as no artist,
                // so no life dates are used to check or expand years.
                Match m = Regex.Match(lot.Artist.FullSourceName, @"^\s*(Workshop of|studio of)$", RegexOptions.IgnoreCase);
                if (m.Success)
                    artist = null;
                else
                    artist = lot.Artist.FullSourceName;
            }
            string m_type = MediumType.get_Medium_Type(lot.Medium);
            bool is_photograph = false;
            if (m_type != null)
            {
                is_photograph = RegexHelper.IsMatch(m_type, @"(Prints & Graphic Art)|(Photography)");
            }

            // Splits on newlines, <br>, semicolons, ", ", " and ", " et ", and on ". " unless the
            // period follows a two-digit number or a one- or two-letter word, or a four-digit year
            // follows it. The splitter helper decides how brackets are protected.
            string[] lines = SplitterHelper.split_not_inside_brackets_ToArray((ParserBase)lot, desc, new string[] { @"(\r)?\n", @"<br>", @";", ", ", @"(?<!([^\d]\d{2})|([^\w]\w{1,2}))\. (?!\d{4})", @" and ", @" et "}, new string[] { "ca?\\." });
            List<string> res_list = new List<string>();
            // These three values carry state across lines. The keyword index and text let a
            // keyword on one line prefix a bare year found on a later line.
            int last_matched_line_n = -1;
            int last_matched_keyword_n = -1;
            string last_matched_keyword = null;
            for (int i = 0; i < lines.Length; i++)
            {
                string orig_line = lines[i];
                string desc_line = orig_line;
                // HTML is stripped only for matching; the untouched lines are used again by the
                // fallback loop at the end.
                desc_line = Extentions.ClearHTML(desc_line);
                // Medium and measurement lines are skipped so that dimensions or edition numbers
                // are not read as years.
                if (MediumHelper.is_medium_line(desc_line))
                    continue;
                if (MediumHelper.is_measure_line(desc_line))
                    continue;
                // Runs before the matchers, so a keyword on the current line is already recorded
                // when is_year_in_a_sentence decides whether to prefix it.
                handle_keyword(desc_line, i, preceding_keyword_re, ref last_matched_keyword, ref last_matched_keyword_n);
                // The first matcher that accepts a line ends work on that line. The bracketed
                // keyword form is tried before the general keyword form, which is tried before a
                // bare year.
                if (is_year_with_preceding_keyword_year_inside_brackets(artist, res_list, ref last_matched_line_n, i, desc_line))
                    continue;
                if (is_year_with_preceding_keyword(artist, res_list, ref last_matched_line_n, i, desc_line))
                    continue;
                if (is_year_in_a_sentence(artist, res_list, ref last_matched_line_n, last_matched_keyword_n, last_matched_keyword, i, desc_line))
                    continue;
                if (is_printed_later(desc_line, artist, res_list))
                    continue;
            }
            bool is_created_inscribed = false;
            bool is_painted = false;
            bool is_executed = false;
            bool is_dated = false;
            bool is_released = false;
            bool is_maybe_dated = false;
            for (int i = 0; i < res_list.Count; i++)
            {
                // my_res_list_Add always appends "-*-" plus the prefix, so pair[1] exists here;
                // the prefix may be empty.
                string[] pair = Regex.Split(res_list[i], @"-\*-");
                string res = pair[0];
                string prefix = pair[1];
                // prec takes everything before the first digit, so only the numeric tail is passed
                // to fix_Year; "painted 1965-68" becomes "painted 1965-1968".
                var m = Regex.Match(res, @"^(?<prec>[^\d]*)(?<years>.*)$");
                res = m.Groups["prec"].Value + fix_Year(m.Groups["years"].Value, artist);
                // Only the first matching kind among inscribed, executed, painted and released is
                // flagged for an entry; the dated flag is checked separately.
                if (RegexHelper.IsMatch(res, "inscribed"))
                    is_created_inscribed = true;
                else if (RegexHelper.IsMatch(res, "executed"))
                    is_executed = true;
                else if (RegexHelper.IsMatch(res, "painted"))
                    is_painted = true;
                else if (RegexHelper.IsMatch(res, "released|Réalisé"))
                    is_released = true;
                // is_maybe_dated becomes true as soon as any entry lacks "dated", which turns on
                // the dated-entry removal below.
                if (RegexHelper.IsMatch(res, "dated?|daté"))
                    is_dated = true;
                else
                    is_maybe_dated = true;
                res_list[i] = res + "-*-" + prefix;
            }
            // i only moves forward when the entry is kept, because RemoveAt shifts the next entry
            // into slot i.
            for (int i = 0; i < res_list.Count; )
            {
                string[] parts = Regex.Split(res_list[i], @"-\*-");
                string res = parts[0].Trim();
                string prefix = null;
                if (parts.Length > 1)
                    prefix = parts[1];
                bool remove = false;
                // Drops keyword-prefixed entries that do not match the strongest kind seen. With
                // "painted" present, an entry is kept only if it contains "painted", or if it has
                // no prefix and no "inscribed". With "executed", an entry is kept if it has no
                // prefix or contains "executed". "released" drops only prefixed entries that
                // mention neither released nor dated.
                if (
                    (is_painted && !(String.IsNullOrEmpty(prefix) && !RegexHelper.IsMatch(res, "inscribed") || RegexHelper.IsMatch(res, "painted")))
                    ||
                    (is_executed && !(String.IsNullOrEmpty(prefix) || RegexHelper.IsMatch(res, "executed")))
                    ||
                    (is_created_inscribed && !(String.IsNullOrEmpty(prefix) || RegexHelper.IsMatch(res, "painted") || RegexHelper.IsMatch(res, "inscribed")))
                    ||
                    (is_released && !String.IsNullOrEmpty(prefix) && !RegexHelper.IsMatch(res, "released|réalisé") && !RegexHelper.IsMatch(res, "dated|daté"))
                    )
                {
                    remove = true;
                }
                else if ((is_dated && is_maybe_dated) && RegexHelper.IsMatch(res, "dated|daté"))
                {
                    remove = true;
                }
                else if (String.IsNullOrEmpty(prefix) && RegexHelper.IsMatch(res, @"^\d{4}$") && i > 0)
                {
                    // The earlier entry was already stored without its "-*-" prefix part at 143,
                    // so prev_parts[0] is the whole text.
                    string[] prev_parts = Regex.Split(res_list[i - 1], @"-\*-");
                    string prev_res = prev_parts[0];
                    Match m = Regex.Match(prev_res, @"^(?<prec>.*)(?<year>\d{4})$");
                    if (m.Success)
                    {
                        string prec = m.Groups["prec"].Value;
                        string year = m.Groups["year"].Value;
                        if (Convert.ToInt32(year) < Convert.ToInt32(res))
                        {
                            res_list[i - 1] = res_list[i - 1] + "-" + res;
                        }
                        else if (Convert.ToInt32(year) > Convert.ToInt32(res))
                            res_list[i - 1] = prec + res + "-" + year;
                        remove = true;
                    }
                }
                if (remove)
                    res_list.RemoveAt(i);
                else
                {
                    // From here on, kept entries hold only the trimmed text, without the separator
                    // or prefix.
                    res_list[i] = res;
                    i++;
                }
            }
            fix_res_list(ref res_list);
            string year_str;
            if (do_remove_preceding_keyword_if_needed)
                year_str = remove_preceding_keyword_if_needed(res_list);
            else
                year_str = res_list.Count > 0 ? res_list[0] : null;
            // Fallbacks in order: 'dated ... year (YYYY)' anywhere in the text, then the first
            // line that matches created_from_line_re.
            if (year_str == null)
            {
                year_str = simple_get_year_from_description(desc);
            }
            if (year_str != null)
                return year_str;
            // Last fallback: the raw lines, including medium and measure lines, are scanned, and a
            // keyword is required because the empty alternative is disabled.
            for (int i = 0; i < lines.Length; i++)
            {
                var orig_line = lines[i];
                string res_str = get_Created_from_line_string(orig_line, match_empty_preceding: false);
                if (res_str != null)
                {
                    res_str = fix_Year(res_str, artist);
                    res_str = remove_preceding_keyword_if_needed(new List<string> { res_str });
                    // Turns "1960 to 1965" into "1960-1965" and drops a leading "from".
                    fix_to(ref res_str);
                    return res_str;
                }
            }
            return null;
        }

        private static void fix_to(ref string txt)
        {
            txt = RegexHelper.Replace(@"(?<=\d)\s+to\s+(?=\d)", txt, "-");
            txt = RegexHelper.Replace(@"^\s*from\s*", txt, "");
        }
        /// <summary>
        /// Extracts the date part that follows an executed, dated, produced, designed or painted
        /// phrase. A captured "circa" or "vers" is put in front, and a leading "in " is removed
        /// from the result. Returns null when the pattern does not match.
        /// </summary>
        public static string get_Created_from_line_string(string desc_line, bool match_empty_preceding=true)
        {
            string res = null;
            var m = Regex.Match(desc_line, String.Format(created_from_line_re, match_empty_preceding ? @"|^" : ""), RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string circa = m.Groups["circa"].Value;
                res = (circa != "" ? circa + " " : "") + m.Groups["created"].Value;
                if (Regex.IsMatch(res, @"^in ", RegexOptions.IgnoreCase))
                {
                    res = res.Substring(3);
                }
                return res;
            }
            return null;
        }

        /// <summary>
        /// Rewrites "c." plus any following spaces as "circa ".
        /// </summary>
        private static void replace_to_circa(ref string res)
        {
            if (res != null)
                res = Regex.Replace(res, @"c\.\s*", "circa ");
        }

        /// <summary>
        /// Searches the whole description at once for "dated ... year (YYYY)" and returns the year
        /// only if IsValidYear accepts it after apostrophes are trimmed.
        /// </summary>
        private static string simple_get_year_from_description(string desc)
        {
            string year_str = null;
            var m = Regex.Match(desc, is_dated_year_re, RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string found_year_str = m.Groups["year"].Value;
                found_year_str = found_year_str.TrimApostrophe();
                if (Extentions.IsValidYear(found_year_str, false))
                    year_str = found_year_str;
            }
            return year_str;
        }
        /// <summary>
        /// Joins the entries with ", ", stripping creation keywords where that is safe. A single
        /// entry keeps only its qualifier and year; for example, "painted circa 1960" yields "circa
        /// 1960". Several entries are stripped only when every one has the same non-empty keyword:
        /// ["dated 1960", "dated 1962"] gives "1960, 1962". The caller's list is changed in place.
        /// </summary>
        public static string remove_preceding_keyword_if_needed(List<string> res_list)
        {
            string year_str = null;
            if (res_list.Count > 0)
            {
                // The keyword may take up to two following words of two or more letters before the
                // year, which must run to the end of the entry.
                string prec_re = String.Format(@"(?<keyword>({0})(\s+\w{{2,}}){{0,2}}?)[\s\-]+(?<rest>{1})$", preceding_keyword_re, year_with_preceding_keyword_re);
                year_str = Extentions.JoinArray(res_list.ToArray(), ", ");
                if (res_list.Count == 1)
                {
                    string prec_year = RegexHelper.GetValue(prec_re, year_str, "pre_year_keyword");
                    string year_only_numbers = RegexHelper.GetValue(prec_re, year_str, "year_only_numbers");
                    if (!String.IsNullOrEmpty(prec_year))
                    {
                        year_only_numbers = prec_year + " " + year_only_numbers;
                    }
                    if (year_only_numbers != null)
                        year_str = year_only_numbers;
                }
                else
                {
                    bool same_keyword = true;
                    string keyword = null;
                    foreach (string _y in res_list)
                    {
                        var _m = Regex.Match(_y, prec_re, RegexOptions.IgnoreCase);
                        string _keyword = _m.Groups["keyword"].Value;
                        if (keyword == null)
                            keyword = _keyword;
                        else if (keyword != _keyword || (keyword == "" && _keyword == ""))
                        {
                            same_keyword = false;
                            break;
                        }
                    }
                    if (same_keyword)
                    {
                        for (int i = 0; i < res_list.Count; i++)
                        {
                            var _m = Regex.Match(res_list[i], prec_re, RegexOptions.IgnoreCase);
                            res_list[i] = _m.Groups["rest"].Value;
                        }
                        year_str = Extentions.JoinArray(res_list.ToArray(), ", ");
                    }
                }
            }
            return year_str;
        }

        /// <summary>
        /// A standalone "c." followed by whitespace, or the word "um", becomes "circa".
        /// </summary>
        private static void fix_circa(ref string txt)
        {
            txt = RegexHelper.Replace(@"(?<=(\s|^))c\.(?=\s)", txt, "circa");
            txt = RegexHelper.Replace(@"\bum\b", txt, "circa");
        }
        /// <summary>
        /// Finds the first "dated X" entry and applies circa normalisation to the entries before
        /// it. If another entry contains X, "executed", "painted" or "printed", the dated entry is
        /// removed and the scan restarts. Each restart removes one entry, so the recursion ends.
        /// </summary>
        private static void fix_res_list(ref List<string> res_list)
        {
            int dated_line_i = -1;
            string year = null;
            for (int i = 0; i < res_list.Count; i++)
            {
                var m = Regex.Match(res_list[i], @"dated\s+(?<year>.*)");
                if (m.Success)
                {
                    year = m.Groups["year"].Value;
                    dated_line_i = i;
                    break;
                }
                else
                {
                    string _line = res_list[i];
                    fix_circa(ref _line);
                    res_list[i] = _line;
                }
            }
            if (dated_line_i == -1) return;
            for (int i = 0; i < res_list.Count; i++)
            {
                if (i == dated_line_i) continue;
                // year is placed into the pattern as it stands, so the captured text after "dated"
                // is matched as a regular expression.
                if (RegexHelper.IsMatch(res_list[i], year + "|executed|painted|printed"))
                {
                    res_list.RemoveAt(dated_line_i);
                    fix_res_list(ref res_list);
                    return;
                }
            }
        }

        /// <summary>
        /// Records the index and text of the most recent line that contains a creation keyword as a
        /// whole word; lines without one leave both values untouched.
        /// </summary>
        private static void handle_keyword(string desc_line, int i, string preceding_keyword_re, ref string last_matched_keyword, ref int last_matched_keyword_n)
        {
            var m = Regex.Match(desc_line, String.Format(@"(^|\W)(?<keyword>({0}))(\W|$)", preceding_keyword_re), RegexOptions.IgnoreCase);
            if (m.Success)
            {
                last_matched_keyword_n = i;
                last_matched_keyword = m.Groups["keyword"].Value;
            }
        }

        /// <summary>
        /// A line is skipped in three cases: one of the first two lines contains the artist's first
        /// word and no "circa"; a "b." follows a non-word character (or '$' or '|') and comes
        /// before a digit; or the line contains "from: Series".
        /// </summary>
        private static bool is_skeep_this_line(string desc_line, int i, string artist_first_word_re, bool is_photograph, string last_matched_keyword)
        {
            if (i < 2 && artist_first_word_re != null && RegexHelper.IsMatch(desc_line, artist_first_word_re) && !RegexHelper.IsMatch(desc_line, "circa"))
            {
                return true;
            }
            if (RegexHelper.IsMatch(desc_line, @"[$|\W]b\.\W*\d"))
            {
                return true;
            }
            if (RegexHelper.IsMatch(desc_line, @"from: Series"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A "printed later" line is added as a literal entry with an empty prefix; fix_Year finds
        /// no hyphen or range in it and passes it through unchanged.
        /// </summary>
        private static bool is_printed_later(string _desc_line, string artist, List<string> res_list)
        {
            if (RegexHelper.IsMatch(_desc_line, "printed later"))
            {
                my_res_list_Add(res_list, "", "printed later", artist);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles a year with no creation keyword in front. A result with no qualifier and fewer
        /// than four digits, such as a lone "65", is rejected. The year must also pass IsValidYear
        /// and fall within the artist's living years.
        /// </summary>
        private static bool is_year_in_a_sentence(string artist, List<string> res_list, ref int last_matched_line_n, int last_matched_keyword_n, string last_matched_keyword, int i, string _desc_line)
        {
            var m = Regex.Match(_desc_line, year_in_a_sentence_re, RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string year_only_numbers = m.Groups["year_only_numbers"].Value.ClearHTML().TrimApostrophe();
                if (m.Groups["pre_year_keyword"].Value == "" && year_only_numbers.Length<4){
                    return false;
                }
                string res = (m.Groups["pre_year_keyword"].Value + " " + m.Groups["year_only_numbers"].Value).ClearHTML().TrimApostrophe();
                res = fix_Year(res, artist);
                if (res != null && Extentions.IsValidYear(res,false))
                {
                    bool are_dates_valid = NumberUtils.is_dates_in_range_of_artist_living_years(artist, res, false);
                    if (are_dates_valid)
                    {
                        string prec = "";
                        // Prefixes the last seen keyword only if that keyword's line came after
                        // the previous accepted year line, so one keyword labels at most the first
                        // year that follows it.
                        if (last_matched_line_n < last_matched_keyword_n)
                        {
                            prec = last_matched_keyword + " ";
                        }
                        // The line index is updated before the word-count check, so even a year
                        // rejected just below still consumes a pending keyword.
                        last_matched_line_n = i;
                        // Once the list has an entry, later bare years are accepted only when they
                        // are three words or fewer, such as "circa 1960".
                        if (res_list.Count > 0 && !is_less_than_n_words(res, 3))
                        {
                            return false;
                        }
                        my_res_list_Add(res_list, prec, res, artist);
                        return true;
                    }
                    else
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// True when txt has one to n_words whitespace-separated words; n_words 3 builds the
        /// quantifier {0,2}.
        /// </summary>
        private static bool is_less_than_n_words(string txt, int n_words)
        {
            string re = @"^\s*[^\s]+(\s+[^\s]+){0," + (n_words - 1) + @"}\s*$";
            bool res = Regex.IsMatch(txt, re);
            return res;
        }

        private static bool is_year_with_preceding_keyword(string artist, List<string> res_list, ref int last_matched_line_n, int i, string _desc_line)
        {
            var m = Regex.Match(_desc_line, created_with_preceding_keyword_re, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Matches that contain "edition" are rejected so that edition notes are not read as
            // dates.
            if (m.Success && !Regex.IsMatch(m.Groups["created_year"].Value,"edition",RegexOptions.IgnoreCase))
            {
                // Parentheses are removed, so "(19)65" becomes "1965".
                String year_str = Regex.Replace( m.Groups["year_only_numbers"].Value.ClearHTML().TrimApostrophe(),@"[()]","");
                if(year_str == ""){
                    string four_digits_year = two_digits_to_four_digits_year(artist, m.Groups["two_digits_year"].Value);
                    bool are_dates_valid = NumberUtils.is_dates_in_range_of_artist_living_years(artist, four_digits_year, false);
                    if (are_dates_valid)
                        year_str = four_digits_year;
                }
                if (Extentions.IsValidYear(year_str, true))
                {
                    string pre_year = m.Groups["pre_year_keyword"].Value.ClearHTML().TrimApostrophe();
                    pre_year = pre_year.Trim(new char[] { '-' });
                    if (pre_year != "")
                        pre_year += " ";
                    pre_year += year_str;
                    // If adding the qualifier makes the value invalid, the bare year is used
                    // instead of dropping the match.
                    if (!Extentions.IsValidYear(pre_year, true))
                    {
                        pre_year = year_str;
                    }
                    string created_phrase = m.Groups["created_phrase"].Value.ClearHTML();
                    string prec_keyword = "";
                    if (!string.IsNullOrEmpty(created_phrase))
                    {
                        prec_keyword = created_phrase + " ";
                    }
                    last_matched_line_n = i;
                    my_res_list_Add(res_list, prec_keyword, pre_year, artist);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles a keyword followed by a year in quotes or brackets. The year is run through
        /// fix_Year, and a year later than the current one is rejected. The keyword is stored as
        /// the entry's prefix.
        /// </summary>
        private static bool is_year_with_preceding_keyword_year_inside_brackets(string artist, List<string> res_list, ref int last_matched_line_n, int i, string _desc_line)
        {
            var m = Regex.Match(_desc_line, created_with_preceding_keyword_year_inside_brackets_re, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
            {
                string preceding_keyword = m.Groups["preceding_keyword"].Value;
                string only_years = m.Groups["only_years"].Value;
                only_years = fix_Year(only_years, artist);
                if (int.Parse(only_years) > DateTime.Now.Year)
                {
                    return false;
                }
                my_res_list_Add(res_list, preceding_keyword + " ", only_years, artist);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A four-digit year is valid from 1000 up to next year inclusive, so a lot dated next year
        /// still passes.
        /// </summary>
        public static bool is_valid_4_digits_year(string year_str)
        {
            int year;
            bool valid_year = int.TryParse(year_str, out year) && year >= 1000 && year <= DateTime.Now.Year + 1;
            return valid_year;
        }

        /// <summary>
        /// Normalises the year, then adds nothing if any standalone four-digit number in it is
        /// outside the valid range. An accepted entry is stored as prefix + year + "-*-" + prefix,
        /// which the main method splits apart again.
        /// </summary>
        private static void my_res_list_Add(List<string> res_list, string pre_str, string year_str, string artist)
        {
            // A null from fix_Year, for example when the range is the artist's own life span,
            // leaves the original year_str in use.
            string fixed_year = fix_Year(year_str, artist);
            if (fixed_year != null)
            {
                year_str = fixed_year;
            }
            MatchCollection year_matches = Regex.Matches(year_str, @"(\b\d{4}\b)");
            for (int i = 0; i < year_matches.Count; i++)
                if (!is_valid_4_digits_year(year_matches[i].Groups[1].Value))
                    return;

            if (year_str == null)
                return;
            year_str = pre_str + year_str;
            res_list.Add(year_str + "-*-" + pre_str);

        }

        /// <summary>
        /// Returns null if a ranged value appears inside the artist string. Two-digit values, or
        /// three characters that begin with a left single quote (U+2018), are expanded through the
        /// artist's century. Short ranges are completed: "1965-68" becomes "1965-1968". "1998-02"
        /// moves the second century up to give "1998-2002". "1965-65" becomes "1965". Values that
        /// are not ranges come back unchanged.
        /// </summary>
        public static string fix_Year(string year_str, string artist)
        {
            if (year_str == null || (artist != null && year_str.Contains("-") && artist.Contains(year_str)))
                return null;
            if (year_str.Length == 2 || (year_str.Length == 3 && year_str[0] == 8216))
                return two_digits_to_four_digits_year(artist, year_str);
            // The second alternative handles a one-digit end: "1965-8" splits into "196", "5" and
            // "8", giving "1965-1968".
            string re = @"^(?<g1>.*?)((?<g2>\d{2})?(?<f1>\d{2})\s*-\s*(?<f2>\d{2})|(?<g2>\d{3})(?<f1>\d{1})\s*-\s*(?<f2>\d{1}))(?<g3>[^\d]|$)(?<g4>.*)$";
            var m = Regex.Match(year_str, re);
            if (m.Success)
            {
                string prefix = m.Groups["g1"].Value;
                string year1_leading_digits = m.Groups["g2"].Value;
                string year2_leading_digits = year1_leading_digits;
                string last_two_numbers_of_year1 = m.Groups["f1"].Value;
                if (year1_leading_digits == "")
                    year1_leading_digits = two_digits_to_four_digits_year(artist, last_two_numbers_of_year1).Substring(0, 2);
                string last_two_numbers_of_year2 = m.Groups["f2"].Value;
                string end = m.Groups["g3"].Value;
                string rest = m.Groups["g4"].Value;

                int l0 = Convert.ToInt32(year1_leading_digits + last_two_numbers_of_year1);
                int l1 = Convert.ToInt32(year1_leading_digits + last_two_numbers_of_year2);
                if (l0 > l1)
                {
                    year2_leading_digits = (Convert.ToInt32(year1_leading_digits) + 1).ToString();
                }
                if (l0 == l1)
                {
                    // An equal-year range returns only the year, dropping any prefix and trailing
                    // text.
                    return year1_leading_digits + last_two_numbers_of_year1;
                }
                else
                {
                    string res = prefix + year1_leading_digits + last_two_numbers_of_year1 + "-" + year2_leading_digits + last_two_numbers_of_year2 + end+rest;
                    return res;
                }
            }
            else
                return year_str;
        }

        /// <summary>
        /// Uses the artist's first parsed year to choose a century: it is that year's century, plus
        /// one if the two digits are below that year's last two digits. For an artist field
        /// containing "1920-1990", "65" gives "1965" and "05" gives "2005". If no date can be
        /// parsed, "19" is used.
        /// </summary>
        private static string two_digits_to_four_digits_year(string artist, string last_two_digits_year)
        {
            last_two_digits_year = last_two_digits_year.TrimStart(new char[] { '‘' });
            int tmp = Convert.ToInt32(last_two_digits_year);
            string field; int? fromDate = null, toDate = null;
            // artist is passed by ref but is only a local copy here; also_living_years allows life
            // spans over 100 years.
            extract_Dates_from_Field(ref artist, out field, ref fromDate, ref toDate, true);
            if (field == null || !fromDate.HasValue)
                return "19" + last_two_digits_year;
            int century = fromDate.Value / 100;
            int artist_last_two_digits = fromDate.Value % 100;
            if (tmp < artist_last_two_digits)
            {
                century++;
            }
            return century + last_two_digits_year;
        }

        /// <summary>
        /// Runs the description parser on the exhibit name and, only if that finds a date, takes
        /// the date from the name field through ParserHelper, which may rewrite exhibit_name. The
        /// lot gets a warning status when the two results differ. The field-derived date is
        /// returned.
        /// </summary>
        public static string get_Created_from_Exhibit_Name(ILotDetails lot, ref string exhibit_name, Artists _artist)
        {
            string res = null;
            string created_from_title = get_Created_form_Description_string(exhibit_name, lot);
            if (created_from_title != null)
            {
                string created_from_title_line;
                if (ParserHelper.extract_Created_from_Field(ref exhibit_name, out created_from_title_line))
                {
                    created_from_title_line = fix_Year(created_from_title_line, _artist == null ? null : _artist.FullSourceName);
                    if (created_from_title_line != created_from_title)
                    {
                        ((ParserBase)lot).SetStatus(new ParseExeption(ExeptionLevel.Warning,"Unexpected Creation Date in Exhibit Name."));
                    }
                    res = created_from_title_line;
                }
            }
            return res;
        }
        /// <summary>
        /// Parses a date out of line and leaves the remaining text in line, trimmed of commas and
        /// periods. When the lot has an artist, a parsed start or end year outside the artist's
        /// living years turns the result into false, although line and created have already been
        /// set.
        /// </summary>
        public static bool extract_Created_from_Field(ref string line, out string created, ILotDetails lot){
            if (line == null)
            {
                created = null;
                return false;
            }
            int? fromDate = null, toDate = null;
            bool ok = extract_Dates_from_Field(ref line, out created, ref fromDate, ref toDate);
            line = line.Trim(new char[] { ',', '.' });
            line = line.Trim();
            fix_circa(ref created);
            if (!ok || lot == null || lot.Artist == null)
                return ok;
            string _artist = lot.Artist.FullSourceName;
            if (fromDate!=null && !NumberUtils.is_dates_in_range_of_artist_living_years(_artist, fromDate.ToString(),false))
                return false;
            if (toDate!=null && !NumberUtils.is_dates_in_range_of_artist_living_years(_artist, toDate.ToString(),false))
                return false;
            return true;
        }
        /// <summary>
        /// Splits a field into leading text, an optional qualifier and a date or century, rewriting
        /// field to the text without the date. For "Name, circa 1960-65" it gives field "Name" and,
        /// assuming IsValidYear accepts the range, dates "circa 1960-1965". A century such as "19th
        /// century" is returned as it stands, with field cut to the text before it.
        /// </summary>
        public static bool extract_Dates_from_Field(ref string field, out string dates, ref int? from_date, ref int? to_date, bool also_living_years = false)
        {
            dates = null;
            if (field == null) return false;
            // Whitespace is collapsed first, so the patterns only need to handle single spaces.
            field = RegexHelper.Replace(@"\s+", field, " ").Trim();
            if (String.IsNullOrEmpty(field) )return false;
            string re = @"^(?<name>.*?)((,?\s*?)((?<comma>,?)\s*(?<prec>([a-zA-Z]*)|c(\.|irca))\s*)?)(\(?(?<date>((d\.|around|um)(\s+after)?\s+)?(?<from_date>(?<!\-)\d{4}\)?)(\s*[-–]\s*(?<to_date>\d{4}|\d{2}))?)(?<s>s)?|(?<century>(\d+th/)?\d+th century)\)?)(?<rest>.*)$";
            var m = Regex.Match(field, re, RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string century = m.Groups["century"].Value;
                if (century != "")
                {
                    dates = century;
                    field = field.Substring(0, field.IndexOf(century));
                    field = Regex.Match(field, @"(?<trim>.*?)[,\s]*$").Groups["trim"].Value;
                    return true;
                }
                string from_date_str = m.Groups["from_date"].Value.Trim(new char[] { ')' });
                from_date = int.Parse(from_date_str);
                string dates_end = from_date_str;
                string to_date_str = m.Groups["to_date"].Value;
                if (to_date_str!="")
                {
                    to_date = int.Parse(to_date_str);
                    if(to_date<100 && to_date != null){
                        // A two-digit end takes the start year's century, plus 100 if that would
                        // come before the start: 1998-02 gives 1902, and then 2002.
                        to_date = to_date + (from_date / 100) * 100;
                        if(to_date < from_date && to_date != null)
                            to_date = to_date + 100;
                    }
                    if (from_date != to_date)
                    {
                        dates_end+="-" + to_date;
                    } 
                    // Unless life dates are being parsed, a span over 100 years is rejected as not
                    // being a creation date.
                    if(!also_living_years && to_date - from_date > 100)
                    {
                        return false;
                    }
                }
                string name = m.Groups["name"].Value.Trim(new char[] { ' ', '-' });
                // A one- or two-character leading text makes the whole parse fail.
                if (name !="" && name.Length<3)
                {
                    return false;
                }
                field = (name + m.Groups["rest"].Value).Trim(new char[] { ' ' });
                string prec = m.Groups["prec"].Value;
                if (Extentions.IsValidYear(dates_end, false))
                {
                    // Only an empty qualifier or circa, c, c., around or um stays with the date;
                    // any other word goes back into field, with its comma.
                    if (Regex.IsMatch(prec, @"^((c(irca|\.)?|around|um)?)$", RegexOptions.IgnoreCase))
                    {
                        dates = (prec + " " + dates_end).Trim();
                    }
                    else
                    {
                        string comma = m.Groups["comma"].Value;
                        field = field + (string.IsNullOrEmpty(prec) ? "" : comma + " " + prec);
                        dates = dates_end;
                    }
                    // Keeps a decade suffix, so "1960s" stays "1960s".
                    dates += m.Groups["s"].Value;
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Pairs a name with a StringDictionary of extra values; the constructor stores both references
    /// as passed.
    /// </summary>
    public class MatchItem
    {
        public string Name;
        public StringDictionary AdditionalData;
        public MatchItem(string name, StringDictionary AdditionalData)
        {
            Name = name;
            this.AdditionalData = AdditionalData;
        }
    }
}
