using System.IO;

namespace CalleNix.Helpers
{
    public static class GeneralHelper
    {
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
