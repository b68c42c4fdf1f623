/*
 * A command-line example that finds the parser for a URL, runs it and prints what it found. The
 * cache prefixes are registered first, so every http and https fetch the parser makes goes through
 * the cache. The factory then picks a parser by URL and crawl type, Init runs it, and the status
 * and each error are printed. An event prints each of its lots; any other parser is printed as one
 * lot, with its ILot and ILotDetails properties listed by reflection.
 */
using System;
using System.Net;
using CalleNix;
using CalleNix.Helpers;
using CalleNix.Interfaces;

namespace CalleNixExample
{
    /// <summary>
    /// Usage: CalleNixExample URL [Details|Results]. Parses the page from the cache and prints
    /// what the parser found.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            WebRequest.RegisterPrefix("http://", CachedWebRequestCreator.CachedHttp);
            WebRequest.RegisterPrefix("https://", CachedWebRequestCreator.CachedHttp);

            var crawlParams = new SiteCrawlParams
            {
                Url = new Uri(args[0]),
                Type = args.Length > 1 ? (CrawlType)Enum.Parse(typeof(CrawlType), args[1], true) : CrawlType.Details,
                CollectLessThanPriceLimit = true
            };
            IParser parser = CalleNixFactory.CreateObject(crawlParams);
            // The factory gives null when no site claims the URL.
            if (parser == null)
            {
                Console.WriteLine("No parser for " + crawlParams.Url);
                return 1;
            }
            Console.WriteLine(parser.ToolName);
            parser.Init(crawlParams);
            Console.WriteLine("Status: " + parser.Status);
            foreach (ParseExeption error in parser.Errors)
                Console.WriteLine(error.Level + ": " + error.UserMessage);

            var ev = parser as IEvent;
            if (ev != null)
            {
                foreach (ILot lot in ev.Lots)
                    Print(lot);
            }
            else
                Print(parser);
            return 0;
        }

        static void Print(object lot)
        {
            Console.WriteLine("--");
            foreach (var type in new[] { typeof(ILot), typeof(ILotDetails) })
            {
                if (!type.IsInstanceOfType(lot)) continue;
                foreach (var p in type.GetProperties())
                {
                    object value = p.GetValue(lot);
                    if (value is Artists) value = ((Artists)value).FullSourceName;
                    // A Dimensions value prints as "H x W x D Unit", for example "50 x 60 x  cm"
                    // when D is empty.
                    if (value is Dimensions) { var d = (Dimensions)value; value = d.H + " x " + d.W + " x " + d.D + " " + d.Unit; }
                    // Null values and image streams are left out.
                    if (value != null && !(value is System.IO.Stream)) Console.WriteLine(p.Name + ": " + value);
                }
            }
        }
    }
}
