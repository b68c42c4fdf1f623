/*
 * Contract for reading Created, Edition and Medium from split description lines, and for spotting
 * measure lines and signatures.
 */
namespace CalleNix.Interfaces
{
    public interface ILotFields
    {
        bool is_Measure_line(string description_line);
        string get_Created(ILotDetails pb, string[] desc_lines);
        string get_Edition(ParserBase pb, string[] desc_lines);
        string get_Medium(string[] desc_lines, string title = null, string description = null);
        bool is_Signed(string description);
    }
}
