/*
 * Breaks description text into separate lines and recovers what lay between them.
 * resplit_desc_lines and split_long_line_with_periods cut at sentence ends and delimiter strings.
 * split_not_inside_brackets walks a line with one combined regex of delimiter patterns and cuts
 * only where the text before the match has no open parenthesis and the match is not a non-breaking
 * delimiter; the ToArray overloads wrap it for one line or many. get_separators_array works in
 * reverse: it builds one anchored regex from lines that are already split and returns the text
 * that separated them in the original.
 */
using CalleNix.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalleNix.Helpers
{
    public static class SplitterHelper
    {
        //Creates lines according treferences separator
        public static string[] resplit_desc_lines(string[] desc_lines, params string[] delimiters)
        {
            if (delimiters == null || delimiters.Length == 0)
                delimiters = new string[] { ", ", ";" };

            // The lookbehind needs three word characters before ". ", so "Signed. Dated" splits
            // but "St. John" does not; the period itself is dropped.
            desc_lines = desc_lines.SelectMany(line => Regex.Split(line, @"(?<=\w{3})\. ")).ToArray();
            // Empty pieces are removed before trimming, so a piece made only of spaces remains as
            // "".
            return desc_lines.SelectMany(line => line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries)).Select(s => s.Trim()).ToArray();
        }

        //Craetes lines according to referneces but maintains them 
        public static string[] _resplit_desc_lines(this string[] desc_lines, params string[] delimiters)
        {
            List<string> new_lines = new List<string>();

            for (int i = 0; i < desc_lines.Length; i++)
            {
                string l = desc_lines[i];
                // Lines must arrive already HTML-decoded; otherwise this throws.
                if (l != l.HtmlDecode())
                    throw new Exception(@"desc_lines array should be HtmlDecoded when calling _resplit_desc_lines. Please contact the Programmer.");

                // Empty pieces are kept and the delimiters are dropped.
                string[] tmp = l.Split(delimiters, StringSplitOptions.None).ToArray();
                for (int j = 0; j < tmp.Length; j++)
                    new_lines.Add(tmp[j]);
            }

            string[] res = new_lines.ToArray();
            return res;
        }

        public static string[] split_long_line_with_periods(string txt)
        {
            string[] res = Regex.Split(txt, @"\.\s");

            // Regex.Split consumed each period, so it is restored on every piece except the last.
            // Example: "A. B. C" gives "A.", "B.", "C".
            for (int i = 0; i < res.Length - 1; i++)
                res[i] = res[i] + ".";

            return res.Where(line => line.Trim() != "").Select(line => line.Trim()).ToArray();
        }

        public static string remove_paranthesis(this string str)
        {
            // Only a parenthesis that runs to the end of the string is removed: "Vase (pair) "
            // gives "Vase", but "a (b) c" is returned unchanged.
            return RegexHelper.GetValue(@"^(?<res>.*?)(\(.*\))?\s*$", str, "res").Trim();
        }

        public static List<string> split_not_inside_brackets(ParserBase pb, string _line, string[] breaking_delimiters, string[] non_breaking_delimiters = null)
        {
            string[] all_delimiters = new string[(non_breaking_delimiters == null ? 0 : non_breaking_delimiters.Length) + (breaking_delimiters == null ? 0 : breaking_delimiters.Length)];
            int all_delimiters_count = 0;
            Hashtable non_breaking_delimiters_ht = new Hashtable();
            if (non_breaking_delimiters != null)
                foreach (string x in non_breaking_delimiters)
                {
                    // Delimiters are used as regex patterns; an upper-case delimiter reports an
                    // error through pb and makes the method return null.
                    if (x != x.ToLower())
                    {
                        pb.SetStatus(new ParseExeption(ExeptionLevel.Error, "non_breaking_delimiters should be Lower Case."));
                        return null;
                    }
                    non_breaking_delimiters_ht.Add(x, null);
                    all_delimiters[all_delimiters_count++] = x;
                }

            Hashtable breaking_delimiters_ht = new Hashtable();
            if (breaking_delimiters != null)
                foreach (string x in breaking_delimiters)
                {
                    if (x != x.ToLower())
                    {
                        pb.SetStatus(new ParseExeption(ExeptionLevel.Error, "breaking_delimiters should be Lower Case."));
                        return null;
                    }
                    breaking_delimiters_ht.Add(x, null);
                    all_delimiters[all_delimiters_count++] = x;
                }

            string line = _line.HtmlDecode();

            List<string> res = new List<string>();

            int pos = 0;

            // Non-breaking patterns come first in the alternation, so at the same position they
            // win over a breaking one.
            string re = string.Join("|", all_delimiters.Select(x => "(" + x + ")").ToArray());
            while (true)
            {
                Match m = Regex.Match(line.Substring(pos), re, RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    int index = m.Index;
                    string value = m.Value;
                    string s = line.Substring(0, pos + index);

                    // Cuts only if no "(" is left unclosed in the text before the match and the
                    // matched text does not fit a non-breaking pattern. Example with breaking ",":
                    // "red, blue (dark, light), green" gives "red", "blue (dark, light)", "green".
                    if (!Regex.IsMatch(s, @"\([^\(\)]*$") && !re_ht_match_str(non_breaking_delimiters_ht, value))
                    {
                        res.Add(s.Trim());
                        // After a cut the remaining text becomes the new line, so pos is counted
                        // from its start again.
                        line = line.Substring(pos + index + value.Length).Trim();
                        pos = 0;
                    }
                    else
                        pos += index + value.Length;
                }
                else
                    break;
            }
            // Whatever follows the last cut is added as the final piece, and empty pieces are
            // dropped below.
            res.Add(line.Trim());

            return res.ToList().Where(s => s != "").ToList();
        }

        public static string[] split_not_inside_brackets_ToArray(ParserBase pb, string line, string[] breaking_delimiters, string[] non_breaking_delimiters = null)
        {
            // A null line gives null instead of an empty array.
            if (line == null)
                return null;
            string[] res = split_not_inside_brackets(pb, line, breaking_delimiters, non_breaking_delimiters).ToArray();
            return res;
        }

        public static string[] split_not_inside_brackets_ToArray(ParserBase pb, string[] lines, string[] breaking_delimiters, string[] non_breaking_delimiters = null)
        {
            List<string> res = new List<string>();
            foreach (string line in lines)
                res.AddRange(split_not_inside_brackets(pb, line, breaking_delimiters, non_breaking_delimiters));
            return res.ToArray();
        }

        private static bool re_ht_match_str(Hashtable ht, string str)
        {
            // Each key is a regex pattern, matched anywhere in str and ignoring case.
            foreach (string s in ht.Keys)
                if (Regex.IsMatch(str, s, RegexOptions.IgnoreCase))
                    return true;
            return false;
        }
        
        private static int IndexOf(this string str, int start_at, string[] values, ref string value)
        {
            // The returned index counts from start_at, not from the start of the original string.
            str = str.Substring(start_at);

            int smallest_index = -1;

            foreach (string s in values)
            {
                Match m = Regex.Match(str, s, RegexOptions.IgnoreCase);
                // Keeps the earliest match across all patterns; value is left unchanged when
                // nothing matches and -1 is returned.
                if (m.Success && (smallest_index == -1 || smallest_index > m.Index))
                {
                    smallest_index = m.Index;
                    value = m.Value;
                }
            }
            return smallest_index;
        }

        //returns the code that separates the lines in the full_text

        public static string[] get_separators_array(string full_text, string[] desc_lines)
        {
            // Group separator0 captures any text before the first line.
            string re = string.Format(@"(?<separator{0}>[\s\S]{1})", 0, "*");
            for (int i = 0; i < desc_lines.Length; i++)
            {
                string l = desc_lines[i];
                if (l != l.HtmlDecode())
                    throw new Exception(@"desc_lines array should be HtmlDecoded when calling get_separators_array(). Please contact the Programmer.");
                // Each line is escaped and followed by its own separator group; the groups between
                // lines need at least one character, and the group after the last line may be
                // empty.
                string re_tmp = Extentions.to_regex_string(l.HtmlDecode()) + string.Format(@"(?<separator{0}>[\s\S]{1})", i + 1, (i < desc_lines.Length - 1 ? "+" : "*") + "?");
                re += re_tmp;
            }
            re = "^" + re + "$";
            // Every whitespace run in the pattern becomes \s+?, so a space in a line matches any
            // run of whitespace, including newlines, in full_text.
            re = Regex.Replace(re, @"\s+", @"\s+?");

            Match m = Regex.Match(full_text, re, RegexOptions.Multiline);
            // If the lines do not appear in full_text in this order, no match is found and this
            // throws.
            if (!m.Success)
                throw new Exception("RegEx in get_separators_array() is invalid. Please contact the Programmer.");

            List<string> res = new List<string>();
            // Returns one entry more than there are lines. Example: "A<br>B" with lines "A" and
            // "B" gives "", "<br>", "".
            for (int i = 0; i <= desc_lines.Length; i++)
            {
                string tmp = m.Groups[string.Format("separator{0}", i)].Value;
                res.Add(tmp);
            }
            string[] resa = res.ToArray();
            return resa;
        }
    }
}
