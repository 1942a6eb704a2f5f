using System.Collections.Generic;
using Openlab.Utils.Html;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>
    /// How TryGetHtmlElement matches an element: CssClass, its whole class attribute; Css, one of
    /// its classes; Id, its id; Content, its text.
    /// </summary>
    public enum TryGetHEByTagEnum
    {
        CssClass,
        Css,
        Id,
        Content
    }

    public class OpenlabHtmlHelper
    {
        public static bool TryGetTopHtmlElement(HtmlDocument doc, string tag, ref HtmlElement element)
        {
            return TryGetFirst(doc.GetElementsByTagName(tag), null, null, ref element);
        }

        /// <summary>
        /// Finds the first element with the tag below the given one.
        /// </summary>
        public static bool TryGetTopHtmlElement(HtmlElement parent, string tag, ref HtmlElement element)
        {
            return TryGetFirst(parent.GetElementsByTagName(tag), null, null, ref element);
        }

        public static bool TryGetHtmlElement(HtmlDocument doc, TryGetHEByTagEnum by, string tag, string value, ref HtmlElement element)
        {
            return TryGetFirst(doc.GetElementsByTagName(tag), by, value, ref element);
        }

        /// <summary>
        /// Finds the first element with the tag below the given one that matches the value.
        /// </summary>
        public static bool TryGetHtmlElement(HtmlElement parent, TryGetHEByTagEnum by, string tag, string value, ref HtmlElement element)
        {
            return TryGetFirst(parent.GetElementsByTagName(tag), by, value, ref element);
        }

        static bool TryGetFirst(List<HtmlElement> elements, TryGetHEByTagEnum? by, string value, ref HtmlElement element)
        {
            foreach (HtmlElement item in elements)
            {
                if (by == null || Matches(item, by.Value, value))
                {
                    element = item;
                    return true;
                }
            }
            return false;
        }

        static bool Matches(HtmlElement element, TryGetHEByTagEnum by, string value)
        {
            switch (by)
            {
                case TryGetHEByTagEnum.CssClass:
                    return FFHelper.EqualsString(element.CssClass, value);
                case TryGetHEByTagEnum.Css:
                    return new List<string>(element.CssClass.Split(' ')).Contains(value);
                case TryGetHEByTagEnum.Id:
                    return FFHelper.EqualsString(element.GetAttributeString("id", string.Empty), value);
                default:
                    return FFHelper.EqualsString(element.Text, value);
            }
        }
    }
}
