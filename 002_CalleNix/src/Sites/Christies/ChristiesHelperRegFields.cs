using System;
using CalleNix.Helpers;
using System.Text.RegularExpressions;

namespace CalleNix.Sites.Christies
{
    class ChristiesHelperRegFields : AHelperRegFields
    {
        /// <summary>
        /// Matches a line where "on" or "in" is followed, after any number of words, by a term from
        /// MediumHelper.medium_after_on_re. Such a line counts as a continuation of the medium
        /// text.
        /// </summary>
        static string is_medium_line_structure_re = String.Format(@"(^|\W)(on|in)\s+(\w+\s+)*({0})(\W|$)", MediumHelper.medium_after_on_re);
        public override string get_Medium(string[] desc_ar, string title = null, string description = null)
        {
            if (desc_ar == null)
                return null;

            int excellent_match_i = -1;
            int medium_match_i = -1;
            int close_to_title_medium_match_i = -1;
            // The first pass runs with line exclusion on. The second pass runs with it off, and
            // only if the first found neither an excellent nor a title-like line. Indexes the
            // first pass already set carry into the second.
            get_match_i(desc_ar, title, ref excellent_match_i, ref medium_match_i, ref close_to_title_medium_match_i, true);
            if (excellent_match_i == -1 && close_to_title_medium_match_i == -1)
            {
                get_match_i(desc_ar, title, ref excellent_match_i, ref medium_match_i, ref close_to_title_medium_match_i, false);
            }


            // With no excellent match, only a title-like line can supply the medium. If there is
            // none, the value is -1, so any weaker match is dropped and null is returned.
            if (excellent_match_i == -1)
            {
                medium_match_i = close_to_title_medium_match_i;
            }

            int mediumi = excellent_match_i == -1 ? medium_match_i : excellent_match_i;

            if (mediumi > -1)
            {
                string medium_str = desc_ar[mediumi];

                // The separators are indexed in step with desc_ar, so appended lines keep their
                // original joining text. Without a description the lines are taken as joined by
                // line breaks.
                string[] description_separators = SplitterHelper.get_separators_array(Extentions.HtmlToText(Regex.Replace(description ?? string.Join("\n", desc_ar), "<br>", "\n", RegexOptions.IgnoreCase)), desc_ar);
                for (int line_after_medium_i = mediumi + 1; line_after_medium_i < desc_ar.Length; line_after_medium_i++)
                {
                    string line_after_medium = desc_ar[line_after_medium_i];
                    // Medium text only continues until the first measurement or year line.
                    if (MediumHelper.is_measure_line(line_after_medium, true) || Extentions.IsValidYear(line_after_medium, false))
                        break;
                    if (
                        Regex.IsMatch(line_after_medium, is_medium_line_structure_re) ||
                        MediumHelper._is_medium_line(line_after_medium, true, true) != false
                    )
                        medium_str += description_separators[line_after_medium_i] + desc_ar[line_after_medium_i];
                }



                // Removes a leading count, "3D" or "unique" and its whitespace. For example,
                // "unique bronze" becomes "bronze" and "12 oil on canvas" becomes "oil on canvas".
                var unitrimmed_match = Regex.Match(medium_str, @"((3D|\d+|unique)\s+)?(?<trimmed_measure>[\s\S]+)$", RegexOptions.Multiline);
                if (!unitrimmed_match.Success)
                    return null;

                return unitrimmed_match.Groups["trimmed_measure"].Value;
            }

            return null;
        }

        /// <summary>
        /// A line with status true that is close to the title keeps overwriting the title index, so
        /// the last such line wins. The first null-status line fills medium_match_i only if it is
        /// still unset. The first other true line ends the scan. Without a title no line is close
        /// to it.
        /// </summary>
        private static void get_match_i(string[] desc_ar, string title, ref int excellent_match_i, ref int medium_match_i, ref int close_to_title_medium_match_i, bool _do_exclude_other_line)
        {
            for (int i = 0; i < desc_ar.Length; i++)
            {
                string line = desc_ar[i];
                bool? line_status = MediumHelper._is_medium_line(line, _do_exclude_other_line, true);
                if (line_status == true && title != null && CompareHelper.strings_are_close(title, line, 0))
                {
                    close_to_title_medium_match_i = i;
                }
                else if (medium_match_i == -1 && line_status == null)
                    medium_match_i = i;
                else if (line_status == true)
                {
                    excellent_match_i = i;
                    break;
                }
            }
        }
    }
}
