/*
 * Checks the static string, URL, text and HTML-lookup helpers one at a time: each fact feeds
 * literal input to a helper and asserts its exact result, with no shared state and no required
 * call order.
 */
using HouseClient.WebInfoExtracter;
using Openlab.Utils.Html;
using Xunit;

namespace WebInfoImport.Tests
{
    public class HelperTests
    {
        [Fact]
        public void SubstringCutsTakeWhatStandsBetweenTheMarkers()
        {
            string result;
            // An empty end marker makes the cut run from just after the start marker to the end of
            // the string, so "a.b?currpage=3" cut at "=" gives "3".
            Assert.True(FFHelper.TrySubString1("a.b?currpage=3", "=", "", out result));
            Assert.Equal("3", result);
            // An empty start marker cuts from the beginning up to the end marker, and the marker
            // itself is not kept.
            Assert.True(FFHelper.TrySubString1("a.b?currpage=3", "", "=", out result));
            Assert.Equal("a.b?currpage", result);
            // Everything before ".com" is returned, and the ".com" itself is dropped.
            Assert.True(FFHelper.TrySubString1("http://agent.soufun.com/magent/main.aspx", "", ".com", out result));
            Assert.Equal("http://agent.soufun", result);
            // Both failing shapes return false: the start marker is absent, or it is found with no
            // end marker after it.
            Assert.False(FFHelper.TrySubString1("no marker", "viewhouse(", ")", out result));
            Assert.False(FFHelper.TrySubString1("viewhouse(12", "viewhouse(", ")", out result));
            // Unlike TrySubString1, TrySubString3 keeps the start marker in the result and stops
            // just before the end marker, here the "<" of "</a>".
            Assert.True(FFHelper.TrySubString3("<a href=\"javascript:viewhouse(7)\">Name</a>", "viewhouse(", "<", out result));
            Assert.Equal("viewhouse(7)\">Name", result);
        }

        [Fact]
        public void UrlsAreJoinedOrResolved()
        {
            // CombineUrl1 appends a relative segment to a base that ends in a slash, joins a
            // rooted path onto a host-only base, and returns an absolute second argument
            // unchanged.
            Assert.Equal("http://fang.vip.58.com/fangyuan/8/pn2/", FFHelper.CombineUrl1("http://fang.vip.58.com/fangyuan/8/", "pn2/"));
            Assert.Equal("http://fangvip.ganji.com/post_list.php?page=2", FFHelper.CombineUrl1("http://fangvip.ganji.com", "/post_list.php?page=2"));
            Assert.Equal("http://other.com/x", FFHelper.CombineUrl1("http://fangvip.ganji.com", "http://other.com/x"));
            // GetAbsoluteUrl resolves against the page address: a bare file name replaces the last
            // segment and its query, and a rooted path replaces the whole path.
            Assert.Equal("http://www.ganji.com/vip/my_post_list.php?page=2",
                FFHelper.GetAbsoluteUrl("my_post_list.php?page=2", "http://www.ganji.com/vip/my_post_list.php?source=display_post"));
            Assert.Equal("http://my.58.com/infoall/2/", FFHelper.GetAbsoluteUrl("/infoall/2/", "http://my.58.com/infoall/1/"));
        }

        [Fact]
        public void TextIsComparedTrimmedAndCleared()
        {
            // Both sides are trimmed but must then match whole, so a class list with an extra
            // token is not equal.
            Assert.True(FFHelper.EqualsString(" 下一页 ", "下一页"));
            Assert.False(FFHelper.EqualsString("listbody clearfix x", "listbody clearfix"));
            Assert.True(FFHelper.ContainsString("房产-二手房", "二手房"));
            // A null text gives false rather than throwing.
            Assert.False(FFHelper.ContainsString(null, "二手房"));
            // Tags are removed, the entity is decoded, and the line break with its surrounding
            // spaces becomes one space; the result is trimmed.
            Assert.Equal("a b & c", FFHelper.ClearHTML("<li> a\r\n <b>b</b> &amp; c</li>"));
            // Every occurrence of each listed string is removed from the text.
            Assert.Equal("ab", FFHelper.ClearStrings("a\r\nb\n", "\r\n", "\n"));
        }

        [Fact]
        public void ElementsAreFoundByClassIdAndText()
        {
            // Two divs share the class token "info", one of them with an extra class, and two
            // links differ only in their text and href.
            HtmlDocument doc = HtmlDocument.Create(
                "<div class=\"info title\" id=\"t\">T</div><div class=\"info\">I</div><a href=\"/1\">上一页</a><a href=\"/3\">下一页</a>");
            HtmlElement element = null;
            // CssClass matches the whole class attribute, so "info title" is skipped and the
            // second div is found; Css, below, matches a single class token.
            Assert.True(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.CssClass, "div", "info", ref element));
            Assert.Equal("I", element.Text);
            Assert.True(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.Css, "div", "title", ref element));
            Assert.Equal("T", element.Text);
            Assert.True(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.Id, "div", "t", ref element));
            Assert.Equal("T", element.Text);
            // Content matches the element's text; reading back the href shows the second link was
            // chosen.
            Assert.True(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.Content, "a", "下一页", ref element));
            Assert.Equal("/3", element.GetAttributeString("href", string.Empty));
            Assert.False(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.CssClass, "a", "next", ref element));
            // TryGetTopHtmlElement gives the first element with the tag in document order.
            Assert.True(OpenlabHtmlHelper.TryGetTopHtmlElement(doc, "a", ref element));
            Assert.Equal("上一页", element.Text);
        }
    }
}
