/*
 * Collects the sale and rent listings from two fixed Anjuke management pages. Each list entry
 * becomes an ImportDataItem that is stored in the shared import data and announced one by one, and
 * LoadViewDataOverHandler then signals that the list is complete. Only the first page of each list
 * is read. A chosen listing's downloaded page is later turned into house data by an Anjuke browser
 * spider.
 */
using System;
using System.Collections.Generic;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;
using HousePost;

namespace HouseClient.WebInfoImport.Website
{
    public class AnjukeImport2 : WebInfoImportBase
    {
        string _rentUrl = string.Empty;
        string _sellUrl = string.Empty;

        public AnjukeImport2(string key)
            : base(key)
        {
        }

        /// <summary>
        /// The sale page is read first, then the rent page. The completion signal follows both,
        /// whether or not their downloads succeeded.
        /// </summary>
        public override void LoadViewList()
        {
            _sellUrl = "http://my.anjuke.com/ajkbroker/user/manage/proplist/ajk/";
            _rentUrl = "http://my.anjuke.com/ajkbroker/user/manage/proplist/hz/";

            NextPage(_sellUrl, HouseDataType.Sell);
            NextPage(_rentUrl, HouseDataType.Rent);
            LoadViewDataOverHandler();
        }

        void NextPage(string startPage, HouseDataType dataType)
        {
            Openlab.Utils.Html.HtmlDocument htmlDoc = null;
            int failCount = 0;
            // The loop ends as soon as one page parses; if the download or parse throws, htmlDoc
            // stays null and the same page is requested again after three seconds, until it has
            // failed pageFailMaxCount times.
            while (htmlDoc == null)
            {
                try
                {
                    var html = HousePost.PostHelper.DownloadString(startPage);
                    htmlDoc = Openlab.Utils.Html.HtmlDocument.Create(html);
                    failCount = 0;
                    foreach (var ul in htmlDoc.GetElementsByTagName("ul"))
                    {
                        // Only ul elements whose class matches "listbody clearfix" hold listings;
                        // all others are skipped.
                        if (!FFHelper.EqualsString(ul.CssClass, "listbody clearfix"))
                        {
                            continue;
                        }
                        List<Openlab.Utils.Html.HtmlElement> liList = ul.GetElementsByTagName("li");
                        foreach (var li in liList)
                        {
                            Openlab.Utils.Html.HtmlElement aElements = null;
                            // The URL comes from the li's link, and the summary from the li's
                            // whole text with tags stripped.
                            if (OpenlabHtmlHelper.TryGetTopHtmlElement(li, "a", ref aElements))
                            {
                                var url = aElements.GetAttributeString("href", string.Empty);
                                var simpleInfo = FFHelper.ClearHTML(li.Text);
                                // Entries missing a URL or a summary are dropped without notice.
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
                    RemindLogManager.Error("GanjiVipImport NextPage error", ex);
                    if (++failCount >= pageFailMaxCount)
                    {
                        break;
                    }
                }

                // The pause also runs after a page that parsed, so each list costs at least three
                // seconds.
                SimpleThread.SleepBySeconds(3);
            }

        }

        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            // Waits ten seconds before each detail page is parsed, which slows every import step
            // by that much.
            SimpleThread.SleepBySeconds(10);
            AnjukeSpiderForBrowser data = new AnjukeSpiderForBrowser();
            data.Id = Guid.NewGuid().ToString();
            data.SetData(url, html);
            return data;
        }
    }
}
