/*
 * Checks the cache-backed request pipeline. A page written with Cache.Put comes back from
 * WebRequest.Create with its body and stored ResponseUri, and its Cookie head line is added to the
 * request's cookie container. A body that is only a status line is raised as an exception that
 * contains it.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace Tests
{
    public class CacheTests
    {
        static string Read(WebResponse resp)
        {
            using (var sr = new StreamReader(resp.GetResponseStream())) return sr.ReadToEnd();
        }

        [Fact]
        public void A_cached_page_is_served_with_its_response_uri_and_cookies()
        {
            // Touching Cache first runs its static constructor, which registers the cache prefixes
            // before WebRequest.Create is called below.
            Cache.Put("https://cache.test/page?a=1", "<html>the page</html>", null,
                "Cookie: sid=42", "ResponseUri: https://cache.test/moved");
            // tstamp does not take part in the page's name.
            var req = (HttpWebRequest)WebRequest.Create("https://cache.test/page?a=1&tstamp=99");
            var resp = req.GetResponse();
            Assert.Equal("<html>the page</html>", Read(resp));
            Assert.Equal(new Uri("https://cache.test/moved"), resp.ResponseUri);
            Assert.Equal("42", req.CookieContainer.GetCookies(new Uri("https://cache.test/"))["sid"].Value);
        }

        [Fact]
        public void A_stored_status_line_is_thrown()
        {
            // There are no head lines here; the stored body is just the status line.
            Cache.Put("http://cache.test/missing", "404 Not Found");
            var ex = Assert.ThrowsAny<Exception>(() => WebRequest.Create("http://cache.test/missing").GetResponse());
            Assert.Contains("404 Not Found", ex.Message);
        }
    }
}
