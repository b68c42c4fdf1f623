using System.Collections;
using System.Globalization;
using System.IO;

namespace CalleNix.Helpers
{
    public partial class PriceLimitHelper
    {
        /// <summary>
        /// Reads exchange_to_dollar.txt, shipped inside the library: a line per currency, its
        /// upper-case code and the units of it that one dollar buys.
        /// </summary>
        static void fill_exchange_to_dollar_ht()
        {
            var ht = new Hashtable();
            using (var sr = new StreamReader(typeof(PriceLimitHelper).Assembly.GetManifestResourceStream("CalleNix.exchange_to_dollar.txt")))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ');
                    if (parts.Length == 2)
                        ht[parts[0].ToUpper()] = float.Parse(parts[1], CultureInfo.InvariantCulture);
                }
            }
            exchange_to_dollar_ht = ht;
        }
    }
}
