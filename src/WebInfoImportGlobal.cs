/*
 * Builds the list of import websites offered to the current user, once per process on first use.
 * Each of seven fixed site keys is added with its display name only when
 * HouseAreaManager.CheckSite accepts it for the current user's city. ContainsWebsit tests a key
 * against that list, and ImportWebsite is the key/name pair stored in it.
 */
using HouseClient.WebInfoExtracter;
using System.Collections.Generic;
using System.Windows.Forms;
using HouseClient.WebInfoExtracter.Website;
using Openlab.Utils;
using Openlab.Utils.Html;
using HouseCommon;
using Gipmis.Client.Controls;


namespace HouseClient.WebInfoImport
{
    public class WebInfoImportGlobal
    {
        static List<ImportWebsite> _websiteList = null;
        public static List<ImportWebsite> WebsiteList { get { return _websiteList; } }

        /// <summary>
        /// The static constructor runs before the first member access, so HouseGlobal.CurrentUser
        /// must already be set; a later change of city does not rebuild the list. The checks run in
        /// a fixed order, and that is the order the sites appear in.
        /// </summary>
        static WebInfoImportGlobal()
        {
            _websiteList = new List<ImportWebsite>();
            if (HouseCommon.HouseAreaManager.CheckSite("anjuke", HouseGlobal.CurrentUser.City))
            {
                _websiteList.Add(new ImportWebsite("anjuke", "安居客"));
            }

            if (HouseCommon.HouseAreaManager.CheckSite("soufun", HouseGlobal.CurrentUser.City))
            {
                _websiteList.Add(new ImportWebsite("soufun", "搜房帮"));
            }

            if (HouseCommon.HouseAreaManager.CheckSite("sinaleju", HouseGlobal.CurrentUser.City))
            {
                _websiteList.Add(new ImportWebsite("sinaleju", "新浪乐居"));
            }

            if (HouseCommon.HouseAreaManager.CheckSite("58vip", HouseGlobal.CurrentUser.City))
            {
                _websiteList.Add(new ImportWebsite("58vip", "58网邻通"));
            }

            if (HouseCommon.HouseAreaManager.CheckSite("58agent", HouseGlobal.CurrentUser.City))
            {
                _websiteList.Add(new ImportWebsite("58agent", "58经纪人"));
            }

            if (HouseCommon.HouseAreaManager.CheckSite("ganjivip", HouseGlobal.CurrentUser.City))
            {
                _websiteList.Add(new ImportWebsite("ganjivip", "赶集推广"));
            }

            if (HouseCommon.HouseAreaManager.CheckSite("ganjiagent", HouseGlobal.CurrentUser.City))
            {
                _websiteList.Add(new ImportWebsite("ganjiagent", "赶集经纪人"));
            }
        }
        
        /// <summary>
        /// Linear scan comparing keys through FFHelper.EqualsString; returns false when no site
        /// passed the city checks.
        /// </summary>
        public static bool ContainsWebsit(string websiteKey)
        {
            foreach (ImportWebsite item in _websiteList)
            {
                if (FFHelper.EqualsString(item.Key, websiteKey))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class ImportWebsite
    {
        public string Key;
        public string Name;

        public ImportWebsite(string key, string name)
        {
            this.Key = key;
            this.Name = name;
        }
        /// <summary>
        /// List controls show ToString, so users see Name while Key stays available for lookups.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
