/*
 * Maps a portal key to the importer that scrapes that portal's listings; each importer gets the
 * key it was chosen by. Any key not listed here yields null, so callers must check the result
 * before using it.
 */
using HouseClient.WebInfoImport.Website;

namespace HouseClient.WebInfoImport
{
    public class ImportCreateManager
    {

        /// <summary>
        /// Matching is exact and case-sensitive, as with any C# string switch. For example, "58vip"
        /// gives a TC58vipImport, while "58VIP" or null gives null.
        /// </summary>
        public static WebInfoImportBase Create(string key)
        {
            WebInfoImportBase importData = null;
            switch (key)
            {
                case "soufun":
                    importData = new SoufunImport(key);
                    break;
                case "anjuke":
                    importData = new AnjukeImport2(key);
                    break;
                case "sinaleju":
                    importData = new LejuImport(key);
                    break;
                case "58vip":
                    importData = new TC58vipImport(key);
                    break;
                case "58agent":
                    importData = new TC58agentImport(key);
                    break;
                case "ganjivip":
                    importData = new GanjiVipImport(key);
                    break;
                case "ganjiagent":
                    importData = new GanjiagentImport(key);
                    break;
                default:
                    break;
            }
            return importData;
        }
    }
}
