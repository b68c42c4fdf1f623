/*
 * Implements the lot-field lookups of ILotFields by passing each request to a shared helper class.
 * Site parsers that inherit it get medium, edition, creation date and signature detection without
 * parsing these themselves. Only is_Signed does its own matching, with the pattern below.
 */
using CalleNix.Interfaces;

namespace CalleNix.Helpers
{
    public abstract class AHelperRegFields : ILotFields
    {
        /// <summary>
        /// Matches the whole word "signed" or "dated" in English, German, French or Italian, so
        /// is_Signed also returns true for a text that is only dated.
        /// </summary>
        public const string signed_or_dated_re = @"((\b(signed|signiert|signé|firmato)\b)|(\b(dated|datiert|daté|datato)\b))";
               
        public bool is_Measure_line(string description_line)
        {
            bool res = MediumHelper.is_measure_line(description_line);
            return res;
        }
               
        public string get_Created(ILotDetails pb, string[] desc_lines)
        {
            // A null array gives null at once; otherwise the lines are joined with CRLF into one
            // text for CreatedHelper.
            if (desc_lines == null) return null;
            string created = CreatedHelper.get_Created_form_Description_string(desc_lines.JoinArray("\r\n"), pb);
            return created;
        }

        public string get_Edition(ParserBase pb, string[] desc_lines)
        {
            string edition = EditionHelper.get_Edition(pb, desc_lines);
            return edition;
        }

        public virtual string get_Medium(string[] desc_ar, string title = null, string description = null)
        {
            string medium = MediumHelper.get_medium_from_description(desc_ar, false, title);
            return medium;
        }
        public bool is_Signed(string description)
        {
            bool _signed = RegexHelper.IsMatch(description, signed_or_dated_re);
            return _signed;
        }
    }

}
