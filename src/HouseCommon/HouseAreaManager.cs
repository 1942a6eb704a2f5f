using System;
using System.IO;

namespace HouseCommon
{
    /// <summary>
    /// Which portals are offered in which city, read from HouseAreas.txt beside the program: one
    /// line a city, the city and its portal keys separated by a tab, the keys by commas.
    /// </summary>
    public class HouseAreaManager
    {
        public static bool CheckSite(string siteKey, string city)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HouseAreas.txt");
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length == 2 && parts[0] == city)
                {
                    return Array.IndexOf(parts[1].Split(','), siteKey) >= 0;
                }
            }
            return false;
        }
    }
}
