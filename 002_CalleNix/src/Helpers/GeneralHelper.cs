using System.IO;

namespace CalleNix.Helpers
{
    public static class GeneralHelper
    {
        /// <summary>
        /// The page size asked of sites that page through a sale; shared, so a parser may set it.
        /// </summary>
        public static int lots_per_page = 100;

        /// <summary>
        /// An XPath condition for an element whose class list holds class_name.
        /// </summary>
        public static string XpathContainingClass(string class_name)
        {
            return "contains(concat(' ', normalize-space(@class), ' '), ' " + class_name + " ')";
        }

        /// <summary>
        /// Copies from the input's current position to its end; the output is left where writing
        /// stopped.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            input.CopyTo(output);
        }
    }
}
