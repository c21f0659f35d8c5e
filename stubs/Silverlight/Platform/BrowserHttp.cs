// Stand-in for Silverlight's browser HTTP stack as WebClient uses it: a response is read whole
// before the caller gets it (read-stream buffering), so the stream handed over has a Length.
using System;
using System.Net;

namespace System.Windows
{
    sealed class BrowserHttp : IWebRequestCreate
    {
        /// <summary>Makes every http request of this process buffer its response.</summary>
        internal static void Register()
        {
            WebRequest.RegisterPrefix("http://", new BrowserHttp());
        }

        public WebRequest Create(Uri uri)
        {
            var request = WebRequest.CreateHttp(uri);
            request.AllowReadStreamBuffering = true;
            return request;
        }
    }
}
