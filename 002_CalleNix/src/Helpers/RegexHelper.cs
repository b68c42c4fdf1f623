/*
 * Wraps System.Text.RegularExpressions calls so every pattern runs with the same case-insensitive,
 * single-line options. Single values, lists of values and name/value collections come from the
 * same match calls. GetValue and GetGroupCollection extend the pattern string, while IsMatch and
 * Shrink_WhiteSpaces extend the input.
 */
using HtmlAgilityPack;
using CalleNix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalleNix.Helpers
{
    public static class RegexHelper
    {
        /// <summary>
        /// Singleline lets "." match newlines, which matters for multi-line description text.
        /// </summary>
        private static RegexOptions regexOptions = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        public static Match GetGroup(string Pattern, string Input, string GroupName)
        {
            return Regex.Match(Input, Pattern, regexOptions);
        }

        /// <summary>
        /// Returns null when nothing matches; an unknown or non-participating group gives "", not
        /// null.
        /// </summary>
        public static string GetValue(this string Pattern, string Input, string GroupName)
        {
            Match match = Regex.Match(Input, Pattern, regexOptions);
            if (match.Success)
            {
                return match.Groups[GroupName].Value;
            }
            else
            {
                return null;
            }
        }

        internal static NameValueCollection GetKeyValueCollection(string Pattern, string Input)
        {
            MatchCollection matches = Regex.Matches(Input, Pattern, regexOptions);
            if (matches.Count > 0)
            {
                var collection = new NameValueCollection();
                for (int i = 0; i < matches.Count; i++)
                {
                    // Keys are trimmed and values are not; NameValueCollection.Add under a
                    // repeated key keeps both values under that key.
                    collection.Add(matches[i].Groups["key"].Value.Trim(), matches[i].Groups["value"].Value);
                }
                return collection;
            }
            else
            {
                return new NameValueCollection();
            }
        }

        public static NameValueCollection GetGroupCollection(this string Pattern, string Input, params string[] GroupName)
        {
            MatchCollection matches = Regex.Matches(Input, Pattern, regexOptions);
            bool getfirst = false;
            // A trailing null in GroupName means only the first match is read, e.g. (p, s, "a",
            // "b", null); an empty GroupName array throws on this index.
            if (GroupName[GroupName.Length - 1] == null)
            {
                getfirst = true;
                GroupName = GroupName.Take(GroupName.Length - 1).ToArray();
            }
            if (matches.Count > 0)
            {
                var collection = new NameValueCollection();
                for (int i = 0; i < matches.Count; i++)
                {
                    for (int j = 0; j < GroupName.Length; j++)
                    {
                        // Across matches, values pile up under each group name in match order.
                        collection.Add(GroupName[j], matches[i].Groups[GroupName[j]].Value);
                    }
                    if (getfirst) break;
                }
                return collection;
            }
            else
            {
                return new NameValueCollection();
            }
        }

        internal static string Shrink_WhiteSpaces(this string Input)
        {
            // Replace passes null through, so a null Input reaches Trim and throws.
            return Replace(@"\s+", Input, " ").Trim();
        }
        internal static string[] GetValues(string Pattern, string Input, string GroupName)
        {
            MatchCollection matches = Regex.Matches(Input, Pattern, regexOptions);
            List<string> list = new List<string>();
            foreach (Match item in matches)
            {
                // One entry per match, "" where the group did not take part.
                list.Add(item.Groups[GroupName].Value);
            }
            return list.ToArray();
        }

        internal static string Replace(string Pattern, string Input, string ReplaceWith)
        {
            if (Input == null) return Input;
            return Regex.Replace(Input, Pattern, ReplaceWith, regexOptions);
        }

        public static bool IsMatch(this string Input, string Pattern)
        {
            return Regex.IsMatch(Input, Pattern, regexOptions);
        }
    }
}
