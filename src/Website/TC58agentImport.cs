/*
 * Reads a 58.com agent post list, following next-page links for at most ten extra pages and
 * stopping at 100 posts. Each post table marked 显示中 is typed rent or sell from its category text,
 * stored in the shared import data and announced. LoadViewDataOverHandler then marks the list as
 * complete. Detail pages are parsed by a 58 browser spider.
 */
using System;
using System.Text;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;
using HousePost;

namespace HouseClient.WebInfoImport.Website
{
    public class TC58agentImport : WebInfoImportBase
    {
        /// <summary>
        /// The page and post counters for the caps below; they live on the instance and are never
        /// reset.
        /// </summary>
        int _overPageCount = 0;
        int _overDataCount = 0;
        string _rootUrl = "http://my.58.com/infoall/1/";

        /// <summary>
        /// Caps shared by all instances: the number of next-page links followed, and the number of
        /// posts collected.
        /// </summary>
        static int pageMaxCount = 10;
        static int dataMaxCount = 100;

        public TC58agentImport(string key)
            : base(key)
        {
            Encoding = System.Text.Encoding.UTF8;
        }

        public override void LoadViewList()
        {
            NextPage(_rootUrl);
            LoadViewDataOverHandler();
        }

        void NextPage(string startPage)
        {
            Openlab.Utils.Html.HtmlDocument htmlDoc = null;
            int failCount = 0;

            string nextUrl = startPage;

            // The first pass fetches the root list because htmlDoc is null. After that it runs
            // while TryGetNextPageUrl finds a link. A thrown download leaves the previous page in
            // htmlDoc, so its next link is looked up again.
            while (htmlDoc == null || TryGetNextPageUrl(htmlDoc, out nextUrl))
            {
                try
                {
                    var html = HousePost.PostHelper.DownloadString(nextUrl);
                    htmlDoc = Openlab.Utils.Html.HtmlDocument.Create(html);
                    failCount = 0;
                    Openlab.Utils.Html.HtmlElement divElement = null;
                    // Each post is a table inside the div with class "xinxi-guanli-box".
                    if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.CssClass, "div", "xinxi-guanli-box", ref divElement))
                    {
                        foreach (Openlab.Utils.Html.HtmlElement table in divElement.GetElementsByTagName("table"))
                        {
                            // Only tables whose text contains 显示中 are taken; the rest are skipped.
                            if (!FFHelper.ContainsString(table.Text, "显示中"))
                            {
                                continue;
                            }
                            Openlab.Utils.Html.HtmlElement typeElement = null;
                            // The p with class "txq" carries the category: 二手房 in its text means
                            // Sell, anything else Rent. Tables without it are skipped.
                            if (!OpenlabHtmlHelper.TryGetHtmlElement(table, TryGetHEByTagEnum.CssClass, "p", "txq", ref typeElement))
                            {
                                continue;
                            }


                            HouseDataType type = FFHelper.ContainsString(typeElement.Text, "二手房") ? HouseDataType.Sell : HouseDataType.Rent;

                            Openlab.Utils.Html.HtmlElement aElement = null;
                            // The a with class "t" gives both the URL and the summary.
                            if (!OpenlabHtmlHelper.TryGetHtmlElement(table, TryGetHEByTagEnum.CssClass, "a", "t", ref aElement))
                            {
                                continue;
                            }
                            var url = aElement.GetAttributeString("href", string.Empty);
                            var simpleInfo = aElement.Text;
                            if (!string.IsNullOrEmpty(simpleInfo) && !string.IsNullOrEmpty(url))
                            {
                                ImportDataItem item = new ImportDataItem();
                                item.ViewData = new ViewData() { Url = url, SimpleInfo = simpleInfo, Type = type };
                                ImportData.Add(item);
                                GetNewViewDataHandler(item);
                                // Example: the 100th post makes the test 101 > 100, so the walk
                                // returns at once, with no pause and no further pages.
                                _overDataCount++;
                                if (_overDataCount + 1 > dataMaxCount)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RemindLogManager.Error("GanjiVipImport NextPage error", ex);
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

            // Example: after ten followed links the counter is 10, so the next call sees 11 > 10
            // and stops. At most eleven pages are read.
            if (_overPageCount + 1 > pageMaxCount)
            {
                return false;
            }
            Openlab.Utils.Html.HtmlElement aElement = null;
            if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.Content, "a", "下一页", ref aElement))
            {
                if (!string.IsNullOrEmpty(aElement.GetAttributeString("href", "")))
                {
                    // The href is made absolute against the root list URL, and only a non-empty
                    // href counts as a page.
                    url = FFHelper.GetAbsoluteUrl(aElement.GetAttributeString("href", string.Empty), _rootUrl);
                    _overPageCount++;
                }
            }

            return !string.IsNullOrEmpty(url);
        }

        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            // Waits ten seconds before parsing each detail page.
            SimpleThread.SleepBySeconds(10);
            TC58SpiderForBrowser data = new TC58SpiderForBrowser();
            data.Id = Guid.NewGuid().ToString();
            data.SetData(url, html);
            return data;
        }

    }
}
