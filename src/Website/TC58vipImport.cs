/*
 * Walks four 58.com VIP listing categories (residential rent, residential sale, office and shop)
 * page by page. Each page is read in one of two layouts, and each entry found becomes an
 * ImportDataItem that is stored in the shared import data and announced. The subtype only chooses
 * which root the next-page links are resolved against. LoadViewDataOverHandler runs after all four
 * lists, and detail pages are parsed by a 58 browser spider.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;
using HousePost;



namespace HouseClient.WebInfoImport.Website
{
    public class TC58vipImport : WebInfoImportBase
    {
        string _rentRootUrl = "http://fang.vip.58.com/fangyuan/8/";//住宅
        string _sellRootUrl = "http://fang.vip.58.com/fangyuan/12/";//二手房
        string _officeRootUrl = "http://fang.vip.58.com/fangyuan/13/"; //写字楼
        string _shopRootUrl = "http://fang.vip.58.com/fangyuan/14/";//商铺

        public TC58vipImport(string key)
            : base(key)
        {
            Encoding = System.Text.Encoding.UTF8;
        }

        public override void LoadViewList()
        {
            // Office and shop lists are stored as Rent, and the subtype is not kept on the items.
            // The lists run in this fixed order.
            NextPage(_rentRootUrl, HouseDataSubType.住宅, HouseDataType.Rent);
            NextPage(_sellRootUrl, HouseDataSubType.住宅, HouseDataType.Sell);
            NextPage(_officeRootUrl, HouseDataSubType.写字楼, HouseDataType.Rent);
            NextPage(_shopRootUrl, HouseDataSubType.商铺, HouseDataType.Rent);
            LoadViewDataOverHandler();
        }

        void NextPage(string startPage, HouseDataSubType subtype, HouseDataType dataType)
        {
            Openlab.Utils.Html.HtmlDocument htmlDoc = null;
            int failCount = 0;

            string nextUrl = startPage;

            // The first pass fetches the start page because htmlDoc is null. Later passes follow
            // the next link found on the last parsed page. After a thrown download the old page is
            // asked again, so the same link is retried until the failure limit.
            while (htmlDoc == null || TryGetNextPageUrl(htmlDoc, subtype, dataType, out nextUrl))
            {
                try
                {
                    var html = HousePost.PostHelper.DownloadString(nextUrl);
                    htmlDoc = Openlab.Utils.Html.HtmlDocument.Create(html);
                    failCount = 0;
                    // Two page layouts are handled. If any ul has class "infor_tab", every such ul
                    // is an entry; otherwise h2 headings with class "fangchan_removeBr" are used.
                    bool tabLayout = false;
                    foreach (Openlab.Utils.Html.HtmlElement ul in htmlDoc.GetElementsByTagName("ul"))
                    {
                        if (FFHelper.EqualsString(ul.CssClass, "infor_tab"))
                        {
                            tabLayout = true;
                            break;
                        }
                    }

                    if (tabLayout)
                    {
                        foreach (Openlab.Utils.Html.HtmlElement ul in htmlDoc.GetElementsByTagName("ul"))
                        {
                            if (!FFHelper.EqualsString(ul.CssClass, "infor_tab"))
                            {
                                continue;
                            }

                            List<Openlab.Utils.Html.HtmlElement> lis = ul.GetElementsByTagName("li");
                            // In the tab layout, the second li of each ul holds the link and the
                            // summary; uls with fewer than two items are skipped.
                            if (lis.Count > 1)
                            {
                                var liTar = lis[1];
                                Openlab.Utils.Html.HtmlElement aElements = null;
                                if (OpenlabHtmlHelper.TryGetTopHtmlElement(liTar, "a", ref aElements))
                                {
                                    var url = aElements.GetAttributeString("href", string.Empty);
                                    var simpleInfo = FFHelper.ClearHTML(liTar.Text);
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
                    else
                    {
                        foreach (Openlab.Utils.Html.HtmlElement h2 in htmlDoc.GetElementsByTagName("h2"))
                        {
                            if (!FFHelper.EqualsString(h2.CssClass, "fangchan_removeBr"))
                            {
                                continue;
                            }
                            Openlab.Utils.Html.HtmlElement aElements = null;
                            List<Openlab.Utils.Html.HtmlElement> aes = h2.GetElementsByTagName("a");
                            if (aes.Count > 0)
                            {
                                // In the heading layout, the last link inside the h2 is taken, and
                                // the h2's whole text with tags stripped is the summary.
                                aElements = aes[aes.Count - 1];
                            }

                            if (aElements != null)
                            {
                                var url = aElements.GetAttributeString("href", string.Empty);
                                var simpleInfo = FFHelper.ClearHTML(h2.Text);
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

                SimpleThread.SleepBySeconds(3);
            }

        }

        /// <summary>
        /// The href of the 下一页 link is joined to the root that matches the list. For example, 住宅
        /// with Sell uses _sellRootUrl, and 写字楼 uses _officeRootUrl whatever the data type. Any
        /// other subtype leaves url empty, which stops paging.
        /// </summary>
        bool TryGetNextPageUrl(Openlab.Utils.Html.HtmlDocument htmlDoc, HouseDataSubType subType, HouseDataType dataType, out string url)
        {
            url = string.Empty;
            Openlab.Utils.Html.HtmlElement aElement = null;
            if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.Content, "a", "下一页", ref aElement))
            {
                if (!string.IsNullOrEmpty(aElement.GetAttributeString("href", "")))
                {
                    if (subType == HouseDataSubType.住宅)
                    {
                        if (dataType == HouseDataType.Rent)
                        {
                            url = FFHelper.CombineUrl1(_rentRootUrl, aElement.GetAttributeString("href", string.Empty));
                        }
                        else
                        {
                            url = FFHelper.CombineUrl1(_sellRootUrl, aElement.GetAttributeString("href", string.Empty));
                        }
                    }
                    else if (subType == HouseDataSubType.写字楼)
                    {
                        url = FFHelper.CombineUrl1(_officeRootUrl, aElement.GetAttributeString("href", string.Empty));
                    }
                    else if (subType == HouseDataSubType.商铺)
                    {
                        url = FFHelper.CombineUrl1(_shopRootUrl, aElement.GetAttributeString("href", string.Empty));
                    }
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
