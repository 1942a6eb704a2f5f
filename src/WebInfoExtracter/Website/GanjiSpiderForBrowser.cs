using System.Collections.Generic;
using Openlab.Utils.Html;

namespace HouseClient.WebInfoExtracter.Website
{
    /// <summary>
    /// Reads a ganji detail page: the title by its class, the other fields in a list of dt labels
    /// and dd values.
    /// </summary>
    public class GanjiSpiderForBrowser : HouseData
    {
        public void SetData(string url, string html)
        {
            HtmlDocument doc = HtmlDocument.Create(html);
            List<HtmlElement> labels = doc.GetElementsByTagName("dt");
            List<HtmlElement> values = doc.GetElementsByTagName("dd");
            CurrentUrl = url;
            Title = SpiderHelper.Text(doc, TryGetHEByTagEnum.CssClass, "h1", "title-name");
            Price = SpiderHelper.Labeled(labels, values, "价格");
            Area = SpiderHelper.Labeled(labels, values, "面积");
            Community = SpiderHelper.Labeled(labels, values, "小区");
            Description = SpiderHelper.Text(doc, TryGetHEByTagEnum.CssClass, "div", "summary");
            ImageUrls = SpiderHelper.Images(doc, TryGetHEByTagEnum.CssClass, "div", "pics", url);
        }
    }
}
