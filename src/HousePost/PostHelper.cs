using System.Collections.Specialized;
using System.Net;
using System.Text;
using Openlab.Utils;

namespace HousePost
{
    /// <summary>
    /// A portal session: its cookies, and the address it is on.
    /// </summary>
    public class PostHelper
    {
        CookieContainer _cookies = new CookieContainer();
        Encoding _encoding;

        /// <summary>
        /// Where the session is: the address of the last answer, after any redirects.
        /// </summary>
        public string Url;

        public PostHelper(Encoding encoding)
        {
            _encoding = encoding;
        }

        public string DownloadString(string url)
        {
            using (HttpClient http = new HttpClient(_cookies, _encoding))
            {
                string html = http.DownloadString(url);
                Url = http.ResponseUrl;
                return html;
            }
        }

        public byte[] DownloadData(string url)
        {
            using (HttpClient http = new HttpClient(_cookies, _encoding))
            {
                return http.DownloadData(url);
            }
        }

        /// <summary>
        /// Posts the form and returns the page it answers.
        /// </summary>
        public string Post(string url, NameValueCollection form)
        {
            using (HttpClient http = new HttpClient(_cookies, _encoding))
            {
                string html = _encoding.GetString(http.UploadValues(url, form));
                Url = http.ResponseUrl;
                return html;
            }
        }
    }
}
