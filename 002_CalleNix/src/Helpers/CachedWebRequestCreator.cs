using System;
using System.Linq;
using System.Net;

namespace CalleNix.Helpers
{
    /// <summary>
    /// always a WebRequest instance must be return from this Create method!
    /// This WebRequest will be used later with GetResponse or GetRequestStream (if PostData is set)
    /// </summary>
    public static class CachedWebRequestCreator
    {
        private static IWebRequestCreate myCreator;

        /// <summary>
        /// Built on first use and shared; the creator holds no state, so one instance serves all
        /// requests.
        /// </summary>
        public static IWebRequestCreate CachedHttp
        {
            get
            {
                if (myCreator == null)
                    myCreator = new CachedHttpRequestCreator();
                return myCreator;
            }
        }

        private class CachedHttpRequestCreator : IWebRequestCreate
        {
            #region IWebRequestCreate Members

            /// <summary>
            /// Each call gives a new CachedHttpWebRequest, whatever the scheme of uri.
            /// </summary>
            public WebRequest Create(Uri uri)
            {
                var cwr = CachedHttpWebRequest.Create(uri);
                return cwr;
            }

            #endregion
        }
    }
}
