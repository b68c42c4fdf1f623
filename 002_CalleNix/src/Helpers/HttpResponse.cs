/*
 * Wraps a WebResponse and reads its whole stream into Response when constructed; get_response_url
 * returns the wrapped response's URI.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;

namespace CalleNix.Helpers
{
	public class HttpResponse
	{
		public WebResponse wr;

		public HttpResponse(WebResponse wr)
		{
			this.wr = wr;
            // Decoded as UTF-8 by default, and disposing the reader closes the response stream.
            using (StreamReader sr = new StreamReader(wr.GetResponseStream()))
            {
                Response = sr.ReadToEnd();
            }
		}

		/// <summary>
		/// SourceCode for the response from the server.
		/// </summary>
		public string Response { get; set; }

		public Uri get_response_url()
		{
			return wr.ResponseUri;
		}

	}
}
