/*
 * Reads the first rent list and the first sale list from the agent pages of the Soufun host in
 * use, following next-page links. Each row's second cell gives the summary and link of an
 * ImportDataItem, which is stored in the shared import data and announced. LoadViewDataOverHandler
 * then marks the list as complete. Pages are decoded as GB2312, and detail pages are parsed by a
 * SouFun browser spider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;
using HousePost;

namespace HouseClient.WebInfoImport.Website
{
    public class SoufunImport : WebInfoImportBase
    {
        string _rootUrl = string.Empty;
        string _rentUrl1 = string.Empty;
        string _rentUrl2 = string.Empty;
        string _sellUrl1 = string.Empty;
        string _sellUrl2 = string.Empty;

        public SoufunImport(string key)
            : base(key)
        {
            Encoding = System.Text.Encoding.GetEncoding("gb2312");
        }

        public override void LoadViewList()
        {
            // The host is taken from PostHelper.Url up to ".com", and ".com" is added back, so the
            // list URLs point at the same site the session uses. If that part is not found, the
            // URLs keep their empty defaults.
            if (FFHelper.TrySubString1(HousePost.PostHelper.Url, string.Empty, ".com", out _rootUrl))
            {
                _rootUrl = _rootUrl + ".com";
                _rentUrl1 = _rootUrl + "/magent/house/houselist.aspx?flag=1&businesstype=cz";
                _rentUrl2 = _rootUrl + "/magent/house/houselist.aspx?flag=2&businesstype=cz";
                _sellUrl1 = _rootUrl + "/magent/house/houselist.aspx?flag=1&businesstype=cs";
                _sellUrl2 = _rootUrl + "/magent/house/houselist.aspx?flag=2&businesstype=cs";
            }
            // Rent is read before sale; only the flag=1 lists are requested here.
            NextPage(_rentUrl1, HouseDataType.Rent);
            NextPage(_sellUrl1, HouseDataType.Sell);
            LoadViewDataOverHandler();

        }

        void NextPage(string startPage, HouseDataType dataType)
        {
            Openlab.Utils.Html.HtmlDocument htmlDoc = null;
            int failCount = 0;

            string nextUrl = startPage;

            // The start page is fetched first while htmlDoc is null. After that, paging continues
            // while the last parsed page has a usable next link. A failed download keeps the old
            // htmlDoc, so that link is tried again.
            while (htmlDoc == null || TryGetNextPageUrl(htmlDoc, out nextUrl))
            {
                try
                {
                    var html = HousePost.PostHelper.DownloadString(nextUrl);
                    htmlDoc = Openlab.Utils.Html.HtmlDocument.Create(html);
                    failCount = 0;
                    Openlab.Utils.Html.HtmlElement divElement = null;
                    // Listings are rows inside the div whose id is "tab-list-01".
                    if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.Id, "div", "tab-list-01", ref divElement))
                    {
                        foreach (var tr in divElement.GetElementsByTagName("tr"))
                        {
                            List<Openlab.Utils.Html.HtmlElement> tds = tr.GetElementsByTagName("td");
                            // Rows with fewer than three cells are skipped. The second cell holds
                            // both the summary text and the link.
                            if (tds.Count < 3) continue;

                            string simpleInfo = FFHelper.ClearHTML(tds[1].Text);

                            Openlab.Utils.Html.HtmlElement aElement = null;
                            if (OpenlabHtmlHelper.TryGetTopHtmlElement(tds[1], "a", ref aElement))
                            {
                                var url = aElement.GetAttributeString("href", string.Empty);
                                if (!string.IsNullOrEmpty(simpleInfo) && !string.IsNullOrEmpty(url))
                                {
                                    ImportDataItem item = new ImportDataItem();
                                    item.ViewData = new ViewData() { Url = url, SimpleInfo = simpleInfo, Type = dataType };
                                    ImportData.Add(item);
                                    GetNewViewDataHandler(item);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RemindLogManager.Error("SoufunImport NextPage error", ex);
                    if (++failCount >= pageFailMaxCount)
                    {
                        break;
                    }
                }

                SimpleThread.SleepBySeconds(3);
            }

        }

        bool TryGetNextPageUrl(Openlab.Utils.Html.HtmlDocument htmlDoc, out string url)
        {
            url = string.Empty;
            // A quick text check on the raw HTML avoids scanning every link on pages with no 下一页
            // at all.
            if (htmlDoc.HTML.Contains("下一页"))
            {
                List<Openlab.Utils.Html.HtmlElement> nextls = htmlDoc.GetElementsByTagName("a");
                foreach (var ls in nextls)
                {
                    // Only the first link whose text equals 下一页 is considered. If its markup
                    // contains "javascript", url stays empty and paging ends.
                    if (FFHelper.EqualsString(ls.Text, "下一页"))
                    {
                        if (!FFHelper.ContainsString(ls.HTML, "javascript"))
                        {
                            // The href is appended straight onto the host root, so the result is
                            // only absolute when the href starts with "/".
                            url = _rootUrl + ls.GetAttributeString("href", string.Empty);
                        }
                        break;
                    }
                }
            }
            return !string.IsNullOrEmpty(url);
        }

        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            // Waits ten seconds before parsing each detail page.
            SimpleThread.SleepBySeconds(10);
            SouFunSpiderForBrowser data = new SouFunSpiderForBrowser();
            data.Id = Guid.NewGuid().ToString();
            data.SetData(url, html);
            return data;
        }

    }
}
