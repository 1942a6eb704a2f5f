using System.Collections.Generic;
using Openlab.Utils.Html;

namespace HouseClient.WebInfoExtracter.Website
{
    /// <summary>
    /// Reads a 58 detail page: the title in its h1, the other fields in a table of th labels and
    /// td values.
    /// </summary>
    public class TC58SpiderForBrowser : HouseData
    {
        public void SetData(string url, string html)
        {
            HtmlDocument doc = HtmlDocument.Create(html);
            List<HtmlElement> labels = doc.GetElementsByTagName("th");
            List<HtmlElement> values = doc.GetElementsByTagName("td");
            HtmlElement h1 = null;
            CurrentUrl = url;
            if (OpenlabHtmlHelper.TryGetTopHtmlElement(doc, "h1", ref h1))
            {
                Title = h1.Text.Trim();
            }
            Price = SpiderHelper.Labeled(labels, values, "价格");
            Area = SpiderHelper.Labeled(labels, values, "面积");
            Community = SpiderHelper.Labeled(labels, values, "小区");
            Description = SpiderHelper.Text(doc, TryGetHEByTagEnum.CssClass, "div", "description");
            ImageUrls = SpiderHelper.Images(doc, TryGetHEByTagEnum.CssClass, "ul", "pics", url);
        }
    }
}
