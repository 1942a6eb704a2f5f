using System;
using System.Drawing;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>
    /// Sub-types of a listing on the portals that list homes, offices and shops apart.
    /// </summary>
    public enum HouseDataSubType
    {
        住宅,
        写字楼,
        商铺
    }

    public delegate string GetProxyUrl();

    public delegate string GetCurrentProxy();

    public delegate string GetCurrentProxyDocument();

    /// <summary>
    /// Asks the user to type the image code that a portal shows at login.
    /// </summary>
    public delegate void InputImageCode(InputImageCodeArgs args);

    public class InputImageCodeArgs
    {
        /// <summary>
        /// The login that asked, and that takes the typed code.
        /// </summary>
        public IHousePost HousePost;
        public Image Img;
    }

    public interface IHousePost
    {
        /// <summary>
        /// Sends the typed code and reports whether the login went through.
        /// </summary>
        void InputImageCodeCallback(string code, Action<bool, string> callback);

        /// <summary>
        /// Fetches a fresh code image.
        /// </summary>
        Image ReGetImageCode();
    }

    /// <summary>
    /// The account a login runs with.
    /// </summary>
    public class SiteUserInfo
    {
        public string SiteName;
        public string UserName;
        public string Password;
    }
}
