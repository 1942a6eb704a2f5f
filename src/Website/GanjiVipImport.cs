/*
 * Reads the whole-flat rent, shared rent and second-hand sale lists from Ganji's VIP management
 * pages, following next-page links to the end. Each row becomes an ImportDataItem that is stored
 * in the shared import data and announced, and LoadViewDataOverHandler then marks the list as
 * complete. Detail pages are later parsed by a Ganji browser spider. Pages are decoded as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;

namespace HouseClient.WebInfoImport.Website
{
    public class GanjiVipImport : WebInfoImportBase
    {
        string _rentAllUrl = "http://fangvip.ganji.com/post_list.php?houseType=1&";//整租
        string _rentSeparateUrl = "http://fangvip.ganji.com/post_list.php?houseType=3&";//合租
        string _sellUrl = "http://fangvip.ganji.com/post_list.php?houseType=5&";//二手房

        public GanjiVipImport(string key)
            : base(key)
        {
            Encoding = System.Text.Encoding.UTF8;
        }

        /// <summary>
        /// Both rent lists come first and the sale list last. Entries from the two rent lists end
        /// up in the same RentList.
        /// </summary>
        public override void LoadViewList()
        {
            NextPage(_rentAllUrl, HouseDataType.Rent);
            NextPage(_rentSeparateUrl, HouseDataType.Rent);
            NextPage(_sellUrl, HouseDataType.Sell);
            LoadViewDataOverHandler();
        }

        /// <summary>
        /// Walks one list page by page, adding each listing row it finds.
        /// </summary>
        void NextPage(string startPage, HouseDataType dataType)
        {
            Openlab.Utils.Html.HtmlDocument htmlDoc = null;
            int failCount = 0;

            string nextUrl = startPage;

            // On the first pass htmlDoc is null, so the start page is fetched without a next-link
            // lookup. After that, each pass asks the last parsed page for its next link, and the
            // loop ends when none is found. If a download or parse throws, htmlDoc still holds the
            // last page that parsed (or null), so the same link is tried again until the failure
            // limit breaks the loop.
            while (htmlDoc == null || TryGetNextPageUrl(htmlDoc, out nextUrl))
            {
                try
                {
                    var html = HousePost.PostHelper.DownloadString(nextUrl);
                    htmlDoc = Openlab.Utils.Html.HtmlDocument.Create(html);
                    failCount = 0;
                    Openlab.Utils.Html.HtmlElement tableElement = null;
                    // Listing rows sit in the table with class "stbl-infolist"; a page without it
                    // adds nothing, but paging still continues.
                    if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.CssClass, "table", "stbl-infolist", ref tableElement))
                    {
                        List<Openlab.Utils.Html.HtmlElement> trList = tableElement.GetElementsByTagName("tr");
                        foreach (var tr in trList)
                        {
                            // Only rows whose data-role attribute is "item" are listings.
                            if (!FFHelper.EqualsString(tr.GetAttributeString("data-role", ""), "item")) continue;
                            List<Openlab.Utils.Html.HtmlElement> tds = tr.GetElementsByTagName("td");
                            // The third cell holds the title link, so rows with three cells or
                            // fewer are skipped.
                            if (tds.Count > 2)
                            {
                                var tdTarTitle = tds[2];
                                Openlab.Utils.Html.HtmlElement aElements = null;
                                if (OpenlabHtmlHelper.TryGetTopHtmlElement(tdTarTitle, "a", ref aElements))
                                {
                                    var url = aElements.GetAttributeString("href", string.Empty);

                                    Openlab.Utils.Html.HtmlElement pElement = null;
                                    // Rows without a p of class "fc-gray" are skipped even when
                                    // they have a title link.
                                    if (OpenlabHtmlHelper.TryGetHtmlElement(tr, TryGetHEByTagEnum.CssClass, "p", "fc-gray", ref pElement))
                                    {
                                        // The summary is the title followed by the second span,
                                        // then the first span, each joined with "-". For example,
                                        // title "T" with spans "a" and "b" gives "T-b-a", and with
                                        // only "a" gives "T-a".
                                        var simpleInfo = aElements.Text;
                                        var spanList = pElement.GetElementsByTagName("span");
                                        if(spanList.Count>1){
                                            simpleInfo+="-"+spanList[1].Text ;
                                        }
                                        if(spanList.Count>0){
                                            simpleInfo+="-"+spanList[0].Text ;
                                        }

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
        /// The href of the a with class "next" is joined to the VIP host. With no such link, url
        /// stays empty and paging stops.
        /// </summary>
        bool TryGetNextPageUrl(Openlab.Utils.Html.HtmlDocument htmlDoc, out string url)
        {
            url = string.Empty;
            Openlab.Utils.Html.HtmlElement aElement = null;
            if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.CssClass, "a", "next", ref aElement))
            {
                url = FFHelper.CombineUrl1("http://fangvip.ganji.com", aElement.GetAttributeString("href", string.Empty));
            }
            return !string.IsNullOrEmpty(url);
        }

        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            // Waits ten seconds before parsing each detail page.
            SimpleThread.SleepBySeconds(10);
            GanjiSpiderForBrowser data = new GanjiSpiderForBrowser();
            data.Id = Guid.NewGuid().ToString();
            data.SetData(url, html);
            return data;
        }
    }
}
