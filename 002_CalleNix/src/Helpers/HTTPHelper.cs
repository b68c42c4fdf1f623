/*
 * Fetches pages, streams and JSON over HTTP GET and POST through HttpRequest and HttpWebRequest.
 * Each entry point checks whether the request is a CachedHttpWebRequest. For a cached request,
 * post data, headers and encoding go to that object, and cookies from its response are merged back
 * into the caller's container. For a live request, headers are set directly on the HttpWebRequest
 * and gzip/deflate decompression is turned on. The static constructor sets the process-wide TLS
 * protocols before any member runs.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.IO;

using System.Reflection;
using System.Security.Authentication;

namespace CalleNix.Helpers
{
    public static class HTTPHelper
    {
        /// <summary>
        /// TLS 1.2 exposed both as SslProtocols and as SecurityProtocolType.
        /// </summary>
        public const SslProtocols _Tls12 = SslProtocols.Tls12;
        public const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;
        static HTTPHelper()
        {
            // ServicePointManager is process-wide, so every HttpWebRequest afterwards may use only
            // TLS 1.0 or 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
        }

        public static HttpResponse GetString(HttpRequest req)
        {
            HttpWebResponse resp;

            HttpWebRequest HWR = req.GetHttpWebRequest();
            // Exact type comparison: a subclass of CachedHttpWebRequest takes the live path.
            bool is_cached_request = (HWR.GetType() == typeof(CachedHttpWebRequest));
            if (is_cached_request)
            {
                CachedHttpWebRequest CHWR = (CachedHttpWebRequest)HWR;
                resp = (HttpWebResponse)CHWR.GetResponse();
            }
            else {
                resp = (HttpWebResponse)req.GetResponse();
            }

            HttpStatusCode st = resp.StatusCode;
            switch (st)
            {
                // Only 404 becomes an exception, with message "404"; every other status is wrapped
                // and returned.
                case HttpStatusCode.NotFound:
                    throw new Exception("404");
            }

            return new HttpResponse(resp);
        }
        public static string get_html_Request_with_Cookie(Uri URL, CookieContainer cc = null, NameValueCollection headers = null)
        {
            HttpRequest req = URL.CreateRequest();
            req.CookieContainer = cc;

            HttpWebRequest HWR = req.GetHttpWebRequest();
            if (headers != null)
            {
                foreach (string k in headers)
                {
                    string val = headers[k];
                    // Accept and Content-Type go through properties because HttpWebRequest rejects
                    // these restricted headers in Headers.Add.
                    if (k == "Accept")
                    {
                        HWR.Accept = val;
                    }
                    else if (k == "Connection")
                    {
                        // Calls a non-public method of the header collection through reflection,
                        // setting Connection to "keep-alive" whatever value was supplied.
                        HWR.Headers.GetType().InvokeMember(
                            "ChangeInternal",
                            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod,
                            Type.DefaultBinder, HWR.Headers, new object[2] { k, "keep-alive" });
                    }
                    else if (k == "Content-Type")
                    {
                        HWR.ContentType = val;
                    }
                    else HWR.Headers.Add(k, val);
                }
            }

            bool is_cached_request = (HWR.GetType() == typeof(CachedHttpWebRequest));
            if (is_cached_request)
            {
                // For cached requests the response's cookies are copied into cc, so later calls
                // see cookies the replayed response set.
                HttpResponse res = req.GetHttpResponse();
                if (cc != null)
                {
                    update_CookieContainer(URL, cc, res);
                }
                return res.Response;
            }
            else {

                // Decompression is enabled only on live requests.
                HWR.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                HttpResponse resp = req.GetHttpResponse();
                string html = resp.Response;
                return html;
            }

        }

        /// <summary>
        /// For each cookie in the cached response for URL, updates the value of the same-named
        /// cookie from cc, or adds it to cc if absent.
        /// </summary>
        static void update_CookieContainer(Uri URL, CookieContainer cc, HttpResponse res)
        {
            CookieCollection col = cc.GetCookies(URL);
            foreach (Cookie c in ((CachedWebReponse)res.wr).cc.GetCookies(URL))
            {
                if (col[c.Name] != null)
                {
                    col[c.Name].Value = c.Value;
                }
                else
                {
                    cc.Add(c);
                }
            }
        }
        public static string get_post_html(Uri url)
        {
            string qry = url.Query.TrimStart('?');
            var enc = new ASCIIEncoding();
            byte[] post_data = enc.GetBytes(qry);
            Uri u = set_URL_Query(url, null);
            string html = get_html_Get_or_Post_Request(u, null, post_data, enc);
            return html;
        }

        /// <summary>
        /// POSTs only when post_data is non-empty. Otherwise it does a GET through
        /// get_html_Request_with_Cookie, where enc, referer and expect100Continue are not used.
        /// </summary>
        public static string get_html_Get_or_Post_Request(this Uri Url, CookieContainer cookies = null, byte[] post_data = null, Encoding enc = null, bool? expect100Continue = null, NameValueCollection headers = null, string referer = null)
        {


            string html = string.Empty;


            if (post_data != null && post_data.Length != 0)
            {
                var req = Url.CreateRequest();
                req.Referer = referer;
                req.CookieContainer = cookies;

                HttpWebRequest HWR = req.GetHttpWebRequest();
                bool is_cached_request = (HWR.GetType() == typeof(CachedHttpWebRequest));



                if (is_cached_request)
                {
                    if (enc == null)
                    {
                        // Cached posts without an explicit encoding use Encoding.Default.
                        enc = Encoding.Default;
                    }
                    CachedHttpWebRequest CHWR = (CachedHttpWebRequest)HWR;
                    CHWR.set_post_data(post_data, enc);
                    CHWR.set_headers(headers);
                    if (expect100Continue != null)
                    {
                        CHWR.set_expect100Continue((bool)expect100Continue);
                    }

                    WebResponse resp = req.GetResponse();


                    Stream respStream = resp.GetResponseStream();
                    // The reply is read with StreamReader's default decoding, not enc.
                    StreamReader sr = new StreamReader(respStream);
                    html = sr.ReadToEnd();

                }

                else {
                    HWR.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    if (headers != null)
                    {
                        foreach (string k in headers)
                        {
                            string val = headers[k];
                            switch (k)
                            {
                                // User-Agent entries are skipped on live requests.
                                case "User-Agent":
                                    break;
                                case "Referer":
                                    HWR.Referer = val;
                                    break;
                                case "Content-Type":
                                    HWR.ContentType = val;
                                    break;
                                case "Connection":
                                    // Any Connection value other than keep-alive
                                    // (case-insensitive) throws instead of being sent.
                                    if (val.ToLower() != "keep-alive") throw new Exception("unexpected value for the Connection Header.");
                                    HWR.KeepAlive = true;
                                    break;
                                case "Accept":
                                    HWR.Accept = val;
                                    break;

                                default:
                                    HWR.Headers.Add(k, val);
                                    break;
                            }
                        }
                    }

                    if (expect100Continue != null)
                    {
                        // ServicePoint is shared by requests to the same endpoint, so this setting
                        // carries over to them.
                        HWR.ServicePoint.Expect100Continue = (bool)expect100Continue;
                    }

                    req.PostData = post_data;

                    HttpResponse resp = req.GetHttpResponse();
                    html = resp.Response;
                }
            }
            else
            {
                html = get_html_Request_with_Cookie(Url, cookies, headers);
            }

            return html;
        }
        /// <summary>
        /// Posts a JSON string and returns the raw reply text.
        /// </summary>
        public static string get_json_with_post_data(Uri url, CookieContainer cookies, string post_data_str, Encoding enc = null, NameValueCollection headers = null)
        {
            if (enc == null)
                enc = Encoding.UTF8;

            HttpWebRequest HWR = (HttpWebRequest)WebRequest.Create(url);
            HWR.Method = "POST";
            HWR.UserAgent = Consts.UserAgent;
            HWR.CookieContainer = cookies;
            HWR.KeepAlive = true;
            HWR.ContentType = "application/json; charset=UTF-8";

            // The body is always UTF-8. enc is used only for the cached request and for decoding
            // the reply.
            byte[] post_data = Encoding.UTF8.GetBytes(post_data_str);

            // WebRequest.Create returns whatever its registered creator produces for the scheme,
            // so this may be a CachedHttpWebRequest.
            bool is_cached_request = (HWR.GetType() == typeof(CachedHttpWebRequest));
            if (is_cached_request)
            {
                ((CachedHttpWebRequest)HWR).set_post_data(post_data, enc);
                ((CachedHttpWebRequest)HWR).set_headers(headers);
            }
            else
            {
                if (headers != null)
                {
                    foreach (string k in headers)
                    {
                        string val = headers[k];
                        if (k == "Content-Type")
                        {
                            HWR.ContentType = val;
                        }
                        else
                            HWR.Headers.Add(k, val);
                    }
                }
                // ContentLength must be set before the request stream is opened.
                HWR.ContentLength = post_data.Length;

                Stream requestStream = HWR.GetRequestStream();
                requestStream.Write(post_data, 0, post_data.Length);
                requestStream.Close();
            }
            Stream responseStream = HWR.GetResponse().GetResponseStream();


            using (StreamReader reader = new StreamReader(responseStream, enc))
            {
                string json = reader.ReadToEnd();
                return json;
            }

        }

        static bool is_cached_request(HttpWebRequest hwr)
        {
            return (hwr.GetType() == typeof(CachedHttpWebRequest));
        }

        /// <summary>
        /// Rebuilds the URI from scheme, host and absolute path only, then appends query_col if
        /// given; null gives a URI with no query.
        /// </summary>
        public static Uri set_URL_Query(this Uri URL, NameValueCollection query_col)
        {
            return new Uri(URL.Scheme + "://" + URL.Host + URL.AbsolutePath + (query_col == null ? "" : "?" + query_col.ToString()));
        }

        /// <summary>
        /// Tries up to three times, and only after timeouts. Any other WebException ends the loop
        /// and returns null.
        /// </summary>
        public static Stream Get_Http_Stream(Uri url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = 0;
            req.UserAgent = Consts.UserAgent;
            Stream img_stream = null;
            int retry = 3;
            bool retry_condition = true;
            while (img_stream == null & retry_condition == true && retry > 0)
            {
                retry_condition = false;
                try
                {
                    img_stream = req.GetResponse().GetResponseStream();
                }
                catch (WebException e)
                {
                    if (e.Status == WebExceptionStatus.Timeout)
                    {
                        --retry;
                        retry_condition = true;
                    }
                }
            }

            return img_stream;
        }
        /// <summary>
        /// Redirects are not followed. Decoding defaults to ASCII, and a cached request is told the
        /// encoding.
        /// </summary>
        public static string get_page_html(Uri url, Encoding enc = null)
        {
            if (enc == null)
                enc = Encoding.ASCII;

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.ContentLength = 0;
            req.AllowAutoRedirect = false;
            req.UserAgent = Consts.UserAgent;

            if (req.GetType() == typeof(CachedHttpWebRequest))
            {
                ((CachedHttpWebRequest)req).set_get_data(enc);
            }

            Stream respStream = req.GetResponse().GetResponseStream();
            StreamReader sr = new StreamReader(respStream, enc);
            string html = sr.ReadToEnd();
            return html;
        }

    }

}
