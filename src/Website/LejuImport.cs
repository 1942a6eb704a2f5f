/*
 * Imports listings from one website's management pages, which are decoded as GB2312. LoadViewList
 * walks the rent list and then the sale list page by page through the base's HousePost helper. It
 * opens each listing's view page to find its detail link and queues an ImportDataItem for each one
 * found before signalling LoadViewDataOverHandler. The base Import later downloads each detail URL
 * and calls GetCurrentHouseData, which hands the page to a browser-mode spider whose filled object
 * becomes the HouseData. Fixed pauses between requests space out the traffic.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;

using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;
using Openlab.Utils;
using Openlab.Utils.Html;
using HouseCommon;
using HtmlDocument = Openlab.Utils.Html.HtmlDocument;
using HtmlElement = Openlab.Utils.Html.HtmlElement;


namespace HouseClient.WebInfoImport.Website
{
    public class LejuImport : WebInfoImportBase
    {
        string _rootUrl = string.Empty;
        string _rentUrl = string.Empty;
        string _sellUrl = string.Empty;

        /// <summary>
        /// Format string whose {0} is replaced by the listing id taken from each list row.
        /// </summary>
        string _getViewUrl = string.Empty; 

        public LejuImport(string key)
            : base(key)
        { 
            Encoding = System.Text.Encoding.GetEncoding("gb2312");
        }
        #region 获取房源
        public override void LoadViewList()
        {
            // The current user's city selects one of two host sets; both sets use the same page
            // paths.
            if (HouseGlobal.CurrentUser.City == "上海")
            {
                _rentUrl = "http://broker.esf.sina.com.cn/manage/rent?currpage=1";
                _sellUrl = "http://broker.esf.sina.com.cn/manage/sale?currpage=1";
                _getViewUrl = "http://broker.esf.sina.com.cn/manage/view?id={0}";

            }
            else
            {
                _rentUrl = "http://broker2.esf.leju.com/manage/rent?currpage=1";
                _sellUrl = "http://broker2.esf.leju.com/manage/sale?currpage=1";
                _getViewUrl = "http://broker2.esf.leju.com/manage/view?id={0}";
            }
            
            // Both lists are walked synchronously, rent before sale, so the completion handler
            // fires only after both have finished.
            NextPage(_rentUrl, HouseDataType.Rent);
            NextPage(_sellUrl, HouseDataType.Sell);

            LoadViewDataOverHandler();
        }

        /// <summary>
        /// Walks one paged list from its start URL, queuing every listing row found and pausing
        /// three seconds after each page.
        /// </summary>
        void NextPage(string startPage, HouseDataType dataType)
        {
            HtmlDocument htmlDoc = null;
            int failCount = 0;
            string url = startPage;
            // On the first pass htmlDoc is null, so the start page is always fetched; later pages
            // come from TryGetNextPageUrl, and a failed download leaves the last page's htmlDoc in
            // place for the next check.
            while (htmlDoc == null || TryGetNextPageUrl(htmlDoc, url, out url))
            {
                try
                {
                    string html = HousePost.PostHelper.DownloadString(url);
                    htmlDoc = HtmlDocument.Create(html);
                    // A successful download resets the count, so only consecutive failures can end
                    // the list.
                    failCount = 0;

                    List<HtmlElement> allLiHE = htmlDoc.GetElementsByTagName("li");

                    foreach (var liHE in allLiHE)
                    {
                        // Only li elements with this exact CSS class are treated as listing rows;
                        // others are skipped.
                        if (!FFHelper.EqualsString(liHE.CssClass, "onmouseoute"))
                        {
                            continue;
                        }
                        string viewId = string.Empty;

                        // The listing id is the text between "viewhouse(" and ")"; rows without it
                        // add nothing.
                        if (FFHelper.TrySubString1(liHE.HTML, "viewhouse(", ")", out viewId))
                        {
                            // A three-second pause comes before each view-page request, on top of
                            // the pause after every list page.
                            SimpleThread.SleepBySeconds(3);
                            //获取房源是否在发布状态
                            string getViewUrl = string.Format(_getViewUrl, viewId);
                            string viewHtml = HousePost.PostHelper.DownloadString(getViewUrl);
                            HtmlDocument viewHtmlDoc = HtmlDocument.Create(viewHtml);
                            HtmlElement managerInfo = null;
                            // The detail link is the href of the first a inside the first ul on
                            // the view page.
                            if (OpenlabHtmlHelper.TryGetTopHtmlElement(viewHtmlDoc, "ul", ref managerInfo))
                            {
                                HtmlElement aHE = null;
                                if (OpenlabHtmlHelper.TryGetTopHtmlElement(managerInfo, "a", ref aHE))
                                {
                                    string viewDetailUrl = aHE.GetAttributeString("href", string.Empty);
                                    string viewTitle = string.Empty;
                                    string viewName = string.Empty;
                                    // The row text from "viewhouse(" up to the next "<" is cut
                                    // down to the part after ">", which gives the visible listing
                                    // name.
                                    if (FFHelper.TrySubString3(liHE.HTML, "viewhouse(", "<", out viewName))
                                    {
                                        FFHelper.TrySubString1(viewName, ">", "", out viewName);
                                    }
                                    HtmlElement aboutHE = null;
                                    if (OpenlabHtmlHelper.TryGetHtmlElement(liHE, TryGetHEByTagEnum.Css, "div", "about", ref aboutHE))
                                    {
                                        viewTitle = aboutHE.Text;
                                    }
                                    // The summary is name, full-width comma, then the row's
                                    // "about" text, e.g. "A，B".
                                    viewTitle = string.Concat(viewName, "，", viewTitle);

                                    // A listing without a detail link is not queued.
                                    if (!string.IsNullOrEmpty(viewTitle) && !string.IsNullOrEmpty(viewDetailUrl))
                                    {
                                        ImportDataItem item = new ImportDataItem();
                                        item.ViewData = new ViewData
                                        {
                                            Url = viewDetailUrl,
                                            SimpleInfo = viewTitle,
                                            Type = dataType
                                        };
                                        ImportData.Add(item);
                                        GetNewViewDataHandler(item);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from a single row's view page, abandons the
                    // rest of that page; the third consecutive failure ends this list.
                    RemindLogManager.Error("LejuImport NextPage error", ex);
                    if (++failCount >= pageFailMaxCount)
                    {
                        break;
                    }
                }
                SimpleThread.SleepBySeconds(3);
            }
        }

        /// <summary>
        /// Derives the next page URL by incrementing the number after "=". For example,
        /// "…?currpage=1" parses to 1 and becomes "…?currpage=2". Returns false when the page has
        /// no next-page label or the number is missing or not positive.
        /// </summary>
        bool TryGetNextPageUrl(HtmlDocument htmlDoc, string currUrl, out string nextUrl)
        {
            nextUrl = string.Empty;
            if (htmlDoc.HTML.Contains("下一页"))
            {
                //  <input type="button" onclick="location.href='managerent?currpage=2'" value="下一页" name="nextpage" />
                int currPage = 0;
                string currPageStr = string.Empty;
                if (FFHelper.TrySubString1(currUrl, "=", "", out currPageStr) &&
                    int.TryParse(currPageStr, out currPage) && currPage > 0)
                {
                    currPage++;
                    string urlPrefix = string.Empty;
                    FFHelper.TrySubString1(currUrl, "", "=", out urlPrefix);
                    nextUrl = string.Format("{0}={1}", urlPrefix, currPage);
                }
            }
            // An empty result makes NextPage's loop stop.
            return !string.IsNullOrEmpty(nextUrl);
        }
        #endregion
        
        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            // This runs on Import's loop thread, so every item takes at least ten seconds before
            // its data is handed on.
            SimpleThread.SleepBySeconds(10);
            
            SinalejuSpiderForBrowser spider = new SinalejuSpiderForBrowser();
            spider.Id = Guid.NewGuid().ToString();
            // The context carries the page URL, the downloaded HTML and its parsed document, and
            // marks the run as browser-mode.
            var collectContext = new CollectContext(null, System.Text.Encoding.UTF8)
            {
                IsBrowser = true,
                PageUrl = url,
                Html = html,
                HtmlDocument = Openlab.Utils.Html.HtmlDocument.Create(html),
            };
            // GetData fills the spider object itself, and that same object is returned as the
            // item's HouseData.
            SinalejuSpiderForBrowser.GetData(collectContext, spider);
            return spider;
        }
    }
}
