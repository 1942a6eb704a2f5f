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
            CurrentUrl = url;
            Title = SpiderHelper.Text(doc, TryGetHEByTagEnum.CssClass, "h1", "title-name");
            Price = SpiderHelper.Labeled(doc.GetElementsByTagName("dt"), doc.GetElementsByTagName("dd"), "价格");
            Area = SpiderHelper.Labeled(doc.GetElementsByTagName("dt"), doc.GetElementsByTagName("dd"), "面积");
            Community = SpiderHelper.Labeled(doc.GetElementsByTagName("dt"), doc.GetElementsByTagName("dd"), "小区");
            Description = SpiderHelper.Text(doc, TryGetHEByTagEnum.CssClass, "div", "summary");
            ImageUrls = SpiderHelper.Images(doc, TryGetHEByTagEnum.CssClass, "div", "pics", url);
        }
    }
}
