/*
 * Fills the inherited HouseData fields from a soufun page, taking each field from the element with
 * the given tag and id, in the same order the anjuke reader uses.
 */
using Openlab.Utils.Html;

namespace HouseClient.WebInfoExtracter.Website
{
    /// <summary>
    /// Reads a soufun detail page, whose fields are marked by their ids.
    /// </summary>
    public class SouFunSpiderForBrowser : HouseData
    {
        /// <summary>
        /// Id is left as it was; the saved row and the image file names depend on it.
        /// </summary>
        public void SetData(string url, string html)
        {
            HtmlDocument doc = HtmlDocument.Create(html);
            CurrentUrl = url;
            Title = SpiderHelper.Text(doc, TryGetHEByTagEnum.Id, "h1", "houseTitle");
            Price = SpiderHelper.Text(doc, TryGetHEByTagEnum.Id, "span", "price");
            Area = SpiderHelper.Text(doc, TryGetHEByTagEnum.Id, "span", "area");
            Community = SpiderHelper.Text(doc, TryGetHEByTagEnum.Id, "a", "community");
            Description = SpiderHelper.Text(doc, TryGetHEByTagEnum.Id, "div", "description");
            // Replaces the list that HouseData created instead of adding to it.
            ImageUrls = SpiderHelper.Images(doc, TryGetHEByTagEnum.Id, "div", "photos", url);
        }
    }
}
