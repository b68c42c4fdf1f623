/*
 * Pairs a medium description with a regular expression string, both public fields.
 */
using CalleNix.Interfaces;

namespace CalleNix.Helpers
{
    public class MediumInfo 
    {
        public string Description;
        public string RegEx;
    }
}
