/*
 * Reads one Ganji agent post list, following next-page links for at most ten extra pages and
 * stopping once 100 posts are collected. It sorts each post into rent or sell from the text of a
 * category link. Matching posts are stored in the shared import data and announced, and
 * LoadViewDataOverHandler then marks the list as complete. Detail pages are parsed by a Ganji
 * browser spider.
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
    public class GanjiagentImport : WebInfoImportBase
    {
        /// <summary>
        /// Counts next-page links followed, and collected posts, for the caps below. Both live on
        /// the instance and are never reset.
        /// </summary>
        int _overPageCount = 0;
        int _overDataCount = 0;
        string _rootUrl = "http://www.ganji.com/vip/my_post_list.php?source=display_post";

        /// <summary>
        /// Caps shared by all instances: the number of next-page links followed, and the number of
        /// posts collected.
        /// </summary>
        static int pageMaxCount = 10;
        static int dataMaxCount = 100;

        public GanjiagentImport(string key)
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

            // On the first pass htmlDoc is null, so the root list is fetched directly; after that
            // the loop keeps going while TryGetNextPageUrl yields a link. If a download throws,
            // htmlDoc still holds the previous page, so the next link is looked up from it again.
            while (htmlDoc == null || TryGetNextPageUrl(htmlDoc, out nextUrl))
            {
                try
                {
                    var html = HousePost.PostHelper.DownloadString(nextUrl);
                    htmlDoc = Openlab.Utils.Html.HtmlDocument.Create(html);
                    failCount = 0;
                    Openlab.Utils.Html.HtmlElement divElement = null;
                    // Posts are rows of the table with class "t-comment".
                    if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.CssClass, "table", "t-comment", ref divElement))
                    {
                        foreach (var tr in divElement.GetElementsByTagName("tr"))
                        {
                            List<Openlab.Utils.Html.HtmlElement> tds = tr.GetElementsByTagName("td");
                            // Rows with three cells or fewer are skipped.
                            if (tds.Count <= 3)
                            {
                                continue;
                            }

                            Openlab.Utils.Html.HtmlElement aElement =null;
                            // The post's link is the first a whose gjalog attribute contains
                            // "detail@atype=click". Rows without one are skipped.
                            foreach (var a in tr.GetElementsByTagName("a"))
                            {
                                if (FFHelper.ContainsString(a.GetAttributeString("gjalog", ""), "detail@atype=click"))
                                {
                                    aElement = a;
                                    break;
                                }
                            }
                            if (aElement == null)
                            {
                                continue;
                            }

                            var url = aElement.GetAttributeString("href", string.Empty);
                            var simpleInfo = aElement.Text;
                            if (string.IsNullOrEmpty(simpleInfo) || string.IsNullOrEmpty(url))
                            {
                                continue;
                            }

                            Openlab.Utils.Html.HtmlElement sElement = null;
                            // The category comes from the a with class "fc-000", found in the
                            // page. Posts are kept only when its text contains 房产; 二手房 in it marks
                            // Sell and anything else Rent.
                            if (!OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.CssClass, "a", "fc-000", ref sElement))
                            {
                                continue;
                            }
                            if (!FFHelper.ContainsString(sElement.Text, "房产"))
                            {
                                continue;
                            }

                            HouseDataType type = FFHelper.ContainsString(sElement.Text, "二手房") ? HouseDataType.Sell : HouseDataType.Rent;

                            ImportDataItem item = new ImportDataItem();
                            item.ViewData = new ViewData() { Url = url, SimpleInfo = simpleInfo, Type = type };
                            ImportData.Add(item);
                            GetNewViewDataHandler(item);

                            // Example: after the 99th post the test is 100 > 100, which is false;
                            // after the 100th it is 101 > 100, so the whole walk returns. This
                            // return also skips the page pause.
                            _overDataCount++;
                            if (_overDataCount + 1 > dataMaxCount)
                            {
                                return;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RemindLogManager.Error("GanjiagentImport NextPage error", ex);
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

            // Example: the count goes from 0 to 10 as ten links are followed; on the next call 11
            // > 10 returns false. That allows the start page plus ten more.
            if (_overPageCount + 1 > pageMaxCount)
            {
                return false;
            }
            Openlab.Utils.Html.HtmlElement aElement = null;
            if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.Content,  "a", "下一页", ref aElement))
            {
                if (!string.IsNullOrEmpty(aElement.GetAttributeString("href", "")))
                {
                    // The href is made absolute against the root list URL. An empty href leaves
                    // url empty, which ends paging.
                    url = FFHelper.GetAbsoluteUrl(aElement.GetAttributeString("href", string.Empty), _rootUrl);
                    _overPageCount++;
                }
            }

            return !string.IsNullOrEmpty(url);
        }

        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            SimpleThread.SleepBySeconds(10);
            GanjiSpiderForBrowser data = new GanjiSpiderForBrowser();
            data.Id = Guid.NewGuid().ToString();
            // The spider's CurrentUrl is set to the page address before SetData runs.
            data.CurrentUrl = url;
            data.SetData(url, html);
            return data;
        }
    }
}
