// Stand-in for the seven property portals, which cannot be reached from here. It answers, as an
// HTTP proxy would, for the portals' hosts: the login (with an image code for the accounts marked
// so), each account's listing pages in the markup its importer reads, the public detail pages and
// their images. Accounts and listings come from portal-data.txt; every page is computed from them.
// Start: mono PortalStub.exe PORT [DATAFILE], then point the client at it with
// http_proxy=http://127.0.0.1:PORT.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;

namespace PortalStub
{
    public class Account
    {
        public string Site, User, Password;
        public bool NeedsCode, ListsDown;
        public int PageSize;
    }

    public class Listing
    {
        public string Site, User, Id, Type, Sub, Title, Price, Area, Community, Description;
        public int Images;
    }

    class Session
    {
        public Account Account;
        public string Code;
    }

    public class PortalServer
    {
        public List<Account> Accounts = new List<Account>();
        public List<Listing> Listings = new List<Listing>();
        Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        Random _random = new Random();
        HttpListener _listener = new HttpListener();

        /// <summary>
        /// The code on the last code image served, for the tests, which cannot read the image.
        /// </summary>
        public string LastImageCode;

        static void Main(string[] args)
        {
            new PortalServer(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal-data.txt"))
                .Start(int.Parse(args[0]));
            Console.WriteLine("Portal stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Reads the data file: "account site user password needs-code page-size [lists-down]"
        /// and "listing site user id rent|sell sub-type title price area community image-count
        /// description" lines, tab-separated; lines starting with # are comments.
        /// </summary>
        public PortalServer(string dataPath)
        {
            foreach (string line in File.ReadAllLines(dataPath))
            {
                string[] f = line.Split('\t');
                if (f[0] == "account")
                {
                    Accounts.Add(new Account { Site = f[1], User = f[2], Password = f[3], NeedsCode = f[4] == "1", PageSize = int.Parse(f[5]),
                        ListsDown = f.Length > 6 && f[6] == "1" });
                }
                else if (f[0] == "listing")
                {
                    Listings.Add(new Listing
                    {
                        Site = f[1], User = f[2], Id = f[3], Type = f[4], Sub = f[5], Title = f[6], Price = f[7],
                        Area = f[8], Community = f[9], Images = int.Parse(f[10]), Description = f[11]
                    });
                }
            }
        }

        public void Start(int port)
        {
            _listener.Prefixes.Add("http://*:" + port + "/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem((state) => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The portal key that a host belongs to; the detail and image hosts count with their
        /// portal.
        /// </summary>
        public static string SiteOf(string host)
        {
            if (host.EndsWith("anjuke.com")) return "anjuke";
            if (host.EndsWith("soufun.com")) return "soufun";
            if (host.EndsWith("leju.com") || host.EndsWith("sina.com.cn")) return "sinaleju";
            if (host == "fang.vip.58.com") return "58vip";
            if (host.EndsWith("58.com")) return "58agent";
            if (host == "fangvip.ganji.com") return "ganjivip";
            if (host.EndsWith("ganji.com")) return "ganjiagent";
            return null;
        }

        /// <summary>
        /// The public address of a listing's detail page.
        /// </summary>
        public static string DetailUrl(Listing listing)
        {
            switch (listing.Site)
            {
                case "anjuke": return "http://yangzhou.anjuke.com/detail/" + listing.Id + ".html";
                case "soufun": return "http://esf.yz.soufun.com/detail/" + listing.Id + ".html";
                case "sinaleju": return "http://yz.esf.leju.com/detail/" + listing.Id + ".html";
                case "58vip":
                case "58agent": return "http://yz.58.com/detail/" + listing.Id + ".html";
                default: return "http://yz.ganji.com/detail/" + listing.Id + ".html";
            }
        }

        void Answer(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                string site = SiteOf(request.Url.Host);
                string path = request.Url.AbsolutePath;
                Session session = GetSession(context);
                if (site == null)
                {
                    Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not a portal host"));
                }
                else if (path == "/imgcode")
                {
                    lock (_random)
                    {
                        session.Code = _random.Next(1000, 10000).ToString();
                    }
                    LastImageCode = session.Code;
                    Send(context, 200, "image/png", Png(session.Code));
                }
                else if (path.EndsWith(".png"))
                {
                    Send(context, 200, "image/png", Png(string.Empty));
                }
                else if (path.StartsWith("/detail/"))
                {
                    Listing listing = Listings.Find((l) => path == "/detail/" + l.Id + ".html");
                    if (listing == null)
                    {
                        Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("No such listing"));
                    }
                    else
                    {
                        SendHtml(context, listing.Site, PortalPages.Detail(listing));
                    }
                }
                else if (path.Contains("login"))
                {
                    Login(context, site, session);
                }
                else if (session.Account == null || session.Account.Site != site)
                {
                    Redirect(context, LoginPath(site));
                }
                else
                {
                    List<Listing> own = Listings.FindAll((l) => l.Site == site && l.User == session.Account.User);
                    string html = PortalPages.List(site, request.Url, own, session.Account.PageSize);
                    if (html == null)
                    {
                        html = "<html><body><h1>" + session.Account.User + "</h1><p>管理中心</p></body></html>";
                    }
                    else if (session.Account.ListsDown)
                    {
                        // The back office's lists are down for this account; its home page answers.
                        Send(context, 503, "text/plain", Encoding.UTF8.GetBytes("Service unavailable"));
                        return;
                    }
                    SendHtml(context, site, html);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                context.Response.Abort();
            }
        }

        static string LoginPath(string site)
        {
            switch (site)
            {
                case "soufun": return "/login.aspx";
                case "ganjivip": return "/login.php";
                case "ganjiagent": return "/vip/login.php";
                default: return "/login";
            }
        }

        /// <summary>
        /// A right login sends the client into the back office; a refused one answers the login
        /// form with the message in the element with id msg. An account marked for it must send
        /// the code of the last code image it fetched; a wrong code spends it.
        /// </summary>
        void Login(HttpListenerContext context, string site, Session session)
        {
            NameValueCollection form = PortalPages.ParseQuery(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
            string user = form["username"], password = form["password"], code = form["code"], message = null;
            Account account = Accounts.Find((a) => a.Site == site && a.User == user);
            bool askCode = account != null && account.NeedsCode;
            if (context.Request.HttpMethod != "POST")
            {
                askCode = false;
            }
            else if (account == null)
            {
                message = "用户名不存在";
            }
            else if (askCode && string.IsNullOrEmpty(code))
            {
                message = "请输入验证码";
            }
            else if (askCode && (session.Code == null || session.Code != code))
            {
                session.Code = null;
                message = "验证码错误";
            }
            else if (account.Password != password)
            {
                message = "用户名或密码错误";
            }
            else
            {
                session.Account = account;
                session.Code = null;
                Redirect(context, site == "soufun" ? "/magent/main.aspx" : "/manage/home");
                return;
            }
            SendHtml(context, site, PortalPages.LoginForm(LoginPath(site), message, askCode));
        }

        Session GetSession(HttpListenerContext context)
        {
            Cookie cookie = context.Request.Cookies["sid"];
            lock (_sessions)
            {
                Session session;
                if (cookie != null && _sessions.TryGetValue(cookie.Value, out session))
                {
                    return session;
                }
                string sid = Guid.NewGuid().ToString("N");
                session = new Session();
                _sessions[sid] = session;
                context.Response.AppendHeader("Set-Cookie", "sid=" + sid + "; path=/");
                return session;
            }
        }

        /// <summary>
        /// A PNG image with the text drawn on it; with no text, a blank placeholder photo.
        /// </summary>
        static byte[] Png(string text)
        {
            using (Bitmap bitmap = text.Length > 0 ? new Bitmap(80, 30) : new Bitmap(120, 90))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                if (text.Length > 0)
                {
                    graphics.DrawString(text, new Font(FontFamily.GenericSansSerif, 14), Brushes.DarkBlue, 4, 3);
                }
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// soufun and sinaleju answer in GB2312, the others in UTF-8.
        /// </summary>
        static void SendHtml(HttpListenerContext context, string site, string html)
        {
            string charset = site == "soufun" || site == "sinaleju" ? "gb2312" : "utf-8";
            Send(context, 200, "text/html; charset=" + charset, Encoding.GetEncoding(charset).GetBytes(html));
        }

        static void Redirect(HttpListenerContext context, string path)
        {
            context.Response.AppendHeader("Location", "http://" + context.Request.Url.Host + path);
            Send(context, 302, "text/plain", new byte[0]);
        }

        static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
