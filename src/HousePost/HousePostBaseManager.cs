/*
 * Picks a portal's login address and page encoding by its key and builds a HousePostBase for it.
 * soufun and sinaleju decode as gb2312 and the rest as UTF-8. sinaleju also picks its host from
 * the signed-in user's city.
 */
using System.Text;
using HouseCommon;

namespace HousePost
{
    public class HousePostBaseManager
    {
        /// <summary>
        /// Maps a portal key to the login of that portal.
        /// </summary>
        public class CreateManager
        {
            /// <summary>
            /// An unrecognised key returns null.
            /// </summary>
            public static HousePostBase Create(string key)
            {
                // Stays null for any key not matched below, so callers must check the result.
                HousePostBase housePost = null;
                // Keys compare exactly and case-sensitively, so "Soufun" falls to default.
                switch (key)
                {
                    case "soufun":
                        housePost = new HousePostBase("http://agent.soufun.com/login.aspx", Encoding.GetEncoding("gb2312"));
                        break;
                    case "anjuke":
                        housePost = new HousePostBase("http://my.anjuke.com/login", Encoding.UTF8);
                        break;
                    // Reads HouseGlobal.CurrentUser, so this case throws if it runs before the
                    // user is set. Any city other than 上海 gets the leju host.
                    case "sinaleju":
                        // The same host as LejuImport's lists for the user's city.
                        housePost = new HousePostBase(HouseGlobal.CurrentUser.City == "上海" ?
                            "http://broker.esf.sina.com.cn/login" : "http://broker2.esf.leju.com/login", Encoding.GetEncoding("gb2312"));
                        break;
                    // 58vip and 58agent are separate logins on different hosts; the two ganji keys
                    // are the same.
                    case "58vip":
                        housePost = new HousePostBase("http://fang.vip.58.com/login", Encoding.UTF8);
                        break;
                    case "58agent":
                        housePost = new HousePostBase("http://my.58.com/login", Encoding.UTF8);
                        break;
                    case "ganjivip":
                        housePost = new HousePostBase("http://fangvip.ganji.com/login.php", Encoding.UTF8);
                        break;
                    case "ganjiagent":
                        housePost = new HousePostBase("http://www.ganji.com/vip/login.php", Encoding.UTF8);
                        break;
                    default:
                        break;
                }
                return housePost;
            }
        }
    }
}
