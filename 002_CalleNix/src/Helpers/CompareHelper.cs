/*
 * Decides whether two names or titles refer to the same thing. It turns one string into a loose
 * regular expression and searches for it in the other, in both directions. That pattern accepts
 * initials, dashes, the letter ó, a parenthesised suffix and up to two extra words between words.
 * SimilarityTool gives a separate letter-pair score, and a case-insensitive edit distance is also
 * kept here.
 */
using CalleNix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalleNix.Helpers
{
    public static class CompareHelper
    {
        /// <summary>
        /// True when either string, made into a pattern, is found in the other. For example, "J.
        /// Smith" and "John Smith" match because "John Smith" as a pattern accepts an initial for
        /// each word.
        /// </summary>
        public static bool are_strings_similar(this string string_1, string string_2)
        {
            bool res=is_second_string_in_first_string(string_1, string_2);
            if (res)
            {
                return true;
            }
            res = CompareHelper.is_second_string_in_first_string(string_2, string_1);
            return res;
        }
        static bool is_second_string_in_first_string(string first_string, string second_string)
        {
            // Everything from the first "(" on is dropped, so "John Smith (1950)" compares as
            // "John Smith".
            string second_string_re = replace_to_standard_string_and_trim(second_string.Split(new char[] { '(' })[0]);
            // Keeps only the first two words when there are three or more, so "John Paul Smith"
            // becomes "John Paul". With only two words, each word would need a space after it, so
            // "John Smith" stays whole.
            second_string_re = Regex.Replace(second_string_re, @"((\w+\s+){2}).*$", "$1").Trim();
            second_string_re = second_string_re.to_regex_string();
            second_string_re = regex_string_can_be_initial(second_string_re);            
            // Each gap between words may hold up to two further words, so the pattern for "John
            // Smith" also finds "John Paul Smith".
            second_string_re = Regex.Replace(second_string_re, @"\s+", @"\s+(\w+\s+){0,2}");

            // The searched text gets the same dash and ó folding as the pattern. The search is
            // unanchored and ignores case.
            first_string = replace_to_standard_string_and_trim(first_string);
            bool res = Regex.IsMatch(first_string, second_string_re, RegexOptions.IgnoreCase);
            return res;
        }
        /// <summary>
        /// Rewrites each word of two or more characters as "initial with a dot, or the full word",
        /// so "John" becomes "(J\.|John)". The captured boundaries are zero-width, so no \b is
        /// written into the result.
        /// </summary>
        static string regex_string_can_be_initial(string string_re)
        {
            string res = Regex.Replace(string_re, @"(\b)(\w)(\w)([\w]*)(\b)", @"$1($2\.|$2$3$4)$5");
            return res;
        }

        static string replace_to_standard_string_and_trim(string str)
        {
            string replaced = Regex.Replace(str.Replace("ó", "o"), "[–-]", " ").Trim();
            return replaced;
        }

        public class SimilarityTool
        {
            /// <summary>
            /// True when the dissimilarity, 1 minus the score, is below max_diff_prec. For example,
            /// a score of 0.4 passes with 0.7, because 0.6 &lt; 0.7.
            /// </summary>
            public static bool LetterPairMatchesCompareStrings(string str1, string str2, double max_diff_prec = 0)
            {
                double similar_prec = _LetterPairMatchesCompareStrings(str1, str2);
                return (1 - similar_prec) < max_diff_prec;
            }

            /// <summary>
            /// Dice coefficient over upper-cased adjacent letter pairs, from 0 to 1. "FRANCE" gives
            /// FR RA AN NC CE and "FRENCH" gives FR RE EN NC CH: two of the ten pairs are shared,
            /// so the score is 2*2/10 = 0.4.
            /// </summary>
            public static double _LetterPairMatchesCompareStrings(string str1, string str2)
            {
                var pairs1 = WordLetterPairs(str1.ToUpper());
                var pairs2 = WordLetterPairs(str2.ToUpper());

                int intersection = 0;
                int union = pairs1.Count + pairs2.Count;
                for (int i = 0; i < pairs1.Count; i++)
                {
                    for (int j = 0; j < pairs2.Count; j++)
                    {
                        if (pairs1[i] == pairs2[j])
                        {
                            intersection++;

                            pairs2.RemoveAt(j);//Must remove the match to prevent "GGGG" from appearing to match "GG" with 100% success

                            break;
                        }
                    }
                }
                return (2.0 * intersection) / union;
            }
            /// <summary>
            /// Splits on single whitespace characters and skips the empty tokens that repeated
            /// spaces produce, so pairs never span two words.
            /// </summary>
            static List<string> WordLetterPairs(string str)
            {
                var AllPairs = new List<string>();

                // Tokenize the string and put the tokens/words into an array
                var Words = Regex.Split(str, @"\s");

                // For each word
                for (var w = 0; w < Words.Length; w++)
                {
                    if (!string.IsNullOrEmpty(Words[w]))
                    {
                        // Find the pairs of characters
                        var PairsInWord = LetterPairs(Words[w]);

                        for (int p = 0; p < PairsInWord.Length; p++)
                        {
                            AllPairs.Add(PairsInWord[p]);
                        }
                    }
                }
                return AllPairs;
            }
            static string[] LetterPairs(string str)
            {
                var numPairs = str.Length - 1;

                var pairs = new string[numPairs];

                for (var i = 0; i < numPairs; i++)
                {
                    pairs[i] = str.Substring(i, 2);
                }
                return pairs;
            }
        }

        /// <summary>
        /// Removes dots, dashes, whitespace and commas and lower-cases both strings before the
        /// two-way test, so "J.-P. Smith" and "jp smith" both become "jpsmith".
        /// </summary>
        public static bool strings_are_close(string s, string t, double max_diff_prec = 0)
        {
            s = clean_compared_string(s);
            t = clean_compared_string(t);
            return is_second_string_in_first_string(s, t) || is_second_string_in_first_string(t, s);
        }

        static string clean_compared_string(string s)
        {
            return Regex.Replace(s, @"[\.\-\s,]", "").ToLower();
        }

        /// <summary>
        /// Case-insensitive edit distance kept in two rows; "kitten" and "sitting" give 3. The row
        /// named previousRow is the one being filled, and it is copied into currentRow after each
        /// character of s.
        /// </summary>
        static int LevenshteinDistance(string s, string t)
        {
            if (s == t) return 0; if (s.Length == 0) return t.Length; if (t.Length == 0) return s.Length;
            int[] currentRow = new int[t.Length + 1];
            int[] previousRow = new int[t.Length + 1];

            for (int i = 0; i < currentRow.Length; i++) currentRow[i] = i;

            for (int i = 0; i < s.Length; i++)
            {
                previousRow[0] = i + 1;
                for (int j = 0; j < t.Length; j++)
                {
                    int cost = (char.ToLower(s[i]) == char.ToLower(t[j])) ? 0 : 1;
                    previousRow[j + 1] = Math.Min(previousRow[j] + 1, Math.Min(currentRow[j + 1] + 1, currentRow[j] + cost));
                }

                for (int j = 0; j < currentRow.Length; j++) currentRow[j] = previousRow[j];
            }
            return previousRow[t.Length];
        }

    }
}
