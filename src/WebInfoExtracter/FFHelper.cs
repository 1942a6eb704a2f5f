using System;
using System.Net;
using System.Text.RegularExpressions;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>
    /// String and address helpers that the importers read portal pages with.
    /// </summary>
    public class FFHelper
    {
        /// <summary>
        /// Compares trimmed and ignoring case; null counts as empty.
        /// </summary>
        public static bool EqualsString(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether value stands in src, ignoring case; false for a null src.
        /// </summary>
        public static bool ContainsString(string src, string value)
        {
            return src != null && src.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Removes every occurrence of each of the given strings.
        /// </summary>
        public static string ClearStrings(string src, params string[] values)
        {
            foreach (string value in values)
            {
                src = src.Replace(value, string.Empty);
            }
            return src;
        }

        /// <summary>
        /// Drops the tags, decodes the entities and folds the white space into single spaces.
        /// </summary>
        public static string ClearHTML(string html)
        {
            string text = WebUtility.HtmlDecode(Regex.Replace(html ?? string.Empty, "<[^>]*>", " "));
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>
        /// Cuts out what stands between the first begin and the next end after it, neither
        /// included. An empty begin cuts from the start, an empty end to the end. False when a
        /// marker is not found.
        /// </summary>
        public static bool TrySubString1(string src, string begin, string end, out string result)
        {
            result = string.Empty;
            int start = string.IsNullOrEmpty(begin) ? 0 : src.IndexOf(begin, StringComparison.Ordinal);
            if (start < 0)
            {
                return false;
            }
            start += string.IsNullOrEmpty(begin) ? 0 : begin.Length;
            int stop = string.IsNullOrEmpty(end) ? src.Length : src.IndexOf(end, start, StringComparison.Ordinal);
            if (stop < 0)
            {
                return false;
            }
            result = src.Substring(start, stop - start);
            return true;
        }

        /// <summary>
        /// The same cut as TrySubString1, but the result keeps the begin marker.
        /// </summary>
        public static bool TrySubString3(string src, string begin, string end, out string result)
        {
            if (TrySubString1(src, begin, end, out result))
            {
                result = begin + result;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins an address root and an href with one slash between them; an absolute href is
        /// kept as it is.
        /// </summary>
        public static string CombineUrl1(string root, string href)
        {
            if (href.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || href.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return href;
            }
            return root.TrimEnd('/') + "/" + href.TrimStart('/');
        }

        /// <summary>
        /// Resolves an href against the address of the page it stands on.
        /// </summary>
        public static string GetAbsoluteUrl(string href, string baseUrl)
        {
            return new Uri(new Uri(baseUrl), href).ToString();
        }
    }
}
