using System;
using System.Text;
using System.Net;
using System.IO;
using CalleNix.Helpers;

namespace CalleNix.Helpers
{
	/// <summary>
	/// Klass för http-förfrågan som ska göra att simulera ett vanligt webbläsaranrop
	/// </summary>
	public class HttpRequest
	{
		private HttpWebRequest webRequest;

		public HttpRequest(Uri url)
		{
			// WebRequest.Create picks the creator registered for the prefix, so this is a
			// CachedHttpWebRequest only when the cached creator is registered.
			webRequest = (HttpWebRequest)WebRequest.Create(url);
			this.webRequest.UserAgent = Consts.UserAgent ;
		}

		/// <summary>
		/// Objektet med samlingen av Http headers som ska anv\u00e4ndas f\u00f6r Http-anropet. L\u00e4ggs till av applikationskoden
		/// </summary>
		public System.Collections.Specialized.NameValueCollection Headers
		{
			get { return webRequest.Headers; }
		}

		public Uri Url
		{
			get { return webRequest.RequestUri; }
		}

		public string Referer
		{
			get { return webRequest.Referer; }
			set { webRequest.Referer = value; }
		}

		public CookieContainer CookieContainer
		{
			set { webRequest.CookieContainer = value; }
		}

		public byte[] PostData
		{
			set
			{
				webRequest.Method = "POST";   // if PostData, the method has to be Post
				webRequest.ContentType = "application/x-www-form-urlencoded";  // 11.08.13   if post-data, add ContentType, before tring to get hold of the request-stream

                // An exact type check; subclasses of CachedHttpWebRequest are not matched.
                bool is_cached_request = (this.webRequest.GetType() == typeof(CachedHttpWebRequest));
                if (is_cached_request  )
                {
                    var cachedWebRequest = this.webRequest as CachedHttpWebRequest;
                    // Must run before GetRequestStream below, because a cached request fetches
                    // there using this body.
                    cachedWebRequest.set_post_data(value, System.Text.Encoding.ASCII);
                }

				// Must be set before the request stream is opened.
				webRequest.ContentLength = value.Length;
				Stream newStream= webRequest.GetRequestStream();
				newStream.Write(value, 0, value.Length);
				newStream.Close();
			}
		}
		
		/// <summary>
		/// get a HttpResponse with a WebResponse
		/// </summary>
		/// <returns></returns>
		public WebResponse GetResponse()
		{
            // webRequest.GetResponse(); will throw exception if the error code is not OK
            return webRequest.GetResponse();
		}

		/// <summary>
		/// Objektet som används för Http-anropet. Används i betydligt mer avancerad applikationskod än denna
		/// </summary>
		/// <returns></returns>
		public HttpWebRequest GetHttpWebRequest()
		{
			return webRequest;
		}

	}    // class HttpRequest
}
