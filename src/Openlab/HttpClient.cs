using System;
using System.Net;
using System.Text;

namespace Openlab.Utils
{
    /// <summary>
    /// Fetches pages over HTTP (through the http_proxy setting where one is set), decoding them with
    /// the given encoding and, when a cookie container is given, keeping the session's cookies in
    /// it.
    /// </summary>
    public class HttpClient : WebClient
    {
        CookieContainer _cookies;

        /// <summary>
        /// The address of the last answer, after any redirects.
        /// </summary>
        public string ResponseUrl;

        public HttpClient(CookieContainer cookies, Encoding encoding)
        {
            _cookies = cookies;
            Encoding = encoding;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null && _cookies != null)
            {
                httpRequest.CookieContainer = _cookies;
            }
            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            ResponseUrl = response.ResponseUri.ToString();
            return response;
        }
    }
}
