using System.Collections.Generic;
using Openlab.Utils.Html;

namespace HouseClient.WebInfoExtracter.Website
{
    /// <summary>
    /// Lookups that the spiders share.
    /// </summary>
    static class SpiderHelper
    {
        /// <summary>
        /// The trimmed text of the first matching element, or empty.
        /// </summary>
        public static string Text(HtmlDocument doc, TryGetHEByTagEnum by, string tag, string value)
        {
            HtmlElement element = null;
            return OpenlabHtmlHelper.TryGetHtmlElement(doc, by, tag, value, ref element) ? element.Text.Trim() : string.Empty;
        }

        /// <summary>
        /// The text of the value standing at the same place as the label, in pairs such as th and
        /// td, or dt and dd; empty when the label is not there.
        /// </summary>
        public static string Labeled(List<HtmlElement> labels, List<HtmlElement> values, string label)
        {
            for (int i = 0; i < labels.Count && i < values.Count; i++)
            {
                if (FFHelper.EqualsString(FFHelper.ClearStrings(labels[i].Text, "：", ":"), label))
                {
                    return values[i].Text.Trim();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The addresses of the images inside the first matching element, resolved against the
        /// page's address.
        /// </summary>
        public static List<string> Images(HtmlDocument doc, TryGetHEByTagEnum by, string tag, string value, string pageUrl)
        {
            List<string> urls = new List<string>();
            HtmlElement element = null;
            if (OpenlabHtmlHelper.TryGetHtmlElement(doc, by, tag, value, ref element))
            {
                foreach (HtmlElement img in element.GetElementsByTagName("img"))
                {
                    urls.Add(FFHelper.GetAbsoluteUrl(img.GetAttributeString("src", string.Empty), pageUrl));
                }
            }
            return urls;
        }
    }
}
