/*
 * Spells whole numbers as English words, wraps indexes into a fixed range, and checks whether a
 * creation date fits an artist's dates. ToEnglish splits the value into groups of three digits
 * from the lowest up, names each group with ProcessGroup, and adds the scale word before the text
 * built so far. The word tables also make up numberInWordsRe, a regex alternation that matches any
 * of these words or whitespace. The date check relies on CreatedHelper to pull begin and end years
 * out of both strings.
 */
using System;
using System.Linq;

namespace CalleNix.Helpers
{
    public static class NumberUtils
    {
        #region Members

        private static string[] onesMapping = new[] { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
        private static string[] tensMapping = new[] { "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };
        private static string[] groupMapping = new[] { "Hundred", "Thousand", "Million", "Billion", "Trillion" };
        /// <summary>
        /// Alternation of every ones, tens and scale word plus \s, so a caller can match a run of
        /// spelled-out number text.
        /// </summary>
        public static string numberInWordsRe = String.Format(@"{0}|{1}|{2}|\s", String.Join(@"|", onesMapping), String.Join(@"|", tensMapping), String.Join("|", groupMapping));
        #endregion

        #region ToEnglish

        public static string ToEnglish(this int number)
        {
            return ToEnglish((long)number);
        }

        /// <summary>
        /// Result always starts with "Positive" or "Negative" for nonzero input; for example, 1234
        /// gives a group 234 named "Two Hundred Thirty Four" and then a group 1 named "One" with
        /// "Thousand" put in front.
        /// </summary>
        public static string ToEnglish(this long number)
        {

            if (number == 0)
                return onesMapping[number];

            string prefix = "Positive";
            if (number < 0)
            {
                prefix = "Negative";
                // Math.Abs throws OverflowException for long.MinValue, which has no positive
                // counterpart.
                number = Math.Abs(number);
            }

            string words = null;
            int groupIndex = 0;
            while (number > 0)
            {
                int n = (int)(number % 1000);
                number /= 1000;
                string groupDescription = ProcessGroup(n);

                // A group of 000 returns null and adds no words, yet groupIndex still advances, so
                // 1000000 reads "One Million" with no empty Thousand.
                if (groupDescription != null)
                {

                    if (groupIndex > 0)
                        words = groupMapping[groupIndex] + " " + words;
                    words = groupDescription + " " + words;
                }
                groupIndex++;
            }

            return prefix + " " + words;
        }

        /// <summary>
        /// Returns null for 0, so callers can skip empty groups; 305 gives "Three Hundred Five" and
        /// 17 gives "Seventeen" from onesMapping.
        /// </summary>
        private static string ProcessGroup(int number)
        {
            int tens = number % 100;
            int hundreds = number / 100;

            string words = null;
            if (hundreds > 0)
                words = onesMapping[hundreds] + " " + groupMapping[0];

            if (tens > 0)
            {
                if (tens < 20)
                    words += (words != null ? " " : "") + onesMapping[tens];
                else
                {
                    int ones = tens % 10;
                    tens = (tens / 10) - 2; // 20's offset
                    words += (words != null ? " " : "") + tensMapping[tens];
                    if (ones > 0)
                        words += (words != null ? " " : "") + onesMapping[ones];
                }

            }
            return words;
        }
        #endregion

        #region New
        /// <summary>
        /// Wraps any index into 0..count-1 and needs count greater than 0; for example, -1 with
        /// count 5 gives mul 1 and (−1+5)%5 = 4, and 7 gives 2.
        /// </summary>
        public static int NormalizeIndex(this int index, int count)
        {
            int mul = index < 0 ? (-index) / count + 1 : 0;
            index = (index + mul * count) % count;
            return index;
        }
        #endregion

        #region Generally
        /// <summary>
        /// Returns false when the creation text yields no dates, or when
        /// only_if_in_artist_years_range is set and the artist text yields neither year.
        /// </summary>
        public static bool is_dates_in_range_of_artist_living_years(string artist, string creation_year, bool only_if_in_artist_years_range = false)
        {
            string year;
            int? begin1 = null, end1 = null;
            CreatedHelper.extract_Dates_from_Field(ref artist, out year, ref begin1, ref end1);
            if (only_if_in_artist_years_range && begin1 == null && end1 == null)
                return false;
            int? begin2 = null, end2 = null;
            if (!CreatedHelper.extract_Dates_from_Field(ref creation_year, out year, ref begin2, ref end2))
                return false;
            // Either begin unknown or creation beginning more than five years after the artist's
            // begin, and not after a known end: with begin1 1900 and end1 1980, begin2 1950 passes
            // but 1903 fails.
            if (   (begin1 == null || begin2 == null || begin1 + 5 < begin2)
                && (end1 == null || end1 >= begin2))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
