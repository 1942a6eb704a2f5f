using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>
    /// Starts the client's background work.
    /// </summary>
    public class PostThreadManager
    {
        public static readonly PostThreadManager Instace = new PostThreadManager();

        /// <summary>
        /// Runs the action on a new background thread and returns the started thread.
        /// </summary>
        public Thread GetUseThread(Action action, SiteUserInfo siteUser)
        {
            Thread thread = new Thread(() => action());
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }
    }

    public class SimpleThread
    {
        public static void SleepBySeconds(int seconds)
        {
            Thread.Sleep(seconds * 1000);
        }
    }

    public class HouseHelper
    {
        /// <summary>
        /// Sets the control's protected DoubleBuffered property, which stops big grids flickering.
        /// </summary>
        public static void SetDoubleBuffered(Control control, bool value)
        {
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(control, value, null);
        }
    }

    /// <summary>
    /// Appends errors to error.log beside the program.
    /// </summary>
    public class RemindLogManager
    {
        static readonly object _lock = new object();

        public static void Error(string msg, Exception ex)
        {
            Error(msg + ": " + ex);
        }

        public static void Error(string msg)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log");
            lock (_lock)
            {
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + msg + Environment.NewLine);
            }
        }
    }
}
