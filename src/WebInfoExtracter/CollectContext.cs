using System.Text;
using System.Windows.Forms;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>
    /// A detail page handed to a spider: its address and source, read in a browser or downloaded.
    /// </summary>
    public class CollectContext
    {
        public WebBrowser Browser;
        public Encoding Encoding;
        public bool IsBrowser;
        public string PageUrl;
        public string Html;
        public Openlab.Utils.Html.HtmlDocument HtmlDocument;

        public CollectContext(WebBrowser browser, Encoding encoding)
        {
            Browser = browser;
            Encoding = encoding;
        }
    }
}
