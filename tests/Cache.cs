using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using CalleNix;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using Xunit;

// The parsers share static state (GeneralHelper.lots_per_page, the cache's last write time).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Registers the page cache as Form1 does and writes pages into it, under the file name
    /// the cache itself computes.
    /// </summary>
    public static class Cache
    {
        static Cache()
        {
            WebRequest.RegisterPrefix("http://", CachedWebRequestCreator.CachedHttp);
            WebRequest.RegisterPrefix("https://", CachedWebRequestCreator.CachedHttp);
        }

        public static string FileFor(string url, string post_data = null, CookieContainer cookies = null)
        {
            var m = typeof(CachedHttpWebRequest).GetMethod("get_cache_file_name", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)m.Invoke(null, new object[] { new Uri(url), post_data, cookies });
        }

        /// <summary>
        /// Writes body as the page for url; head lines such as "Cookie: ..." go before it.
        /// </summary>
        public static void Put(string url, string body, string post_data = null, params string[] head)
        {
            var text = new StringBuilder();
            foreach (string h in head) text.Append(h).Append("\r\n");
            File.WriteAllText(FileFor(url, post_data), text.Append(body).ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Runs a crawl as a caller does: the factory's parser for url and type, then Init.
        /// </summary>
        public static IParser Run(string url, CrawlType type)
        {
            var crawl = new SiteCrawlParams { Url = new Uri(url), Type = type };
            IParser parser = CalleNixFactory.CreateObject(crawl);
            parser.Init(crawl);
            return parser;
        }

        /// <summary>
        /// Runs an event crawl as Run does, with MaxLotsCount set to max before Init.
        /// </summary>
        public static IEvent RunWithMax(string url, CrawlType type, int max)
        {
            var crawl = new SiteCrawlParams { Url = new Uri(url), Type = type };
            var ev = (IEvent)CalleNixFactory.CreateObject(crawl);
            ev.MaxLotsCount = max;
            ((IParser)ev).Init(crawl);
            return ev;
        }

        /// <summary>
        /// Puts the fixture Pages/name for url.
        /// </summary>
        public static void PutPage(string url, string name, string post_data = null)
        {
            Put(url, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pages", name)), post_data);
        }
    }
}
