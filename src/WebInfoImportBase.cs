/*
 * Drives a website import in two phases: a subclass's LoadViewList fills ImportData with listing
 * entries and reports each one through GetNewViewDataHandler, then Import walks the queued items
 * one at a time. For each item Import downloads the detail page, has the subclass parse it into a
 * HouseData through GetCurrentHouseData, and passes the result to the shared static
 * DownloadImgAndSaveDBHandler on the UI control's thread. A one-slot semaphore paces the loop, so
 * the next item starts only after ImportItemOver has recorded the previous result and released the
 * slot. Progress and completion go out through the public Action fields, which Import invokes
 * directly, so callers assign them first.
 */
using HouseClient.WebInfoExtracter;
using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using System.IO;
using HouseClient.WebInfoExtracter.Website;
using Openlab.Utils;
using Openlab.Utils.Html;
using HousePost;
using HouseCommon;


namespace HouseClient.WebInfoImport
{
    public abstract class WebInfoImportBase
    {
        public Action<string> ErrorHandler;
        public Action<ImportDataItem> GetNewViewDataHandler;
        public Action LoadViewDataOverHandler;

        public Action<ImportDataItem> ImportItemDataBeginHandler;
        public Action<bool, ImportDataItem> ImportItemDataEndHandler;

        /// <summary>
        /// Shared by every importer; it receives the parsed data, the website key and the
        /// completion callback, and Import runs it on DownloadImgAndSaveDBHandlerControl's thread.
        /// </summary>
        public static Action<HouseData, string, Action<HouseData>> DownloadImgAndSaveDBHandler;
        public static Control DownloadImgAndSaveDBHandlerControl;

        public Action ImportOverHandler;

        protected HousePostBase _housePost;
        public HousePostBase HousePost { get { return _housePost; } }
        /// <summary>
        /// Starts at zero with a maximum of one: Import opens the slot once for the first item, and
        /// every later WaitOne needs the release done in ImportItemOver.
        /// </summary>
        protected Semaphore _semaphore = new Semaphore(0, 1);
        /// <summary>
        /// Filled by LoadViewList through Add and drained by Import through TryImportNext and
        /// CurrImportItem.
        /// </summary>
        public ImportData ImportData;

        public string WebsiteKey;
        /// <summary>
        /// Import decodes detail pages with this encoding; it stays UTF-8 unless a subclass
        /// replaces it.
        /// </summary>
        public System.Text.Encoding Encoding;

        /// <summary>
        /// A list page is tried at most this many times in a row; a page that keeps failing ends
        /// that list, so LoadViewList always returns.
        /// </summary>
        protected static int pageFailMaxCount = 3;

        /// <summary>
        /// 根据当前的网站地址（以Url地址区分）获取网站信息
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns> 
        protected abstract HouseData GetCurrentHouseData(string url, string html);

        public WebInfoImportBase(string key)
        {
            WebsiteKey = key;
            Encoding = System.Text.Encoding.UTF8;
            // The post helper comes from the same key, and subclasses download list pages through
            // it.
            _housePost = HousePostBaseManager.CreateManager.Create(key);
            ImportData = new ImportData();
        }
        #region 获取房源列表
        /// <summary>
        /// 获取房源列表
        /// </summary>
        public virtual void LoadViewList()
        {
        }
        #endregion

        #region 导入房源数据
        /// <summary>
        /// 导入房源数据
        /// </summary>
        public virtual void Import()
        {
            // Opens the single slot so the first WaitOne in the loop passes at once.
            _semaphore.Release(1);
            while (true)
            {
                //获取系统对网站的访问权限
                _semaphore.WaitOne();
                //获取列表中的下一个需要导入的房源
                if (ImportData.TryImportNext())
                {
                    try
                    {
                        // Everything up to the hand-off sits in the try, so a failed download,
                        // parse or invoke still ends the item through ImportItemOver(null) and the
                        // loop is not left waiting on the semaphore.
                        ImportItemDataBeginHandler(ImportData.CurrImportItem);
                        string html = string.Empty;
                        //获取网页源代码
                        using (HttpClient http = new HttpClient(null, Encoding))
                        {
                            html = http.DownloadString(ImportData.CurrImportItem.ViewData.Url);
                        }
                        //解析网页源代码并且获取对象
                        HouseData houseData = GetCurrentHouseData(ImportData.CurrImportItem.ViewData.Url, html);
                        //开始导入图片，导入成功后保存数据到数据库中。
                        DownloadImgAndSaveDBHandlerControl.Invoke(
                               new Action<HouseData, string, Action<HouseData>>(DownloadImgAndSaveDBHandler),
                            houseData, WebsiteKey, new Action<HouseData>(ImportItemOver));
                    }
                    catch (Exception ex)
                    {
                        RemindLogManager.Error("Import error", ex);
                        // A null result reports the item as failed and frees the slot for the next
                        // one.
                        ImportItemOver(null);
                    }
                }
                else
                {
                    // TryImportNext returning false means the queue is exhausted; the loop ends
                    // and ImportOverHandler fires once.
                    break;
                }
            }
            ImportOverHandler();
        }

        /// <summary>
        /// Completion callback for the current item: it stores the result, reports success as a
        /// non-null result, and releases the slot that Import's next WaitOne is blocked on.
        /// </summary>
        public void ImportItemOver(HouseData houseData)
        {
            ImportData.CurrImportItem.HouseData = houseData;
            ImportItemDataEndHandler(houseData != null, ImportData.CurrImportItem);
            //释放资源，允许线程运行
            _semaphore.Release();
        }
        #endregion
    }
}
