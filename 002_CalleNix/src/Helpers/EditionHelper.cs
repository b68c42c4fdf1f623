/*
 * Pulls an edition statement, such as "12/50", "first edition, of 500" or an artist's proof note,
 * out of free-text artwork descriptions. get_Edition cleans each description and passes it to
 * _get_Edition. _get_Edition runs the ordered pattern cascade in __get_Edition, then normalises
 * the result and filters out unwanted years. get_Edition then adds Hors Commerce, Artist's proof
 * or "plus ... proofs" text found elsewhere in the description. The regex fragments are static
 * strings built into larger patterns by interpolation. Each fragment must be declared after the
 * ones it embeds, because static initializers run in textual order.
 */
using System;
using CalleNix.Interfaces;
using System.Text.RegularExpressions;

namespace CalleNix.Helpers
{
    public static class EditionHelper
    {
        #region regex fragments

        /// <summary>
        /// Digits or the uppercase Roman letters X, V and I, captured, e.g. "12" or "XIV";
        /// lowercase matches only under IgnoreCase.
        /// </summary>
        static string number_re = @"([\dXVI]+)";
        static string literal_number_lt10_re = "one|two|three|four|five|six|seven|eight|nine";
        static string literal_number_gt10_re = "ten|eleven|twelve|thirteen|fourteen|fifteen|sixteen|seventeen|eighteen|nineteen|twenty|thirty|forty|fifty|sixty|seventy|eighty|ninety|hundred|thousand";
        /// <summary>
        /// Joins number words: " and ", a run of spaces or hyphens, or end of input.
        /// </summary>
        static string sep_re = @"(\sand\s|[\s\-]+|$)";
        /// <summary>
        /// One or more English number words joined by sep_re, e.g. "twenty-five" or "one hundred
        /// and ten"; the last word takes no separator.
        /// </summary>
        static string literal_number_re = $"((({literal_number_gt10_re}){sep_re})|({literal_number_lt10_re}){sep_re})*(({literal_number_gt10_re})|({literal_number_lt10_re}))";
        static string ordinal_numbers_re1 = "first|second|third|fourth|fifth|sixth|seventh|eighth|ninth|tenth|eleventh|twelfth|thirteenth|fourteenth|fifteenth|sixteenth|seventeenth|eighteenth|nineteenth|twentieth|thirtieth|fortieth|fiftieth|sixtieth|seventieth|eightieth|ninetieth|hundredth|thousandth";
        /// <summary>
        /// Digit ordinals whose suffix may be split off by sep_re, e.g. "4th", "1st", "12th"; a
        /// lone digit 4-9 or 0 takes "th".
        /// </summary>
        static string ordinal_numbers_re2 = $"[4-90]{sep_re}th|1{sep_re}st|2{sep_re}nd|3{sep_re}rd|\\d{{2,}}{sep_re}th";
        /// <summary>
        /// Either a digit ordinal or a run of number and ordinal words, e.g. "twenty-first".
        /// </summary>
        static string ordinal_number_re = $"({ordinal_numbers_re2})|([\\s\\-]*({literal_number_re}|{ordinal_numbers_re1}))+";
        static string words_as_number_re = $@"(circa\s+)?{literal_number_re}";
        /// <summary>
        /// Digits with optional comma thousands groups, e.g. "1,000".
        /// </summary>
        static string digits_number_re = @"[\d]+(,\d{3})*";
        static string any_number_re = $@"({literal_number_re}|{digits_number_re})";
        /// <summary>
        /// Both alternatives define _x and _y, which .NET allows, so callers read the same group
        /// names whether "3/50" (digits or Roman) or "three of fifty" matched.
        /// </summary>
        static string x_of_y_re = $@"(((?<_x>{number_re})\s*\/\s*(?<_y>{number_re}))|((?<_x>{any_number_re})\s+of\s+(?<_y>{any_number_re})))";
        /// <summary>
        /// Clause boundary: '.', ',', ';' or " and", then whitespace; negative lookaheads use it to
        /// keep a capture inside one clause.
        /// </summary>
        static string separator_re = @"(\.|,|;|(\s+and))\s+";
        /// <summary>
        /// Optional lead-in such as "numbered '25' " or "7 ", captured as part of the edition text.
        /// </summary>
        static string preceding_numbered_re = $@"((number(ed)?\s+)?({any_number_re}|'{any_number_re}')\s+)?";
        #endregion

        /// <summary>
        /// Returns null for a null or empty array; otherwise the first description that yields an
        /// edition decides the result.
        /// </summary>
        public static string get_Edition(ParserBase pb, string[] description_ar)
        {
            if ((description_ar == null) || (description_ar.Length == 0))
            {
                return null;
            }
            else
            {
                foreach (string _description in description_ar)
                {
                    // HTML is converted to text and all whitespace runs collapse to single spaces
                    // before any pattern runs.
                    string description = Regex.Replace(_description.HtmlToText(), @"\s+", " ").Trim();
                    string str = _get_Edition(pb, description);
                    if (str == null)
                        continue;
                    string plus_artist_proofs = "";
                    // Both alternatives fill plus_artist_proofs. For "Etching, numbered 12/50,
                    // plus 5 artist's proofs", str is "12/50", so the suffix " plus 5 artist's
                    // proofs" is taken from the description.
                    string re = $@"(\(there were also(?<plus_artist_proofs>.+?)\))|(plus(?<plus_artist_proofs>((?!({separator_re})).)*proof((?!({separator_re})).)*)({separator_re}|$))";
                    if (!RegexHelper.IsMatch(str, re))
                    {
                        var reg_col = RegexHelper.GetGroupCollection(re, description, "plus_artist_proofs", null);
                        if (reg_col.Count == 1)
                        {
                            string proofs = reg_col["plus_artist_proofs"].Trim();
                            plus_artist_proofs = " plus " + proofs;
                        }
                    }

                    string h_c = @"";
                    // Matches "H.C", "HC", "hors de commerce" or "hors commerce" bounded by
                    // non-word characters; the prefix is added only if str does not already say
                    // so.
                    string re_h_c = @"(^|\W)((H\.?C)|(hors de commerce)|(hors[\s\-]commerce))(\W|$)";
                    if (!RegexHelper.IsMatch(str, re_h_c))
                    {
                        if (RegexHelper.IsMatch(description, re_h_c))
                            h_c = @"Hors Commerce, ";
                    }

                    string re_proofs = @"Artist('s)? proof";
                    // Skipped when a "plus ... proofs" suffix is present, so proofs are not
                    // mentioned twice.
                    if (plus_artist_proofs == "" && !RegexHelper.IsMatch(str, re_proofs))
                    {
                        if (RegexHelper.IsMatch(description, re_proofs))
                            h_c += @"Artist's proof, ";
                    }

                    // With an empty edition string only the prefixes remain, with their trailing
                    // ", " removed.
                    if (string.IsNullOrEmpty(str))
                        return h_c.Trim(',', ' ');
                    // Prefix, edition, then proofs suffix, e.g. "Hors Commerce, 12/50 plus 5
                    // artist's proofs".
                    str = h_c + str + plus_artist_proofs;
                    ed_trim(ref str);
                    return str;
                }

                return null;
            }
        }

        /// <summary>
        /// Drops trailing periods and a leading "number " word; a null input is left null.
        /// </summary>
        static void ed_trim(ref string ed)
        {
            if (ed == null) return;
            ed = ed.TrimEnd('.');
            ed = RegexHelper.Replace(@"^number\s+", ed, "");
        }

        /// <summary>
        /// Rewrites "5 from an edition of 20" as "5/20". When max_ed is set, it returns null if any
        /// four-digit run exceeds it, e.g. "1/1500" with max_ed 1000. With max_ed null the lifted
        /// comparison is false, so nothing is rejected.
        /// </summary>
        public static string _get_Edition(ParserBase pb, string description, int? max_ed = null)
        {
            string ed = __get_Edition(pb, description);
            ed_trim(ref ed);

            if (ed != null)
            {
                Match mat = Regex.Match(ed, @"(?<num>\d+)[\s'](?<slash>\s*from an edition of\s*)(?<total>\d+)", RegexOptions.IgnoreCase);
                if (mat.Success)
                {
                    ed = mat.Groups["num"].Value + "/" + mat.Groups["total"].Value;
                }
            }

            if (ed == null)
                return null;
            var mc = Regex.Matches(ed, @"\d{4}");
            foreach (Match m in mc)
            {
                int x = int.Parse(m.Value);
                if (x > max_ed)
                    return null;
            }

            return ed;
        }

        /// <summary>
        /// Tries patterns from most to least specific and returns at the first that succeeds. The
        /// second pattern can return null and end the search early.
        /// </summary>
        static string __get_Edition(ParserBase pb, string description)
        {
            string re, inside_parenthesis, txt, num;
            int tmp;
            Match mat;

            // A "from the/an edition(s) of N" phrase with optional leading number, returned
            // verbatim.
            re = $@"(?<res>{preceding_numbered_re}({any_number_re}\s+)?from\s+(the|an)\s+editions?\s+of\s+{any_number_re}(\s+plus\s+2\s+artist's\s+proofs?)?)";
            mat = My_Regex_Match(description, re);
            if (mat.Success)
            {
                string res = mat.Groups["res"].Value;
                return res;
            }

            // An x-of-y after "no.", "number(ed)", "edition" or "inscribed" and up to five words.
            // Roman or word numbers fail int parsing and are returned as is.
            re = $@"((no\.|number(ed)?|edition|inscribed)\s+([^\s]+\s+){{0,5}}('(\D*(?<x_of_y>{x_of_y_re}))'|(\D*(?<x_of_y>{x_of_y_re}))))";
            mat = My_Regex_Match(description, re);
            if (mat.Success)
            {
                string res = mat.Groups["x_of_y"].Value;
                if (!int.TryParse(mat.Groups["_x"].Value, out tmp))
                    return res;

                if (!int.TryParse(mat.Groups["_y"].Value, out tmp))
                    return res;

                // Numeric parts are accepted only when x < 1000, y <= 1000 and x < y; otherwise
                // null is returned and no later pattern is tried.
                if (int.Parse(mat.Groups["_x"].Value) < 1000 & int.Parse(mat.Groups["_y"].Value) <= 1000 & (int.Parse(mat.Groups["_x"].Value) < int.Parse(mat.Groups["_y"].Value)))
                    return res;
                else
                    return null;
            }

            // A quoted x-of-y after copy/numbered/numéroté/edition, optionally followed by "(the
            // edition was N)". "copy '3/10' (the edition was 50)" gives "3/10/50".
            re = $@"((copy|numbered|numéroté|edition)\s+('[^']*?)?(?<num_of>{x_of_y_re})'\s*)(,\s*)?(\(.*?the edition was\s+(?<inside_parenthesis>{number_re})\))?";
            mat = My_Regex_Match(description, re);
            if (mat.Success)
            {
                num = mat.Groups["num_of"].Value;
                inside_parenthesis = mat.Groups["inside_parenthesis"].Value;
                if (num != "")
                {
                    if (inside_parenthesis == "")
                        return num;
                    else
                        return num + "/" + inside_parenthesis;
                }
            }

            // An ordinal edition with "(of N)", e.g. "first edition (of 500)" gives "first
            // edition, of 500".
            re = $@"(?<txt>{ordinal_number_re}\s+edition)\s+\((?<inside_parenthesis>of\s+{any_number_re}+)\)";
            var reg_col = RegexHelper.GetGroupCollection(re, description, "txt", "inside_parenthesis", null);
            if (reg_col.Count == 2)
            {
                string ed = reg_col["txt"].Trim() + ", " + reg_col["inside_parenthesis"];
                return ed;
            }

            // Returns the parenthesis text that directly follows copy, numbered or edition.
            reg_col = RegexHelper.GetGroupCollection(@"(copy|numbered|edition)[\s,]*(\((?<inside_parenthesis>.+?)\))", description, "inside_parenthesis", null);
            if (reg_col.Count == 1)
            {
                string ed = reg_col["inside_parenthesis"];
                return ed;
            }

            // Text before a parenthesis that mentions "edition was N". The text before it is kept
            // only when it is a quoted "N proofs" or contains a slash or " of ".
            re = $@"(^|,)(?<txt>[^,\(]+?)\((?<inside_parenthesis>[^\)]*edition was {digits_number_re}[^\)]*)\)";
            reg_col = RegexHelper.GetGroupCollection(re, description, "txt", "inside_parenthesis", null);
            if (reg_col.Count == 2)
            {
                txt = reg_col["txt"].Trim();
                inside_parenthesis = reg_col["inside_parenthesis"];
                reg_col = RegexHelper.GetGroupCollection($@"'(?<txt>{digits_number_re}\s+proofs)'$", txt, "txt", null);
                if (reg_col.Count == 1)
                {
                    return reg_col["txt"] + ", " + inside_parenthesis;
                }
                else if (Regex.IsMatch(txt, @"\/|\\|\sof\s"))
                {
                    txt = replace_to_of(txt);
                    return txt + ", " + inside_parenthesis;
                }
                else
                    return inside_parenthesis;
            }

            // Quoted text after "numbered" containing an x-of-y, with slashes rewritten to " of "
            // and any "edition was" parenthesis appended.
            re = $@"numbered(\s+\w+)*\s+'[^']*?(?<txt>{x_of_y_re})[^']*'(\s*\((?<inside_parenthesis>[^\)]*edition was {digits_number_re}[^\)]*)\))?";
            reg_col = RegexHelper.GetGroupCollection(re, description, "txt", "inside_parenthesis", null);
            if (reg_col.Count == 2)
            {
                txt = replace_to_of(reg_col["txt"]);
                inside_parenthesis = reg_col["inside_parenthesis"];
                if (inside_parenthesis == "") return txt;
                return txt + ", " + inside_parenthesis;
            }

            // Returns the whole comma-delimited clause mentioning "outside the edition".
            reg_col = RegexHelper.GetGroupCollection(@"(^|\,)\s*(?<txt>[^,]*outside the edition[^,]*)\s*($|\,)", description, "txt", null);
            if (reg_col.Count == 1)
            {
                txt = reg_col["txt"];
                return txt;
            }

            reg_col = RegexHelper.GetGroupCollection($@"Artcuri[ae]l\s+(?<txt>{x_of_y_re})", description, "txt", null);
            if (reg_col.Count == 1)
            {
                txt = replace_to_of( reg_col["txt"]);
                return txt;
            }

            // "from N" or "from N Etchings" plus any parenthesis. It is skipped when N is a valid
            // four-digit year by CreatedHelper, so "from 1975" does not count.
            re = $@"(?<txt>from\s+(?<num>({digits_number_re}|{words_as_number_re}))(\s+Etchings)?)(\s*\((?<inside_parenthesis>[^\)]*)\))?";
            reg_col = RegexHelper.GetGroupCollection(re, description, "txt", "num", "inside_parenthesis", null);
            if (reg_col.Count == 3)
            {

                num = replace_to_of(reg_col["num"]);
                if (!CreatedHelper.is_valid_4_digits_year(num))
                {
                    txt = replace_to_of(reg_col["txt"]);
                    inside_parenthesis = reg_col["inside_parenthesis"];
                    if (inside_parenthesis == "") return txt;
                    return txt + ", " + inside_parenthesis;
                }
            }

            // An x-of-y after copy, numbered, edition, "Ed." or "Ed. of".
            reg_col = RegexHelper.GetGroupCollection($@"((copy|numbered|edition|Ed\.(\s+of)?)[\s,]+(?<txt>{x_of_y_re}))", description, "txt", null);
            if (reg_col.Count == 1)
            {
                txt = reg_col["txt"];
                return txt;
            }

            // "edition of (approximately) N" with optional lead-in.
            re = $@"(?<txt>{preceding_numbered_re}(from\s+)?((the|an)\s+)?edition\s+of\s+(approximately\s+)?{any_number_re})";
            reg_col = RegexHelper.GetGroupCollection(re, description, "txt", null);
            if (reg_col.Count == 1)
            {
                txt = reg_col["txt"];
                return txt;
            }

            //Case I
            re = $@"(?<res>(((?!({separator_re})).)*(artist'?s?\s+proof)((?!({separator_re}|(plus))).)*))";
            // Case I: the clause around "artist proof" or "artist's proof", stopping at a
            // separator or "plus".
            mat = My_Regex_Match(description, re);
            if (mat.Success)
            {
                string res = mat.Groups["res"].Value.Trim();
                return res;
            }


            re = $@"edition\s+(?<res>{x_of_y_re})";
            mat = My_Regex_Match(description, re);
            if (mat.Success)
            {
                string res = mat.Groups["res"].Value;
                return res;
            }

            // The whole description is "n/m" with n < m.
            re = @"^(?<n>\d+)/(?<m>\d+)$";
            mat = My_Regex_Match(description, re);
            if (mat.Success)
            {
                if (int.Parse(mat.Groups["n"].Value) < int.Parse(mat.Groups["m"].Value))
                    return description;
            }

            //Case II
            re = $@"(?<res>{x_of_y_re})";
            // Case II: any x-of-y anywhere, unless MediumHelper marks the description as a
            // measurement line.
            mat = My_Regex_Match(description, re);

            if (mat.Success)
            {

                if (!MediumHelper.is_measure_line(description, true))
                {
                    short _x, _y;
                    // Both parts must parse as short, so word, Roman and values above 32767 fail;
                    // here x may equal y.
                    if (short.TryParse(mat.Groups["_x"].Value, out _x) && short.TryParse(mat.Groups["_y"].Value, out _y) && !(_x > _y))
                    {
                        string res = mat.Groups["res"].Value;
                        return res;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// "3 / 10" becomes "3 of 10".
        /// </summary>
        static string replace_to_of(string str)
        {
            return RegexHelper.Replace(@"\s*/\s*", str, " of ");
        }

        /// <summary>
        /// The cascade's direct matches are case-insensitive.
        /// </summary>
        static Match My_Regex_Match(string input, string patern)
        {
            return Regex.Match(input, patern, RegexOptions.IgnoreCase);
        }
    }
}
