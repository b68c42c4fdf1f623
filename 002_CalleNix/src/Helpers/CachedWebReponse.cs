/*
 * Acts as an HttpWebResponse that returns a given stream, response URI and cookie container
 * without any network connection. The base object is built once per call from a static
 * SerializationInfo that holds both the .NET Framework field names and the names Mono reads, with
 * fixed values: status OK, verb GET, HTTP/1.1, empty headers and zero length.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

namespace CalleNix.Helpers
{
    /// <summary>
    /// WebResponse til CachedHttpWebRequest ...
    /// </summary>
    public class CachedWebReponse : HttpWebResponse
    {
        /// <summary>
        /// Returned as is by GetResponseStream; this class never reads or disposes it.
        /// </summary>
        private readonly Stream responseStream;
        private readonly Uri responseUri;
        /// <summary>
        /// The request's container, which now holds any cookies restored from the cache.
        /// </summary>
        public CookieContainer cc;

        private static readonly IFormatterConverter Converter = new FormatterConverter();
        private static readonly StreamingContext Context = new StreamingContext(StreamingContextStates.Clone);
        private static readonly SerializationInfo SerializationInfo;

        /// <summary>
        /// Built once and reused by every instance, so every response reports the same status,
        /// headers and length, whatever the cached content was.
        /// </summary>
        static CachedWebReponse()
        {
            SerializationInfo = new SerializationInfo(typeof(HttpWebResponse), Converter);
            SerializationInfo.AddValue("m_HttpResponseHeaders", new WebHeaderCollection(), typeof(WebHeaderCollection));
            SerializationInfo.AddValue("m_Uri", new Uri("http://test.se"), typeof(Uri));
            SerializationInfo.AddValue("m_Certificate", null);
            SerializationInfo.AddValue("m_Version", HttpVersion.Version11, typeof(Version));
            SerializationInfo.AddValue("m_StatusCode", HttpStatusCode.OK);
            SerializationInfo.AddValue("m_ContentLength", 0);
            SerializationInfo.AddValue("m_Verb", "GET");  
            SerializationInfo.AddValue("m_StatusDescription", "");            
            SerializationInfo.AddValue("m_MediaType" , "");            
            // The names Mono's HttpWebResponse reads.
            SerializationInfo.AddValue("uri", new Uri("http://test.se"), typeof(Uri));
            SerializationInfo.AddValue("contentLength", 0L);
            SerializationInfo.AddValue("contentType", "");
            SerializationInfo.AddValue("method", "GET");
            SerializationInfo.AddValue("statusDescription", "");
            SerializationInfo.AddValue("cookieCollection", new CookieCollection(), typeof(CookieCollection));
            SerializationInfo.AddValue("version", HttpVersion.Version11, typeof(Version));
            SerializationInfo.AddValue("statusCode", HttpStatusCode.OK);
        }

        public CachedWebReponse(Stream responseStream, Uri responseUri, CookieContainer cc)
            : base(SerializationInfo, Context)
        {
            this.responseStream = responseStream;
            this.responseUri = responseUri;
            this.cc = cc;

        }

        public override Stream GetResponseStream()
        {
            return this.responseStream;
        }

        /// <summary>
        /// Overridden because the base URI comes from the fixed serialization data, not from the
        /// cache.
        /// </summary>
        public override Uri ResponseUri
        {
            get
            {
                return this.responseUri;
            }
        }
    }
}
