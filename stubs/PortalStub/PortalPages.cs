// Part of the portal stand-in: the pages of each portal, computed from the stored listings.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace PortalStub
{
    static class PortalPages
    {
        static string E(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        static string Page(string body)
        {
            return "<html><head><title>管理中心</title></head><body>" + body + "</body></html>";
        }

        public static string LoginForm(string action, string message, bool askCode)
        {
            return Page("<form method=\"post\" action=\"" + action + "\">" +
                "<input name=\"username\"/><input name=\"password\" type=\"password\"/>" +
                (askCode ? "<img id=\"imgcode\" src=\"/imgcode\"/><input name=\"code\"/>" : string.Empty) +
                (message == null ? string.Empty : "<p id=\"msg\">" + E(message) + "</p>") +
                "<input type=\"submit\" value=\"登录\"/></form>");
        }

        static int Number(string text, int otherwise)
        {
            int value;
            return int.TryParse(text, out value) ? value : otherwise;
        }

        /// <summary>
        /// The listings on the page (counted from 1) of the given size, and whether a page follows.
        /// </summary>
        static List<Listing> Cut(List<Listing> all, int page, int size, out bool hasNext)
        {
            hasNext = page * size < all.Count;
            return all.Skip((page - 1) * size).Take(size).ToList();
        }

        /// <summary>
        /// The account's list page that the address asks for, or null when it asks for none.
        /// </summary>
        public static string List(string site, Uri url, List<Listing> own, int size)
        {
            string path = url.AbsolutePath;
            NameValueCollection q = ParseQuery(url.Query);
            bool hasNext;
            StringBuilder html = new StringBuilder();
            if (site == "anjuke" && path.StartsWith("/ajkbroker/user/manage/proplist/"))
            {
                // The first page only: the importer does not follow further pages.
                string type = path.EndsWith("/hz/") ? "rent" : "sell";
                html.Append("<ul class=\"listbody clearfix\">");
                foreach (Listing l in Cut(own.FindAll((x) => x.Type == type), 1, size, out hasNext))
                {
                    html.Append("<li><a href=\"" + E(PortalServer.DetailUrl(l)) + "\">" + E(l.Title) + "</a> <span>" + E(l.Price) + "</span> <span>" + E(l.Area) + "</span></li>");
                }
                return Page(html.Append("</ul>").ToString());
            }
            if (site == "soufun" && path == "/magent/house/houselist.aspx")
            {
                string type = q["businesstype"] == "cz" ? "rent" : "sell";
                int page = Number(q["page"], 1);
                html.Append("<div id=\"tab-list-01\"><table><tr><th>编号</th><th>房源</th><th>面积</th></tr>");
                foreach (Listing l in Cut(own.FindAll((x) => x.Type == type), page, size, out hasNext))
                {
                    html.Append("<tr><td>" + l.Id + "</td><td><a href=\"" + E(PortalServer.DetailUrl(l)) + "\">" + E(l.Title) + "</a> " + E(l.Price) + "</td><td>" + E(l.Area) + "</td></tr>");
                }
                html.Append("</table></div>");
                html.Append(hasNext ? "<a href=\"/magent/house/houselist.aspx?flag=1&amp;businesstype=" + q["businesstype"] + "&amp;page=" + (page + 1) + "\">下一页</a>"
                    : "<a href=\"javascript:void(0)\">下一页</a>");
                return Page(html.ToString());
            }
            if (site == "sinaleju" && (path == "/manage/rent" || path == "/manage/sale"))
            {
                string type = path == "/manage/rent" ? "rent" : "sell";
                int page = Number(q["currpage"], 1);
                html.Append("<ul>");
                foreach (Listing l in Cut(own.FindAll((x) => x.Type == type), page, size, out hasNext))
                {
                    html.Append("<li class=\"onmouseoute\"><a href=\"javascript:viewhouse(" + l.Id + ")\">" + E(l.Title) + "</a><div class=\"about\">" + E(l.Price + " " + l.Area) + "</div></li>");
                }
                html.Append("</ul>");
                if (hasNext)
                {
                    html.Append("<input type=\"button\" onclick=\"location.href='" + path.Substring(8) + "?currpage=" + (page + 1) + "'\" value=\"下一页\" name=\"nextpage\" />");
                }
                return Page(html.ToString());
            }
            if (site == "sinaleju" && path == "/manage/view")
            {
                Listing l = own.Find((x) => x.Id == q["id"]);
                return l == null ? Page("<p>房源不存在</p>") : Page("<ul><li><a href=\"" + E(PortalServer.DetailUrl(l)) + "\">查看房源</a></li></ul>");
            }
            if (site == "58vip" && path.StartsWith("/fangyuan/"))
            {
                // 8: homes for rent, 12: homes for sale, 13: offices, 14: shops. Homes are listed
                // in the tabbed layout, offices and shops under headings.
                string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string list = parts.Length > 1 ? parts[1] : string.Empty;
                int page = parts.Length > 2 ? Number(parts[2].Replace("pn", string.Empty), 1) : 1;
                Predicate<Listing> match = list == "8" ? (x) => x.Sub == "住宅" && x.Type == "rent"
                    : list == "12" ? (x) => x.Sub == "住宅" && x.Type == "sell"
                    : list == "13" ? (x) => x.Sub == "写字楼"
                    : (Predicate<Listing>)((x) => x.Sub == "商铺");
                foreach (Listing l in Cut(own.FindAll(match), page, size, out hasNext))
                {
                    html.Append(l.Sub == "住宅"
                        ? "<ul class=\"infor_tab\"><li><input type=\"checkbox\"/></li><li><a href=\"" + E(PortalServer.DetailUrl(l)) + "\">" + E(l.Title) + "</a> " + E(l.Price) + "</li></ul>"
                        : "<h2 class=\"fangchan_removeBr\"><a href=\"" + E(PortalServer.DetailUrl(l)) + "\">" + E(l.Title) + "</a></h2>");
                }
                if (hasNext)
                {
                    html.Append("<a href=\"pn" + (page + 1) + "/\">下一页</a>");
                }
                return Page(html.ToString());
            }
            if (site == "58agent" && path.StartsWith("/infoall/"))
            {
                int page = Number(path.Trim('/').Split('/').Last(), 1);
                html.Append("<div class=\"xinxi-guanli-box\">");
                foreach (Listing l in Cut(own, page, size, out hasNext))
                {
                    html.Append("<table><tr><td><a class=\"t\" href=\"" + E(PortalServer.DetailUrl(l)) + "\">" + E(l.Title) + "</a><p class=\"txq\">" +
                        (l.Type == "sell" ? "二手房" : "租房") + " - " + E(l.Community) + "</p></td><td>显示中</td></tr></table>");
                }
                html.Append("</div>");
                if (hasNext)
                {
                    html.Append("<a href=\"/infoall/" + (page + 1) + "/\">下一页</a>");
                }
                return Page(html.ToString());
            }
            if (site == "ganjivip" && path == "/post_list.php")
            {
                // 1: whole rentals, 3: shared rentals, 5: sales.
                string houseType = q["houseType"];
                int page = Number(q["page"], 1);
                html.Append("<table class=\"stbl-infolist\"><tr><th>选择</th><th>编号</th><th>标题</th></tr>");
                foreach (Listing l in Cut(own.FindAll((x) => houseType == "5" ? x.Type == "sell" : x.Type == "rent" && x.Sub == (houseType == "1" ? "整租" : "合租")), page, size, out hasNext))
                {
                    html.Append("<tr data-role=\"item\"><td><input type=\"checkbox\"/></td><td>" + l.Id + "</td><td><a href=\"" + E(PortalServer.DetailUrl(l)) + "\">" + E(l.Title) +
                        "</a><p class=\"fc-gray\"><span>" + E(l.Area) + "</span><span>" + E(l.Price) + "</span></p></td></tr>");
                }
                html.Append("</table>");
                if (hasNext)
                {
                    html.Append("<a class=\"next\" href=\"/post_list.php?houseType=" + houseType + "&amp;page=" + (page + 1) + "\">下一页</a>");
                }
                return Page(html.ToString());
            }
            if (site == "ganjiagent" && path == "/vip/my_post_list.php")
            {
                // Rentals fill the first pages and sales the rest; each page is labelled with its
                // category.
                int page = Number(q["page"], 1);
                List<Listing> rent = own.FindAll((x) => x.Type == "rent");
                int rentPages = (rent.Count + size - 1) / size;
                List<Listing> sell = own.FindAll((x) => x.Type == "sell");
                int sellPages = (sell.Count + size - 1) / size;
                bool isRent = page <= rentPages;
                html.Append("<a class=\"fc-000\" href=\"#\">" + (isRent ? "房产-租房" : "房产-二手房") + "</a><table class=\"t-comment\"><tr><th>标题</th></tr>");
                foreach (Listing l in Cut(isRent ? rent : sell, isRent ? page : page - rentPages, size, out hasNext))
                {
                    html.Append("<tr><td><input type=\"checkbox\"/></td><td><a gjalog=\"/vip/post@detail@atype=click\" href=\"" + E(PortalServer.DetailUrl(l)) + "\">" + E(l.Title) +
                        "</a></td><td>" + E(l.Price) + "</td><td>显示中</td></tr>");
                }
                html.Append("</table>");
                if (page < rentPages + sellPages)
                {
                    html.Append("<a href=\"my_post_list.php?source=display_post&amp;page=" + (page + 1) + "\">下一页</a>");
                }
                return Page(html.ToString());
            }
            return null;
        }

        /// <summary>
        /// The values of an address's query or of a posted form.
        /// </summary>
        public static NameValueCollection ParseQuery(string query)
        {
            NameValueCollection q = new NameValueCollection();
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Replace('+', ' ').Split('=');
                q[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty;
            }
            return q;
        }

        /// <summary>
        /// A listing's public detail page, in the markup of the portal it is on.
        /// </summary>
        public static string Detail(Listing l)
        {
            string images = string.Empty;
            for (int i = 0; i < l.Images; i++)
            {
                images += "<img src=\"/images/" + l.Id + "_" + i + ".png\"/>";
            }
            switch (l.Site)
            {
                case "anjuke":
                    return Page("<h1 class=\"prop-title\">" + E(l.Title) + "</h1><p>售价 <em class=\"prop-price\">" + E(l.Price) + "</em> 面积 <em class=\"prop-area\">" + E(l.Area) +
                        "</em> 小区 <a class=\"comm-name\" href=\"#\">" + E(l.Community) + "</a></p><div class=\"prop-desc\">" + E(l.Description) + "</div><div class=\"prop-pics\">" + images + "</div>");
                case "soufun":
                    return Page("<h1 id=\"houseTitle\">" + E(l.Title) + "</h1><span id=\"price\">" + E(l.Price) + "</span><span id=\"area\">" + E(l.Area) +
                        "</span><a id=\"community\" href=\"#\">" + E(l.Community) + "</a><div id=\"description\">" + E(l.Description) + "</div><div id=\"photos\">" + images + "</div>");
                case "sinaleju":
                    return Page("<div class=\"info title\">" + E(l.Title) + "</div><span class=\"info price\">" + E(l.Price) + "</span><span class=\"info area\">" + E(l.Area) +
                        "</span><span class=\"info community\">" + E(l.Community) + "</span><div class=\"info desc\">" + E(l.Description) + "</div><div class=\"pics\">" + images + "</div>");
                case "58vip":
                case "58agent":
                    return Page("<h1>" + E(l.Title) + "</h1><table><tr><th>价格：</th><td>" + E(l.Price) + "</td></tr><tr><th>面积：</th><td>" + E(l.Area) +
                        "</td></tr><tr><th>小区：</th><td>" + E(l.Community) + "</td></tr></table><div class=\"description\">" + E(l.Description) + "</div><ul class=\"pics\"><li>" + images + "</li></ul>");
                default:
                    return Page("<h1 class=\"title-name\">" + E(l.Title) + "</h1><dl><dt>价格：</dt><dd>" + E(l.Price) + "</dd><dt>面积：</dt><dd>" + E(l.Area) +
                        "</dd><dt>小区：</dt><dd>" + E(l.Community) + "</dd></dl><div class=\"summary\">" + E(l.Description) + "</div><div class=\"pics\">" + images + "</div>");
            }
        }
    }
}
