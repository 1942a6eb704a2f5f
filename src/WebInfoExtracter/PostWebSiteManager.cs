using System;
using System.Collections.Generic;
using System.IO;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>
    /// The portal accounts bound to this client, read once from PostWebSites.txt beside the
    /// program: one line an account, the portal key, user name and password separated by tabs. A
    /// line holding only a portal key lists that portal with no account.
    /// </summary>
    public class PostWebSiteManager
    {
        static PostWebSiteManager _instance;
        static readonly object _lock = new object();

        public static PostWebSiteManager Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new PostWebSiteManager();
                    }
                    return _instance;
                }
            }
        }

        public List<PostWebSite> WebSiteList = new List<PostWebSite>();

        PostWebSiteManager()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PostWebSites.txt");
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (string.IsNullOrEmpty(parts[0]))
                {
                    continue;
                }
                PostWebSite site = WebSiteList.Find((ws) => ws.SiteKeyName == parts[0]);
                if (site == null)
                {
                    site = new PostWebSite() { SiteKeyName = parts[0] };
                    WebSiteList.Add(site);
                }
                if (parts.Length >= 3)
                {
                    site.SiteUsers.Add(new PostWebSiteUser() { UserName = parts[1], Password = parts[2] });
                }
            }
        }
    }

    public class PostWebSite
    {
        public string SiteKeyName;
        public List<PostWebSiteUser> SiteUsers = new List<PostWebSiteUser>();
    }

    public class PostWebSiteUser
    {
        public string UserName;
        public string Password;

        /// <summary>
        /// The accounts box shows the user name.
        /// </summary>
        public override string ToString()
        {
            return UserName;
        }
    }
}
