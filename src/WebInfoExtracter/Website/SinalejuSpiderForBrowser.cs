/*
 * Fills a sinaleju listing from a page already parsed into the context: each field is the trimmed
 * text of the first element whose classes include the named one, or empty when none does.
 */
using Openlab.Utils.Html;

namespace HouseClient.WebInfoExtracter.Website
{
    /// <summary>
    /// Reads a sinaleju detail page, whose fields carry the class info beside a class of their own.
    /// </summary>
    public class SinalejuSpiderForBrowser : HouseData
    {
        /// <summary>
        /// The context's HtmlDocument must be set before this call, since the page is not parsed
        /// here.
        /// </summary>
        public static void GetData(CollectContext context, SinalejuSpiderForBrowser data)
        {
            HtmlDocument doc = context.HtmlDocument;
            data.CurrentUrl = context.PageUrl;
            data.Title = SpiderHelper.Text(doc, TryGetHEByTagEnum.Css, "div", "title");
            data.Price = SpiderHelper.Text(doc, TryGetHEByTagEnum.Css, "span", "price");
            data.Area = SpiderHelper.Text(doc, TryGetHEByTagEnum.Css, "span", "area");
            data.Community = SpiderHelper.Text(doc, TryGetHEByTagEnum.Css, "span", "community");
            data.Description = SpiderHelper.Text(doc, TryGetHEByTagEnum.Css, "div", "desc");
            data.ImageUrls = SpiderHelper.Images(doc, TryGetHEByTagEnum.Css, "div", "pics", context.PageUrl);
        }
    }
}
