/*
 * Serves HTTP responses from a disk cache keyed by URL, POST body and cookies, and goes to the
 * network only when the cache file is missing, older than n_cache_days, or cache_anyway is set.
 * GetResponse and GetRequestStream both run get_Response_MemoryStream. That method builds the
 * cache file name, fetches with a separate HttpWebRequest and rewrites the file if needed, then
 * reads the file back, merges its cookies into the request's CookieContainer and returns the body
 * as a UTF-8 MemoryStream. A cache file holds an optional "Cookie: " line, a "ResponseUri: " line
 * and then the body, or a status line such as "404 Not Found" for handled HTTP errors, which is
 * thrown as an Exception when read. POST data, extra headers, encodings and Expect100Continue must
 * be set through the set_ methods before a response is requested, and the static cache settings
 * and state are shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Configuration;
using System.Collections.Specialized;
using System.Web;
using System.Text.RegularExpressions;
using System.Reflection;
using CalleNix.Helpers;

namespace CalleNix.Helpers
{
    public class CachedHttpWebRequest : HttpWebRequest
    {
        #region Private Fields
        /// <summary>
        /// Used with Context to turn a default HttpWebRequest into SerializationInfo for the base
        /// serialization constructor.
        /// </summary>
        private static readonly IFormatterConverter Converter = new FormatterConverter();
        private static readonly StreamingContext Context = new StreamingContext(StreamingContextStates.Clone);
        private bool? expect100Continue = null;
        /// <summary>
        /// Static, so each construction overwrites the default request kept from the previous one.
        /// </summary>
        private static ISerializable httpWebRequest = null;

        /// <summary>
        /// Root cache directory; get_cache_file_name creates one subfolder per host beneath it.
        /// </summary>
        public static readonly string cache_folder = ConfigurationSettings.AppSettings["TestingProjCacheFolder"];
        /// <summary>
        /// One MD5 instance, shared by all instances, hashes every cache key.
        /// </summary>
        private static System.Security.Cryptography.MD5 md5Hash = MD5.Create();
        /// <summary>
        /// Maximum cache age in days, where -1 means files never expire; the setting must parse as
        /// an integer or type initialization fails.
        /// </summary>
        private static readonly int n_cache_days = int.Parse(ConfigurationSettings.AppSettings["n_cache_days"]);

        // Ska förmodligen inte vara en statisk variabel.
        public static DateTime? cache_file_last_write_time = null;

        /// <summary>
        /// Raw POST body; null or empty leaves it out of the cache key, but any non-null array,
        /// even an empty one, makes the live fetch a POST.
        /// </summary>
        private byte[] post_data = null;

        /// <summary>
        /// When true, every request goes to the web and rewrites its cache file even if a valid one
        /// exists.
        /// </summary>
        public static bool cache_anyway = false; // Alltid läs från web trots att cache-fil finns (och gäller)
        /// <summary>
        /// Extra headers copied onto the live request before this request's own Headers.
        /// </summary>
        private NameValueCollection headers = null;
        /// <summary>
        /// Decodes post_data into the cache-key string, and is the fallback for decoding the cache
        /// file when data_encoding is null.
        /// </summary>
        private Encoding post_data_encoding = null;

        /// <summary>
        /// First choice for decoding the cache file; when both encodings are null,
        /// read_packet_from_file sniffs one from the content.
        /// </summary>
        private Encoding data_encoding = null;

        #endregion

        #region Public Constructors
        /// <summary>
        /// The string goes through new Uri, so a malformed URL throws before any request state
        /// exists.
        /// </summary>
        public CachedHttpWebRequest(string url)
            : this(new Uri(url))
        {
        }

        /// <summary>
        /// The base object is filled from the serialized state of a default request for the same
        /// URI, not built by a public HttpWebRequest constructor.
        /// </summary>
        public CachedHttpWebRequest(Uri uri)
            : this(CreateHttpWebRequestSerializationInfo(uri), Context)
        {
        }

        /// <summary>
        /// Mono's HttpWebRequest cannot be built from serialization data, so there the object is
        /// made uninitialized and HttpWebRequest's own (Uri) constructor runs on it.
        /// </summary>
        public static CachedHttpWebRequest Create(Uri uri)
        {
            // Off Mono this lookup returns null and the serialization-based constructor is used.
            if (Type.GetType("Mono.Runtime") == null)
                return new CachedHttpWebRequest(uri);
            // GetUninitializedObject runs no constructor, so every field starts at its default
            // until the next line.
            var req = (CachedHttpWebRequest)FormatterServices.GetUninitializedObject(typeof(CachedHttpWebRequest));
            // Runs HttpWebRequest's non-public (Uri) constructor on the existing object, so the
            // instance is still a CachedHttpWebRequest with the base state set up.
            typeof(HttpWebRequest).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Uri) }, null).Invoke(req, new object[] { uri });
            return req;
        }
        #endregion

        #region Protected Constructors
        protected CachedHttpWebRequest(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
        #endregion

        #region Private Methods

        private static SerializationInfo CreateHttpWebRequestSerializationInfo(Uri uri)
        {
            // WebRequest.CreateDefault chooses the request type by URI scheme; the cast in
            // GetObjectData's caller expects that object's data to fit HttpWebRequest.
            httpWebRequest = WebRequest.CreateDefault(uri);
            var serializationInfo = new SerializationInfo(typeof(HttpWebRequest), Converter);
            httpWebRequest.GetObjectData(serializationInfo, Context);

            return serializationInfo;
        }
        
        public void set_get_data(Encoding get_data_encoding)
        {
            data_encoding = get_data_encoding;
        }

        public void set_post_data(byte[] post_data, Encoding post_data_encoding )
        {
            this.post_data = post_data;
            this.post_data_encoding = post_data_encoding;
        }

        public void set_headers(NameValueCollection headers)
        {
            this.headers = headers;
        }


        public void set_expect100Continue(bool e100c)
        {
            expect100Continue = e100c;
        }


        private static string get_cache_file_name(Uri uri, string post_data_str, CookieContainer cookieContainer)
        {
            // Add tstamp-parameter ignoring when creating cache name ...
            NameValueCollection nvc = HttpUtility.ParseQueryString(uri.Query);

            string uri_str = uri.Scheme + "://" + uri.Host + uri.AbsolutePath;
            if (!string.IsNullOrEmpty(post_data_str))
            {
                // Post data exist, is appended
                uri_str += "?" + (nvc.Count > 0 ? nvc.ToString() + "&" : "") + post_data_str;
            }
            else
            {
                // tstamp is dropped only on the GET path, so POST keys still vary with it.
                nvc.Remove("tstamp");
                if( nvc.Count > 0 ){
                    uri_str += "?" + nvc.ToString();
                }
            }

            // Create cookie string and append it to uri_str ...
            string cookieStr = "";
            // Cookies are joined with ";" in the order GetCookies returns them, so the same
            // cookies in a different order hash to a different file.
            if (cookieContainer != null)
                foreach (Cookie c in cookieContainer.GetCookies(uri))
                {
                    if (cookieStr != "") cookieStr += ";";
                    cookieStr += c.Name + "=" + c.Value;
                }

            if (cookieStr != "")
            {
                uri_str += (uri_str.Contains("?") ? "&" : "?") + "cookies=" + cookieStr;
            }

            // Create a new MD5 hash.
            //
            // Encode the incoming string.
            byte[] data = md5Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(uri_str));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" gives two lowercase hex digits per byte, so the 16 MD5 bytes make a
                // 32-character name.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Creates the host folder as a side effect, even when the file is only going to be
            // read.
            string domain_dir = Path.Combine(cache_folder, uri.Host);
            if (!Directory.Exists(domain_dir))
            {
                Directory.CreateDirectory(domain_dir);
            }

            string cache_file_name = Path.Combine(domain_dir, sBuilder.ToString() + ".txt");

            return cache_file_name;    
        }

        /// <summary>
        /// Returns a CachedWebReponse that carries the decoded body stream, the cached response URI
        /// and this request's CookieContainer.
        /// </summary>
        public override WebResponse GetResponse()
        {
            // Get memory stream
            Uri responseUri;
            MemoryStream ms = get_Response_MemoryStream(out responseUri);

            // Skapa CachedWebReponse av respons tillbaka äs
            CachedWebReponse cres = new CachedWebReponse(ms, responseUri, base.CookieContainer);

            return cres;
        }

        /// <summary>
        /// Runs the whole cache cycle: key, freshness check, optional fetch and write, read back,
        /// error check, cookie merge and stream. The cache file is re-read from disk even right
        /// after a fetch, so both paths return the same parsed form.
        /// </summary>
        private MemoryStream get_Response_MemoryStream(out Uri responseUri)
        {
            Uri uri = this.RequestUri;

            string post_data_str = get_post_data_str();
            string cache_file_name = get_cache_file_name(uri, post_data_str, base.CookieContainer);
            // GetLastWriteTime does not throw for a missing file, so this is safe to call before
            // the File.Exists test.
            cache_file_last_write_time = File.GetLastWriteTime(cache_file_name);
            bool read_from_web = (cache_anyway || !File.Exists(cache_file_name));
            if (!read_from_web)
            {
                // Example: with n_cache_days = 3 and a file written 4 days ago, write time plus 3
                // days is earlier than now, so it is fetched again.
                if (n_cache_days != -1)
                    read_from_web = (cache_file_last_write_time.Value.AddDays(n_cache_days) < DateTime.Now);
            }
            if (read_from_web)
            {
                // HTTP Request & put response to file ...
                get_response_from_web_and_save_to_file(this, base.CookieContainer, this.post_data, this.headers, cache_file_name);
                // Set to now, so callers reading the static field see the fetch time.
                cache_file_last_write_time = DateTime.Now;
            }

            //-------------------
            // Read from file ...
            CookieCollection cc;
            // Read-side encoding order is data_encoding, then post_data_encoding, then sniffing in
            // read_packet_from_file.
            Encoding enc = data_encoding;
            if (enc == null ) enc = post_data_encoding; 
            string cache_file_txt = read_packet_from_file(cache_file_name, out cc, out responseUri, uri, enc);
            // Matches three digits and whitespace at the very start, such as the "404 Not Found"
            // line cached for HTTP errors. Any cached body starting that way is treated the same
            // way.
            string errorcode = RegexHelper.GetValue(@"^(?<ErrorStatusCode>\d{3})\s", cache_file_txt, "ErrorStatusCode");
            if (errorcode != null)
            {
                // The exception message is the whole cached text, and the cached error stays until
                // the file expires or cache_anyway is set.
                throw new Exception(cache_file_txt);
            }
            // Creates a container when none was given, so restored cookies have somewhere to go
            // and CachedWebReponse always gets one.
            if (base.CookieContainer == null)
            {
                base.CookieContainer = new CookieContainer();
            }
            if (cc != null)
            {
                Uri hostUri = new Uri(uri.Scheme + @"://" + uri.Host);
                CookieCollection baseCC = base.CookieContainer.GetCookies(hostUri);

                string cookieStr = "";
                // Only cookies that are missing or have a different value are added. Example: the
                // container has uid=1 and the file has uid=1 and sid=2, so cookieStr becomes
                // "sid=2".
                foreach (Cookie c in cc)
                {
                    // Add from ccol only the cookies that do not already contain the same value !!!
                    Cookie bc = baseCC[c.Name];
                    if (bc == null || bc.Value != c.Value )
                    {
                        if (cookieStr != "")
                        {
                            cookieStr += ",";
                        }
                        cookieStr += c.Name + "=" + c.Value;
                    }
                }
                // SetCookies reads cookieStr as a Set-Cookie header, which is why the entries are
                // joined with commas.
                base.CookieContainer.SetCookies(hostUri, cookieStr);
            }

            MemoryStream ms = text_to_memory_stream(cache_file_txt);

            return ms;
        }


        /// <summary>
        /// Returns null when there is no body; a non-empty body needs post_data_encoding to have
        /// been set, since it is used here without a check.
        /// </summary>
        private string get_post_data_str()
        {
            string post_data_str = null;
            if (post_data != null && post_data.Length != 0)   // Post data?
            {
                post_data_str = post_data_encoding.GetString(post_data);
            }
            return post_data_str;
        }



        private static MemoryStream text_to_memory_stream(string cache_file_txt)
        {
            MemoryStream ms = new MemoryStream();
            // Encoding.UTF8 makes the writer put a UTF-8 byte order mark at the start of the
            // stream, which StreamReader detects and skips.
            StreamWriter sw = new StreamWriter(ms, Encoding.UTF8 );
            sw.Write(cache_file_txt);
            // The writer is flushed but not disposed, because disposing it would close the
            // MemoryStream being returned.
            sw.Flush();
            // Rewound so callers read from the first byte.
            ms.Position = 0;
            return ms;
        }
    
        /// <summary>
        /// Performs the live fetch with a separate HttpWebRequest and writes the cache file.
        /// Handled HTTP error statuses are cached as a status line, while other failures throw and
        /// write nothing.
        /// </summary>
        private void get_response_from_web_and_save_to_file(CachedHttpWebRequest req, CookieContainer ccon, byte[] post_data, NameValueCollection headers, string cache_file_name)
        {
            Uri uri = req.RequestUri;
            var cacheReq = WebRequest.CreateDefault(uri) as HttpWebRequest;
            // Kolla i Req för att kopiera
            cacheReq.UserAgent = Consts.UserAgent;
            cacheReq.CookieContainer = ccon;
            cacheReq.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;


            // Referer and Content-Type go through properties because WebHeaderCollection.Add
            // rejects these restricted headers. This request's own Headers are applied afterwards
            // and override values set here.
            if (headers != null)
            {
                foreach (string h in headers)
                {
                    string hv = headers[h];
                    switch (h)
                    {
                        case "User-Agent": break;
                        case "Referer": cacheReq.Referer = hv; break;
                        case "Content-Type": cacheReq.ContentType = hv; break;
                        default:
                            cacheReq.Headers.Add(h, hv);
                            break;
                    }
                }
            }
        
            foreach (string h in req.Headers)
            {
                string hv = req.Headers[h];
                switch (h)
                {
                    case "User-Agent": break;
                    case "Referer": cacheReq.Referer = hv; break;
                    case "Content-Type": cacheReq.ContentType = hv; break;
                    case "Accept": cacheReq.Accept = hv; break;
                    // Connection is also restricted, so the non-public ChangeInternal method is
                    // called by reflection; the value is always "keep-alive", whatever the source
                    // header held.
                    case "Connection": cacheReq.Headers.GetType().InvokeMember("ChangeInternal",
               BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
               Type.DefaultBinder, cacheReq.Headers, new object[] { "Connection", "keep-alive" }); break;  // keep-alive, Close

                    default:
                        cacheReq.Headers.Add(h, hv);
                        break;
                }
            }

            if (post_data != null)
            {
                cacheReq.Method = "POST";
                // Explicit Content-Type headers take precedence; otherwise this request's
                // ContentType is used, such as the form type set by HttpRequest.PostData.
                if (cacheReq.ContentType == null)
                {
                    cacheReq.ContentType = req.ContentType;
                }
                cacheReq.ContentLength = post_data.Length;

                // Set only on the POST path, and only when set_expect100Continue has been called.
                if (expect100Continue.HasValue)
                    cacheReq.ServicePoint.Expect100Continue = expect100Continue.Value;

                Stream post = cacheReq.GetRequestStream();
                post.Write(post_data, 0, post_data.Length);
                post.Close();
            }


            HttpWebResponse webResponse = null;
            try
            {
                webResponse = (HttpWebResponse)cacheReq.GetResponse();
            }
            catch (WebException we)
            {
                // A WebException with no response, such as a connection failure, is rethrown
                // unchanged.
                webResponse = (HttpWebResponse)we.Response;
                if (webResponse == null)
                {
                    throw we;
                }
                HttpStatusCode hsc = webResponse.StatusCode;
                // Closed before the status is mapped, since only the status code is kept.
                webResponse.Close();

                string status_str = null;
                switch (hsc)
                {
                    case HttpStatusCode.BadRequest: status_str = "400 Bad Request"; break;
                    case HttpStatusCode.Forbidden: status_str = "403 Forbidden"; break;
                    case HttpStatusCode.NotFound: status_str = "404 Not Found"; break;
                    case HttpStatusCode.PreconditionFailed: status_str = "412 Precondition Failed"; break;
                    case HttpStatusCode.InternalServerError: status_str = "500 Internal Server Error"; break;
                    case HttpStatusCode.BadGateway: status_str = "502 Bad gateway Error"; break;
                    case HttpStatusCode.ServiceUnavailable: status_str = "503 Service Unavailable Error"; break;
                    case HttpStatusCode.GatewayTimeout: status_str = "504 Gateway Timeout Error"; break;
                    // Status codes not listed above throw and leave any existing cache file
                    // unchanged.
                    default: throw new Exception("HttpWebResponse Exception not handled: " + hsc);
                }

                // No cookie container is passed, so the error file has no Cookie line, and its
                // ResponseUri is the request URI.
                write_text_to_file(uri, cache_file_name, null, uri, status_str);
                return;
            }
            Stream responseStream = webResponse.GetResponseStream();
            MemoryStream ms = new MemoryStream();
            // Buffered so the body can be read twice, once to sniff the encoding and once to
            // decode it.
            GeneralHelper.CopyStream(responseStream, ms);
            responseStream.Close();
            ms.Position = 0;

            // get the encoding
            byte[] pageBuffer = ms.ToArray();
            // The first pass decodes with the system default code page only to look for a charset
            // declaration.
            string page = System.Text.Encoding.Default.GetString(pageBuffer);
            ms.Position = 0;
            Encoding enc = get_encodion_from_html( page);
            StreamReader responseStream_as_sr = new StreamReader(ms, enc);

            CookieCollection cc;
            Uri responseUri;
            string cache_file_txt;
            // The body passes through the same header-line parser as a cache file, but the cookies
            // and URI it yields are then set aside.
            cache_file_txt = read_packet_from_stream(responseStream_as_sr, out cc, out responseUri, uri, true);
            responseStream_as_sr.Close();

            // Uses the URI the server ended at, such as after a redirect, instead of any value the
            // parser found.
            responseUri = webResponse.ResponseUri;
            // Written with the shared container, which by now holds any cookies the live response
            // set.
            write_text_to_file(uri, cache_file_name, ccon, responseUri, cache_file_txt);

        }
    
        /// <summary>
        /// Detection order is a meta charset attribute, then a JPEG "JFIF" marker, then a DOCTYPE
        /// (UTF-8), and the system default otherwise. An unknown charset name makes
        /// Encoding.GetEncoding throw.
        /// </summary>
        private static Encoding get_encodion_from_html(string _html)
        {    
            //<meta http-equiv="Content-Type" content="application/vnd.ms-excel; charset = UTF-8"/>
            Match m = Regex.Match(_html, @"<META[^<>]*charset\s*=[""']?(?<charset>[0-9a-zA-Z\-]+)", RegexOptions.IgnoreCase);
            
            if( m.Success ){
              string es = m.Groups["charset"].Value.ToLower();
              Encoding enc = Encoding.GetEncoding(es);
              return enc;
            }
            else if( Regex.IsMatch( _html, "^([^\\n]+\\n.{8})?.{6}JFIF", RegexOptions.Multiline ) ){
                // Jpg, use Encoding Default ...
                return Encoding.Default;
            }
            else{
                // test if starts with <!DOCTYPE
                m = Regex.Match(_html, @"\s*<!DOCTYPE", RegexOptions.IgnoreCase);
                if( m.Success ){
                    // <!DOCTYPE  type of document defined according to SGML, indicating effect that it should index is the same as that for html pages. http://www.w3schools.com/sgml/sgml_doctype.asp
                    return Encoding.UTF8;
                }
            }
            return Encoding.Default;
        }

        /// <summary>
        /// Write text to file, enc = encoding
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="cache_file_name"></param>
        /// <param name="cc">CookieContainer</param>
        /// <param name="responseUri"></param>
        /// <param name="html"></param>
        private static void write_text_to_file(Uri uri, string cache_file_name, CookieContainer cc, Uri responseUri, string html)
        {
            Encoding enc = get_encodion_from_html( html);

	        // File.Create overwrites any existing cache file.
	        FileStream fs = File.Create(cache_file_name);
            // The Cookie line is written when the container has any cookies, even if none match
            // this URI; CookiesToString then returns null and the line is "Cookie: " with nothing
            // after it.
            if (cc != null && cc.Count > 0)
            {
                var cookieStr = CookiesToString(cc, uri);
                write_string_to_fs(fs, "Cookie: " + cookieStr + "\n", enc);
            }
            write_string_to_fs(fs, "ResponseUri: " + responseUri.ToString() + "\n", enc);

            write_string_to_fs(fs, html, enc);

	        fs.Close();
        }

        private static void write_string_to_fs(FileStream fs, string txt, Encoding enc)
        {
            byte[] buf = enc.GetBytes(txt); // as byte[]
            fs.Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Without an encoding, the file is read once as bytes to sniff one and then opened again;
        /// StreamReader still honours a byte order mark over the given encoding.
        /// </summary>
        private static string read_packet_from_file(string cache_file_name, out CookieCollection ccol, out Uri responseUri,  Uri requestUri, Encoding enc)
        {

            byte[] buf_bytes = File.ReadAllBytes(cache_file_name);

            if( enc == null ){
                string s = System.Text.Encoding.Default.GetString(buf_bytes);
                enc = get_encodion_from_html(s);
            }


            StreamReader responseStream = new StreamReader(cache_file_name, enc);
            string cache_file_txt = read_packet_from_stream(responseStream, out ccol, out responseUri, requestUri, false);
            responseStream.Close();

            return cache_file_txt;
        }


        /// <summary>
        /// Reads a packet, with cookies and responseUri, from StreamReader.
        /// </summary>
        /// <param name="responseStream">StreamReader open from a file or a web response. Will not be closed by this function!</param>
        /// <param name="cc">out; CookieCollection</param>
        /// <param name="responseUri">out; Response uri from web server</param>
        /// <param name="requestUri">Uri</param>
        /// <param name="read_from_web">True if data is from web and thus encoding has to be searched for!</param>
        /// <returns></returns>
        private static string read_packet_from_stream(StreamReader responseStream, out CookieCollection cc, out Uri responseUri, Uri requestUri, bool read_from_web)
        {
            string entire_text = responseStream.ReadToEnd();

            int start_from = 0;
            int length;
            string txt = read_line(entire_text, ref start_from, out length);

            cc = null;
            if (txt != null && txt.StartsWith("Cookie: ") )
            {
                // Parse cookie-string (cc)
                cc =  GetCookiesFromString(txt.Substring(8), requestUri );

                txt = read_line(entire_text, ref start_from, out length);
            }

            // Kolla responseUri
            responseUri = null;
            if (txt != null && txt.StartsWith("ResponseUri: ") )
            {
                // 13 is the length of "ResponseUri: ", just as 8 above is the length of "Cookie:
                // ".
                responseUri = new Uri( txt.Substring(13) );

                txt = null;
            }

            if (txt == null)
            {
                return entire_text.Substring(start_from );
            }
            else
            {
                // A first line that is not a ResponseUri line is joined back to the rest with the
                // newline that read_line skipped. Example: "Hello\nWorld" is returned unchanged.
                // If there was a Cookie line but no ResponseUri line, only the Cookie line is
                // dropped.
                string cache_file_txt = txt + entire_text[start_from - 1] + entire_text.Substring(start_from );
                return cache_file_txt;
            }
        }

        /// <summary>
        /// Reads the next line from all_txt, starting at start_from, and moves start_from past the line break.
        /// Returns null if no line break is left.
        /// </summary>
        /// <param name="all_txt"></param>
        /// <param name="start_from"></param>
        /// <param name="length">out; length of the line read</param>
        /// <returns></returns>
        private static string read_line(string all_txt, ref int start_from, out int length)
        {
            // Each call copies the rest of the text, and the returned line excludes the "\n".
            string rest_txt = all_txt.Substring(start_from);
            int pos = rest_txt.IndexOf("\n");
            if (pos == -1)
            {
                length = 0;
                return null;
            }
            else
            {
                length = pos;
                start_from += pos + 1;
                return rest_txt.Substring(0, pos);
            }
        }

        /// <summary>
        ///  Can get "..rows\n<Cookie: uid=&lt;value&gt;; path=/"
        /// this function is used when cookie has bayed to file and is later inserted into a stream request
        /// </summary>
        /// <param name="cookieStr"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        private static CookieCollection GetCookiesFromString(string cookieStr, Uri uri)
        {
            // eg: uid=<value>; path=/
            string pattern = @"(?<name>[^=]+)=(?<val>[^;]+)([^,]+,)?;?";
            // Example: "uid=7; sid=abc" gives uid=7 and sid=abc, with names trimmed. An empty
            // string gives an empty collection.
            MatchCollection mc = Regex.Matches(cookieStr, pattern);
            CookieCollection cc = new CookieCollection();
            foreach (Match m in mc)
            {
                string name = m.Groups["name"].ToString().Trim();
                string val = m.Groups["val"].ToString();
                Cookie c = new Cookie(name, val);
                // The domain is the request host, whichever host originally set the cookie.
                c.Domain = uri.Host;
                cc.Add(c);
            }
            return cc;
        }

        
        private static String CookiesToString(CookieContainer cookies, Uri uri)
        {
            String allcookies = null;
            CookieCollection c = cookies.GetCookies(uri);

            for (int i = 0; i < c.Count; i++)
            {
                // Example: cookies a=1 and b=2 give "a=1;b=2;", and the Trim below removes the
                // trailing ";".
                allcookies += c[i].Name + "=" + c[i].Value + ";";
            }
            if (allcookies != null)
            {
                allcookies = allcookies.Trim(new char[] { ';', ' ' });
            }

            return allcookies;
        }

        /// <summary>
        /// Returns the response body, not a writable request body. When HttpRequest.PostData writes
        /// its bytes here, the cached fetch has already run, so set_post_data must come before this
        /// call.
        /// </summary>
        public override Stream GetRequestStream()
        {
            Uri responseUri;
            MemoryStream ms = get_Response_MemoryStream(out responseUri);  
            return ms;
        }
        #endregion


    }    // class
}
