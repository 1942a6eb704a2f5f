using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using HouseClient.WebInfoExtracter;
using HtmlDocument = Openlab.Utils.Html.HtmlDocument;
using HtmlElement = Openlab.Utils.Html.HtmlElement;

namespace HousePost
{
    /// <summary>
    /// Logs an account into a portal. Every portal takes the same login form: user name, password
    /// and, when it asks for one, the code shown in an image (an img with id imgcode). A refused
    /// login answers a page whose element with id msg holds the portal's message.
    /// </summary>
    public class HousePostBase : IHousePost
    {
        public Control InvokeControl;
        public SiteUserInfo CurrentSiteUser;
        public InputImageCode UserInputImageCode;
        public GetCurrentProxy GetCurrentProxyHanlder;
        public GetProxyUrl GetProxyUrlHandler;
        public GetCurrentProxyDocument GetCurrentProxyDocumentHandler;

        /// <summary>
        /// The logged-in session, which the importers read the account's listings through.
        /// </summary>
        public PostHelper PostHelper;

        string _loginUrl;
        string _imageCodeUrl;
        string _userName;
        string _password;

        public HousePostBase(string loginUrl, Encoding encoding)
        {
            _loginUrl = loginUrl;
            PostHelper = new PostHelper(encoding);
        }

        /// <summary>
        /// Reports through the callback, or, when the portal asks for an image code, hands the
        /// image to UserInputImageCode and reports once the code is sent.
        /// </summary>
        public virtual void Login(string userName, string password, Action<bool, string> callback)
        {
            _userName = userName;
            _password = password;
            Submit(string.Empty, callback);
        }

        public void InputImageCodeCallback(string code, Action<bool, string> callback)
        {
            Submit(code, callback);
        }

        public Image ReGetImageCode()
        {
            return Image.FromStream(new MemoryStream(PostHelper.DownloadData(_imageCodeUrl)));
        }

        void Submit(string code, Action<bool, string> callback)
        {
            NameValueCollection form = new NameValueCollection();
            form["username"] = _userName;
            form["password"] = _password;
            form["code"] = code;
            HtmlDocument doc = HtmlDocument.Create(PostHelper.Post(_loginUrl, form));
            HtmlElement element = null;
            if (string.IsNullOrEmpty(code) && OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.Id, "img", "imgcode", ref element))
            {
                _imageCodeUrl = FFHelper.GetAbsoluteUrl(element.GetAttributeString("src", string.Empty), _loginUrl);
                UserInputImageCode(new InputImageCodeArgs() { HousePost = this, Img = ReGetImageCode() });
            }
            else if (OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.Id, "p", "msg", ref element))
            {
                callback(false, element.Text);
            }
            else
            {
                callback(true, null);
            }
        }
    }
}
