/*
 * Fills the inherited HouseData fields from an anjuke page, taking each field from the element
 * whose class attribute matches. The CssClass mode compares the whole class attribute, so an
 * element that carries an extra class does not match.
 */
using Openlab.Utils.Html;

namespace HouseClient.WebInfoExtracter.Website
{
    /// <summary>
    /// Reads an anjuke detail page, whose fields are marked by their classes.
    /// </summary>
    public class AnjukeSpiderForBrowser : HouseData
    {
        /// <summary>
        /// Id is left as it was; the saved row and the image file names depend on it.
        /// </summary>
        public void SetData(string url, string html)
        {
            HtmlDocument doc = HtmlDocument.Create(html);
            CurrentUrl = url;
            Title = SpiderHelper.Text(doc, TryGetHEByTagEnum.CssClass, "h1", "prop-title");
            Price = SpiderHelper.Text(doc, TryGetHEByTagEnum.CssClass, "em", "prop-price");
            Area = SpiderHelper.Text(doc, TryGetHEByTagEnum.CssClass, "em", "prop-area");
            Community = SpiderHelper.Text(doc, TryGetHEByTagEnum.CssClass, "a", "comm-name");
            Description = SpiderHelper.Text(doc, TryGetHEByTagEnum.CssClass, "div", "prop-desc");
            // Replaces the list that HouseData created instead of adding to it.
            ImageUrls = SpiderHelper.Images(doc, TryGetHEByTagEnum.CssClass, "div", "prop-pics", url);
        }
    }
}
