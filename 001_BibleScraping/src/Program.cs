using System;
using System.Windows.Forms;

namespace Bible_Scraping
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Form1 starts the scrape itself when first shown, with no click needed.
            Application.Run(new Form1());
        }
    }
}
