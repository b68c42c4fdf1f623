/*
 * Writes text as a line to a fixed local file, overwriting unless append is true.
 */
using System.IO;


namespace CalleNix.Helpers
{
    public static class LogHelper
    {
        public static void WriteStringToFile(string text, bool append = false)
        {
            StreamWriter sw = new StreamWriter(@"E:\My Desktop\AAA.htm", append);
            sw.WriteLine(text);
            sw.Close();
        }
    }
}
