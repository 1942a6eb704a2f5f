/*
 * Wraps HtmlAgilityPack nodes in a small API for the importers. Create parses the source once, and
 * GetElementsByTagName returns every descendant with a given tag, wrapped in document order. The
 * wrapped elements expose text, markup and attributes, with entities decoded in text and attribute
 * values.
 */
using System.Collections.Generic;
using HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    /// <summary>
    /// A parsed page; HtmlAgilityPack does the parsing.
    /// </summary>
    public class HtmlDocument
    {
        /// <summary>
        /// Set only by Create; a document built with new has no parsed tree.
        /// </summary>
        HtmlAgilityPack.HtmlDocument _doc;

        /// <summary>
        /// The source the page was parsed from.
        /// </summary>
        public string HTML;

        public static HtmlDocument Create(string html)
        {
            HtmlDocument document = new HtmlDocument();
            // Kept verbatim, with entities left as they are.
            document.HTML = html;
            document._doc = new HtmlAgilityPack.HtmlDocument();
            document._doc.LoadHtml(html);
            return document;
        }

        public List<HtmlElement> GetElementsByTagName(string tag)
        {
            // Descendants searches every level, not only children; the list is empty when nothing
            // matches.
            return HtmlElement.Wrap(_doc.DocumentNode.Descendants(tag));
        }
    }

    public class HtmlElement
    {
        HtmlNode _node;

        /// <summary>
        /// Private, so elements come only from Wrap.
        /// </summary>
        HtmlElement(HtmlNode node)
        {
            _node = node;
        }

        /// <summary>
        /// Copies the lazy sequence into a list so callers can count and index it.
        /// </summary>
        internal static List<HtmlElement> Wrap(IEnumerable<HtmlNode> nodes)
        {
            List<HtmlElement> list = new List<HtmlElement>();
            foreach (HtmlNode node in nodes)
            {
                list.Add(new HtmlElement(node));
            }
            return list;
        }

        public string CssClass
        {
            // The whole attribute, or an empty string when it is missing, so splitting it never
            // meets null.
            get { return GetAttributeString("class", string.Empty); }
        }

        /// <summary>
        /// The element's text with the entities decoded.
        /// </summary>
        public string Text
        {
            // InnerText includes the descendants' text, so <p>a<b>b</b></p> gives "ab".
            get { return HtmlEntity.DeEntitize(_node.InnerText); }
        }

        /// <summary>
        /// The element's markup, its own tags included.
        /// </summary>
        public string HTML
        {
            get { return _node.OuterHtml; }
        }

        public List<HtmlElement> GetElementsByTagName(string tag)
        {
            return Wrap(_node.Descendants(tag));
        }

        public string GetAttributeString(string name, string defaultValue)
        {
            HtmlAttribute attribute = _node.Attributes[name];
            // A missing attribute returns defaultValue as given. For example, href "a?x=1&amp;y=2"
            // returns "a?x=1&y=2".
            return attribute == null ? defaultValue : HtmlEntity.DeEntitize(attribute.Value);
        }
    }
}
