/*
 * Extracts height, width, depth and a unit from free-text measurement strings such as "H.7-7/8 x
 * W.7 x D.190 cm". get_Dimensions tries a list of patterns in order, each of which can capture
 * groups named h, w, d and u. get_Dimensions_from_single_RegEx turns the captured texts into
 * floats through ToFloat and the unit through ToUnit, converting millimetres to centimetres.
 * ToFloat reads plain numbers, "a b/c" mixed fractions and trailing fraction glyphs, using
 * FractionsHashtable for the glyphs, and signals an unreadable number with -1. get_Dimensions
 * turns any exception into null.
 */
using CalleNix.Interfaces;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;

namespace CalleNix.Helpers
{
    public static class DimensionsHelper 
    {
        /// <summary>
        /// A period after in, cm or mm is part of the unit; the double quote and apostrophe are
        /// read as inches by ToUnit.
        /// </summary>
        public const string unit_re = @"(in\.?|cm\.?|mm\.?|""|')";
        /// <summary>
        /// A number is a run of digits, slashes, spaces and fraction glyphs; a comma, dot or hyphen
        /// belongs to it only when a digit follows, so "7-7/8" and "2,5" match whole but a trailing
        /// period is left out.
        /// </summary>
        public const string number_re = @"([\d/\s⅛¼⅓½⅔⅝¾⅞]|((,|\.|-)\d))+";
        /// <summary>
        /// Skips an optional parenthesised aside between a value and its keyword.
        /// </summary>
        public const string paranthesis_re = @"\s*(\([^\)]*\)\s*)?"; // For example ;(155 KB), or (double size)

        public const string height_re = @"(high|height|tallest)";
        public const string width_re = @"(diameter|wide)";
        public const string depth_re = @"deep";
        public const string separator = @"(×|x|☓|by)";

        //Example: H.7-7/8 x W.7 x D.190 cm 
        public static string _re0 =
            "(" +
                @"((^|\W)h(:|\.)?\s*(?<h>" + number_re + @")\s*(" + unit_re + @"[\s;]*)?" + @")|" + //gets h, 7-7/8 and u, cm
                @"((^|\W)+w(:|\.)?\s*(?<w>" + number_re + @")\s*(" + unit_re + @"[\s;]*)?" + @")|" + //gets w, .7 and u, cm
                @"((^|\W)+(d|dm)(:|\.)?\s*(?<d>" + number_re + @")\s*(" + unit_re + @"[\s;]*)?" + @")|" + //gets d, 190 and u, cm
                @"(,\s*)" + //To support "H.49-3/4cm, W.43-1/2cm, 32kg"
            ")+" + "(?<u>" + unit_re + @")";

        //Example:3.7/8in. high x 4.1/8in. diameter C set of 4, 9.5/8in. high x 10.1/8in. diameter C set of 3, and 12.3/8in. high x 14.3/8in. diameter C set of 3
        public static string _re1 =
            @"(height)?" + "(?<h>" + number_re + @"?)" +
            @"(\s*(?<u>" + unit_re + @"))?\s*(×|x|☓|by)\s*(width|diameter)?(?<w>" + number_re + @")" +
            @"\s*((×|x|☓|by)\s*(depth)?(?<d>" + number_re + @"))?" + @"\s*(?<u>" + unit_re + @")";

        //For a sample, see test_classic_12_13
        public static string _re2 =
            @"(?<h>" + number_re + @")\s*(?<u>" + unit_re + @")" + paranthesis_re + height_re +
            @"(\;\s+(?<w>" + number_re + @")\s*" + unit_re + paranthesis_re + width_re + @")?" +
            @"(\;\s+(?<d>" + number_re + @")\s*" + unit_re + @"\s+(\([^\)]*\)\s+)?" + depth_re + @")?";

        //For a sample, see test_classic_21
        public static string _re31 =
            @"(?<w>" + number_re + @"?)\s*(?<u>" + unit_re + @")" + paranthesis_re + @"\s*(long|([\w\s]*wide))";

        //For a sample, see test_classic_18
        public static string _re32 =
            @"width\s*(?<w>" + number_re + @"?)\s*(?<u>" + unit_re + @")";

        //For a sample, see test_classic_19
        public static string _re4 = width_re + @":?\s*(?<w>" + number_re + @"?)\s*(?<u>" + unit_re + @")";

        //For a sample, see test_classic_20
        public static string _re5 = @"(?<h>" + number_re + @"?)\s*(?<u>" + unit_re + @")" + paranthesis_re + @"\s*(high)?";

        //For a sample, see test_classic_25
        public static string _re6 =
            "^((((?<h>" + number_re + @")\s+h)|((?<w>" + number_re + @")\s+(w|dia(\s+w)?))|((?<d>" + number_re + @")\s+d))\s*" + @"(×|x|☓|by)?\s*)+((?<u>" + unit_re + @"))";


        //For a sample, see test_classic_35
        public static string _re7 =
            @"^\s*(?<u>" + unit_re + @")\s*(?<h>" + number_re + @")\s*" + @"(×|x|☓|by)\s*(?<w>" + number_re + @")" +
            @"(\s*(×|x|☓|by)\s*(?<d>" + number_re + @"))?";

        /// <summary>
        /// get_Dimensions returns the first pattern that yields any of H, W or D, so order matters:
        /// _re5 accepts any number followed by a unit, and placing it earlier would keep the more
        /// specific labelled and "h x w x d" patterns from ever being used.
        /// </summary>
        public static string[] default_regexs = new string[] { _re0, _re1, _re2, _re31, _re32, _re4, _re5, _re6, _re7 };

        /// <summary>
        /// Shared lookup from a single fraction glyph to its decimal value, read by ToFloat.
        /// </summary>
        private static Hashtable fractions_ht = new FractionsHashtable();

        //You can also give more specific regexs      

        public static Dimensions get_Dimensions(ParserBase pb ,string[] regexs, string measure)
        {
            try
            {
                // A null or empty string returns null without trying any pattern.
                if  (measure != null && measure!="")
                {
                    for (int i = 0; i < regexs.Length; i++)
                    {
                        string re = regexs[i];
                        Dimensions res = get_Dimensions_from_single_RegEx(pb, re, measure);
                        // A pattern that captured only a unit counts as a miss, so the next
                        // pattern is tried.
                        if (res != null && (res.D != null || res.W != null || res.H != null))
                            return res;
                    }
                    return null;

                }
                else return null;

            }
            catch (Exception)
            {
                // Any exception, including one from a null regexs array, gives the same null as no
                // match.
                return null;
            }
        }

        public static Dimensions get_Dimensions_Default(string measure)
        {
            // A null ParserBase means failed-number warnings are not reported anywhere.
            return get_Dimensions(null, default_regexs, measure);
        }

        public static Units? ToUnit(this string unit)
        {
            // Only the start of the unit is tested, so "cm." and "in." also match; anything else,
            // including "mm", gives null.
            if (RegexHelper.IsMatch(unit, @"^cm"))
                return Units.Cm;

            if (RegexHelper.IsMatch(unit, @"^(in|""|')"))
                return Units.Inch;
            
            return null;
        }

        public static float? ToFloat(this string measure)
        {
            try
            {
                measure = measure.Trim();
                // An empty value means the dimension is absent and yields null, unlike the -1
                // returned for unreadable text.
                if (string.IsNullOrEmpty(measure))
                    return null;
                
                // "1 3/8"
                NameValueCollection g = RegexHelper.GetGroupCollection(@"(?<int>.*?)(?<numerator>\d+)\s*/(?<denominator>\d+)\s*$", measure, "int", "numerator", "denominator");
                // Example "7 7/8": the lazy int group takes "7 " (the trailing space is accepted
                // by Convert.ToInt32), numerator 7, denominator 8, giving 7 + 7/8 = 7.875.
                if (g.Count == 3)
                {
                    string s = g["int"];
                    int i = 0;
                    if (s != "")
                        i = Convert.ToInt32(s);
                    // The numerator is parsed as a float so the division is not integer division:
                    // "1/2" gives 0.5, not 0.
                    float res_f = i + float.Parse(g["numerator"]) / Convert.ToInt32(g["denominator"]);
                    return res_f;
                }
                
                int len = measure.Count();
                string last_char = measure[len - 1].ToString();
                
                float? fraction = null;
                // Example "9½": the glyph maps to 0.5, is stripped, and 9 is parsed, giving 9.5.
                if (fractions_ht.ContainsKey(last_char))
                {
                    fraction = float.Parse(fractions_ht[last_char].ToString());
                    measure = measure.Substring(0, len - 1).Trim();
                }

                float f = float.Parse(measure);
                return f + (fraction == null ? 0 : (float)fraction);
            }
            catch (Exception)
            {
                // -1 marks an unreadable number; get_Dimensions_from_single_RegEx checks for it.
                return -1;
            }
        }

        //Parses measure according to given regex
        private static Dimensions get_Dimensions_from_single_RegEx(ParserBase pb, string regex, string measure)
        {
            NameValueCollection g = RegexHelper.GetGroupCollection(regex, measure, "h", "w", "d", "u", null);
            if (g.Count > 1) //Checks if we got any match
            {
                string h = g["h"];
                string w = g["w"];
                string d = g["d"];
                string u = g["u"];

                // Commas become decimal points and hyphens become spaces, so "2,5" reads as 2.5
                // and "7-7/8" as the mixed fraction 7 7/8.
                float? H = h.Replace(",", ".").Replace("-", " ").ToFloat();
                float? W = w.Replace(",", ".").Replace("-", " ").ToFloat();
                float? D = d.Replace(",", ".").Replace("-", " ").ToFloat();

                // One unreadable value discards the whole match, so get_Dimensions goes on to the
                // next pattern.
                if (H == -1 || W == -1 || D == -1)
                {
                    if (pb != null)
                        pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to get some Measure details."));
                    return null;
                }

                Units? u1 = u.ToUnit();

                // Example: 190 mm becomes 19 cm; null values stay null under division. This must
                // come before the null-unit check because ToUnit returns null for mm.
                if (RegexHelper.IsMatch(u, "mm")) //Converts mm to cm
                {
                    H = H / 10;
                    W = W / 10;
                    D = D / 10;
                    u1 = Units.Cm;
                }

                if (u1 == null)
                    return null;

                return new Dimensions(u1.Value, H, W, D);
            }
            return null;
        }
    }

    /// <summary>
    /// Keys are single glyphs because ToFloat looks up only the last character of a value.
    /// </summary>
    public class FractionsHashtable : Hashtable
    {
        public FractionsHashtable()
        {
            //Decimal fractions
            Add("⅛", 0.125);
            Add("¼", 0.25);
            Add("⅓", 0);
            Add("½", 0.50);
            Add("⅔", 0);
            Add("⅝", 0.625);
            Add("¾", 0.75);
            Add("⅞", 0.875);
        }

    }
}
