using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using HouseClient.WebInfoImport;
using HouseCommon;
using PortalStub;
using Xunit;

namespace WebInfoImport.Tests
{
    /// <summary>
    /// Starts the portal stand-in once for the test run, on a free port that the http_proxy setting
    /// points at, as the README's start does.
    /// </summary>
    static class Portal
    {
        static PortalServer _server;
        static Control _window;

        /// <summary>
        /// A control on the one thread that runs the test run's windows, with its message loop:
        /// Mono's X11 driver takes windows from one thread only. A control changed from another
        /// thread throws, as under .NET's debugger.
        /// </summary>
        public static Control Window
        {
            get
            {
                lock (typeof(Control))
                {
                    if (_window == null)
                    {
                        ManualResetEvent ready = new ManualResetEvent(false);
                        Control.CheckForIllegalCrossThreadCalls = true;
                        Thread thread = new Thread(() =>
                        {
                            _window = new Control();
                            _window.CreateControl();
                            ready.Set();
                            Application.Run();
                        });
                        thread.IsBackground = true;
                        thread.Start();
                        ready.WaitOne();
                    }
                    return _window;
                }
            }
        }

        public static PortalServer Server
        {
            get
            {
                lock (typeof(Portal))
                {
                    if (_server == null)
                    {
                        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                        probe.Start();
                        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                        probe.Stop();
                        _server = new PortalServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal-data.txt"));
                        _server.Start(port);
                        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
                        HouseGlobal.CurrentUser = new HouseUser() { City = "扬州" };
                    }
                    return _server;
                }
            }
        }

        /// <summary>
        /// The portal's importer, logged in with the account as the window does it.
        /// </summary>
        public static WebInfoImportBase LoggedIn(string key, string user, string password)
        {
            Server.ToString();
            WebInfoImportBase import = ImportCreateManager.Create(key);
            bool? result = null;
            import.HousePost.UserInputImageCode = (args) =>
                args.HousePost.InputImageCodeCallback(Portal.Server.LastImageCode, (ok, msg) => result = ok);
            import.HousePost.Login(user, password, (ok, msg) => result = ok);
            Assert.True(result);
            return import;
        }
    }
}
