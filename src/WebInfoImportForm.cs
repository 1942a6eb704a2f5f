/*
 * Drives a Windows Forms dialog that signs in to a chosen listing portal, pulls that account's
 * rent and sell listings into two checkbox grids, and imports the checked ones. Run fills the site
 * and account combos. The confirm button then builds an import object through ImportCreateManager
 * and runs Start on a thread from PostThreadManager; the login result, an optional image-code
 * round trip, listing rows and per-item import progress all come back through callbacks. Those
 * callbacks may run off the UI thread, so each grid or label change goes through Invoke. The
 * import button hands the checked rows to that same import object and runs its Import on a new
 * thread. Whether the dialog counts as busy is read only from whether the confirm button is
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using HouseClient.WebInfoExtracter;

namespace HouseClient.WebInfoImport
{
    public partial class WebInfoImportForm : Form
    {
        /// <summary>
        /// These three handlers are copied onto the import's HousePost in Login, so they must be
        /// set before the confirm button is clicked to take effect.
        /// </summary>
        public GetProxyUrl GetProxyUrlHandler = null;
        public GetCurrentProxy GetCurrentProxyHanlder = null;
        public GetCurrentProxyDocument GetCurrentProxyDocumentHandler = null;

        /// <summary>
        /// Holds the thread running Start or the import, so a later import or closing the form can
        /// abort it.
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// The portal entry matching the selected site key; only its SiteUsers list is used, to
        /// fill the account combo.
        /// </summary>
        private PostWebSite _webSite;

        /// <summary>
        /// Created per run by LoadImport; Login, LoadViewList, the import button, the search boxes
        /// and the progress callbacks all read it, so it must exist before any of them runs.
        /// </summary>
        private WebInfoImportBase _import;

        /// <summary>
        /// Set when the portal asks for an image code and read by SubmitImageCode and
        /// InputImageCodeProc, which use its HousePost and not _import's.
        /// </summary>
        private InputImageCodeArgs _inputImageCodeArgs;

        /// <summary>
        /// The confirm button is disabled from SetControlsForStart until SetControlsForOver, and
        /// SetControlsForLoadViewDataOver keeps it disabled, so this is true from login through
        /// listing and import until ImportOver or a failed login.
        /// </summary>
        bool IsRunning { get { return (! but_Selected.Enabled); } }

        /// <summary>
        /// 初始化构造函数
        /// </summary>
        public WebInfoImportForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 默认网站的Key
        /// </summary>

        public string DefaultWebsiteKey;

        /// <summary>
        /// 运行程序
        /// </summary>
        public void Run()
        {
            // Errors from loading are logged and not rethrown, so the form can still be shown with
            // whatever loaded.
            try
            {
                LoadData();
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("Run", ex);
            }  
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            try
            {
                // The controls are set first, so that LoadWebsite's message for a city with no
                // portal is the one left shown. LoadWebsite must fill the combo before
                // LoadDefaultWebsite searches it. LoadUser then uses whichever site ended up
                // selected.
                this.SetControlsForInit();
                this.LoadWebsite();
                this.LoadDefaultWebsite();
                this.LoadUser();
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("LoadData", ex);
            }   
        }

        /// <summary>
        /// 加载网站
        /// </summary>
        private void LoadWebsite()
        {
            try
            {
                // With no supported sites, one placeholder entry is bound so the combo is never
                // empty and the message tells the user why.
                if (WebInfoImportGlobal.WebsiteList.Count == 0)
                {
                    this.Lab_Msg.Text = "您所在地区没有支持可导入房源的网站";
                    List<ImportWebsite> newWebsiteList = new List<ImportWebsite>();
                    newWebsiteList.Add(new ImportWebsite("null", "您所在地区不支持"));
                    // DataSource is set to null before each rebind so the combo drops its old
                    // binding and takes up the new list.
                    this.comBox_Websites.DataSource = null;
                    this.comBox_Websites.DataSource = newWebsiteList;
                    this.comBox_Websites.SelectedIndex = 0;
                }
                else
                {
                    this.comBox_Websites.DataSource = null;
                    this.comBox_Websites.DataSource = WebInfoImportGlobal.WebsiteList;
                    this.comBox_Websites.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("LoadWebsite", ex);
            }
        }

        /// <summary>
        /// 加载网站
        /// </summary>
        private void LoadDefaultWebsite()
        {
            try
            {
                // A linear search for the first entry whose Key equals DefaultWebsiteKey; with no
                // match the index 0 set by LoadWebsite is kept, and any exception is swallowed.
                int selIndex = -1;
                for (int i = 0; i < this.comBox_Websites.Items.Count; i++)
                {
                    ImportWebsite itemSite = (ImportWebsite)this.comBox_Websites.Items[i];
                    if (FFHelper.EqualsString(itemSite.Key, this.DefaultWebsiteKey))
                    {
                        selIndex = i;
                        break;
                    }
                }
                if (selIndex >= 0)
                {
                    this.comBox_Websites.SelectedIndex = selIndex;
                }
            }
            catch { }
        }

        /// <summary>
        /// 加载用户
        /// </summary>
        private void LoadUser()
        {
            try
            {
                // Matches on SiteKeyName against the selected site's Key; with no selection the
                // key is an empty string.
                this._webSite = PostWebSiteManager.Instance.WebSiteList.Find(
                      (ws) => { return ws.SiteKeyName == this.GetSelectWebsiteKey(); }
                    );
                // Cleared first, so a portal with no bound accounts never keeps the previous
                // portal's accounts.
                this.comBox_Users.DataSource = null;
                if (_webSite != null && _webSite.SiteUsers != null)
                {
                    this.comBox_Users.DataSource = _webSite.SiteUsers;
                    // Index 0 is selected only when the list has items, since setting it on an
                    // empty combo would throw.
                    if (this.comBox_Users.Items.Count > 0)
                    {
                        this.comBox_Users.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("LoadUser", ex);
            }
        }

        /// <summary>
        /// 加载导入类
        /// </summary>
        private void LoadImport()
        {
            try
            {
                // The event handlers are wired here, before the worker starts, so no list or
                // import callback is raised without a receiver.
                _import = ImportCreateManager.Create(GetSelectWebsiteKey());
                _import.GetNewViewDataHandler = GetNewViewData;
                _import.LoadViewDataOverHandler = LoadViewDataOver;
                _import.ImportItemDataBeginHandler = GetHouseDataBegin;
                _import.ImportItemDataEndHandler = GetHouseDataEnd;
                _import.ImportOverHandler = ImportOver;
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("LoadImport", ex);
                // The caller then starts no worker.
                throw;
            }
        }

        /// <summary>
        /// 开始
        /// </summary>
        private void Start()
        {
            try
            {
                // The callback decides the next step: a successful login goes straight to loading
                // the listing, a failed one shows the portal's message with line breaks removed,
                // or a default text when it is empty.
                Login((isLogin, msg) =>
                {
                    if (isLogin)
                    {
                        LoadViewList();
                    }
                    else
                    {
                        ShowMsg(string.IsNullOrEmpty(msg) ? "验证失败" : FFHelper.ClearStrings(msg, "\r\n", "\r", "\n"));
                        // The portal and account can be chosen again for another try.
                        this.SetControlsForOver();
                    }
                });

            }
            catch (Exception ex)
            {
                RemindLogManager.Error("Start", ex);
            }
        }

        private void Login(Action<bool, string> callback)
        {
            try
            {
                // InvokeControl is set to this form so HousePost can reach the UI thread;
                // GetSelectedUser needs _import already created because it reads
                // _import.WebsiteKey.
                this.ShowMsg("正在登陆,请稍等...");
                this._import.HousePost.InvokeControl = this;
                this._import.HousePost.CurrentSiteUser = GetSelectedUser();
                this._import.HousePost.UserInputImageCode = new InputImageCode(SiteInputImageCodeProc);
                this._import.HousePost.GetCurrentProxyHanlder = GetCurrentProxyHanlder;
                this._import.HousePost.GetProxyUrlHandler = GetProxyUrlHandler;
                this._import.HousePost.GetCurrentProxyDocumentHandler = GetCurrentProxyDocumentHandler;
                // The callback is wrapped so an exception inside Start's continuation is logged
                // and shown instead of escaping into HousePost.
                this._import.HousePost.Login(
                     _import.HousePost.CurrentSiteUser.UserName,
                     _import.HousePost.CurrentSiteUser.Password,
                     (isLogin, msg) =>
                     {
                         try
                         {
                             callback(isLogin, msg);
                         }
                         catch (Exception ex)
                         {
                             this.SetControlsForError();
                             RemindLogManager.Error("CheckWebSiteAccout error", ex);
                         }
                     }
                );
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("CheckWebSiteAccout", ex);
            }
        }

        /// <summary>
        /// Called by HousePost when the portal wants an image code; Invoke moves the work to the UI
        /// thread, where the args are kept for the submit step.
        /// </summary>
        private void SiteInputImageCodeProc(InputImageCodeArgs args)
        {
            try
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    this._inputImageCodeArgs = args;
                    this.Panel_ImageCode.Visible = true;
                    // The code panel sits at y 533 and is 96 px tall, ending at 629, so the form
                    // grows from 550 to 660 to show it; 550 leaves it outside the client area.
                    this.Height = 660;
                    this.Pic_ImageCode.Image = args.Img;
                    this.Txt_ImageCode.Text = string.Empty;
                    this.But_Submit.Enabled = true;
                }));
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("SiteInputImageCodeProc", ex);
            }
        }

        private void SubmitImageCode()
        {
            try
            {
                // The reply goes to the HousePost carried in the args; its callback may arrive on
                // another thread, so the result is handed to InputImageCodeProc through Invoke.
                IHousePost housePost = this._inputImageCodeArgs.HousePost;
                housePost.InputImageCodeCallback(this.Txt_ImageCode.Text, (result, msg) =>
                {
                    try
                    {
                        this.Invoke(new Action<bool, string>(InputImageCodeProc), result, msg);
                    }
                    catch (Exception ex)
                    {
                        this.SetControlsForError();
                        RemindLogManager.Error("SubmitImageCode", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("SubmitImageCode", ex);
            }
        }

        private void InputImageCodeProc(bool result, string msg)
        {
            try
            {
                // On success the listing load starts and the form shrinks back; on failure a fresh
                // image is fetched and Submit, disabled when clicked, is enabled again for another
                // try.
                if (result)
                {
                    this.LoadViewList();
                    this.Panel_ImageCode.Visible = false;
                    this.Height = 550;
                }
                else
                {
                    ShowMsg(string.IsNullOrEmpty(msg) ? "图验不正确" : msg);
                    this.Pic_ImageCode.Image = _inputImageCodeArgs.HousePost.ReGetImageCode();
                    this.But_Submit.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("InputImageCodeProc", ex);
            }
        }

        /// <summary>
        /// 加载房源列表
        /// </summary>
        private void LoadViewList()
        {
            try
            {
                // Reached from the worker after login or from the UI thread after an image code is
                // accepted; ShowMsg uses Invoke, so either thread works.
                ShowMsg("登陆成功,正在为您显示房源列表,请稍等...");
                _import.LoadViewList();
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("LoadViewList", ex);
            }
        }

        /// <summary>
        /// 取得新的房源数据
        /// </summary>
        private void GetNewViewData(ImportDataItem item)
        {
            try
            {
                // Raised once per listing found; the counts come from ImportData's lists, e.g.
                // "出租:3 出售:2" after three rent and two sell items.
                this.ShowMsg(string.Format("正在为您显示房源列表( 出租:{0} 出售:{1} ) 请稍等...",
                     _import.ImportData.RentList.Count,
                     _import.ImportData.SellList.Count));
                this.AddDataGridView(item);
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("GetNewViewData", ex);
            }
        }

        /// <summary>
        /// 添加DataGridView
        /// </summary>
        /// <param name="item"></param>
        private void AddDataGridView(ImportDataItem item)
        {
            try
            {
                DataGridView dgv = null;
                // Any type other than Rent goes to the sell grid.
                if (item.ViewData.Type == HouseDataType.Rent)
                {
                    dgv = this.dgv_Rent;
                }
                else
                {
                    dgv = this.dgv_Sell;
                }
                // Invoke runs synchronously, so this works from the list thread and from
                // SetSearchResult on the UI thread alike.
                this.Invoke(new MethodInvoker(() =>
                {
                    int index = dgv.Rows.Add();
                    DataGridViewRow dgvRow = dgv.Rows[index];
                    // Cell names are built from the enum name, so Rent gives
                    // "dgv_Rent_Col_ChkBox", matching the designer's column names; new rows start
                    // checked.
                    dgvRow.Cells[string.Format("dgv_{0}_Col_ChkBox", item.ViewData.Type)].Value = true;
                    dgvRow.Cells[string.Format("dgv_{0}_Col_Info", item.ViewData.Type)].Value = item.ViewData.SimpleInfo;
                    // The Tag carries the item so GetSelectViewData and OpenHouseDataInIE can get
                    // it back from the row.
                    dgvRow.Tag = item;
                }));
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("AddDataGridView", ex);
            }
        }

        /// <summary>
        /// 取得房源数据列表完成
        /// </summary>
        private void LoadViewDataOver()
        {
            try
            {
                this.ShowMsg(string.Format("加载完成( 出租:{0} 出售:{1} ),请选择您要导入的房源后点击[导入]",
                     _import.ImportData.RentList.Count,
                     _import.ImportData.SellList.Count));
                // This keeps the confirm button disabled, so IsRunning stays true and closing
                // still asks for confirmation, while enabling the import button.
                this.SetControlsForLoadViewDataOver();
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("LoadViewDataOver", ex);
            }
        }

        /// <summary>
        /// 加载选择的房源信息
        /// </summary>
        /// <param name="list"></param>
        private void LoadSelectedViewData(List<ImportDataItem> list)
        {
            try
            {
                // Invoke waits for each row to be added before the loop continues, so every
                // delegate sees its own item.
                foreach (ImportDataItem item in list)
                {

                    MethodInvoker method = new MethodInvoker(() =>
                    {
                        int index = this.dgv_Selected.Rows.Add();
                        DataGridViewRow dgvRow = this.dgv_Selected.Rows[index];
                        dgvRow.Cells["dgv_Selected_Col_Id"].Value = item.ViewData.Id;
                        dgvRow.Cells["dgv_Selected_Col_Type"].Value = (item.ViewData.Type == HouseDataType.Rent) ? "出租" : "出售";
                        dgvRow.Cells["dgv_Selected_Col_Info"].Value = item.ViewData.SimpleInfo;
                        // The hidden Id column added here is how the begin and end callbacks find
                        // the row for an item.
                        dgvRow.Cells["dgv_Selected_Col_Result"].Value = "等待中...";
                        dgvRow.Tag = item;
                    });
                    this.Invoke(method);
                }
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("LoadSelectedViewData", ex);
            }
        }

        /// <summary>
        /// 开始导入单条信息
        /// </summary>
        /// <param name="item"></param>
        private void GetHouseDataBegin(ImportDataItem item)
        {
            try
            {
                // Raised on the import thread, so the grid is changed on the UI thread.
                this.Invoke(new MethodInvoker(() =>
                {
                    foreach (DataGridViewRow dgvRow in this.dgv_Selected.Rows)
                    {
                        // Rows are matched by the Id string; the loop stops at the first match, so
                        // with duplicate ids only the first row is updated.
                        if (dgvRow.Cells["dgv_Selected_Col_Id"].Value.ToString() == item.ViewData.Id)
                        {
                            dgvRow.Cells["dgv_Selected_Col_Result"].Value = "正在导入";
                            break;
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("GetHouseDataBegin", ex);
            }
        }

        /// <summary>
        /// 完成导入单条信息
        /// </summary>
        private void GetHouseDataEnd(bool success, ImportDataItem item)
        {
            try
            {
                // The progress text shows ImportOverCount over ImportAllCount, e.g. 3/10 after
                // three of ten items.
                this.ShowMsg(string.Format("已完成 {0}/{1} . 导入过程较慢,请耐心等待...",
                   _import.ImportData.ImportOverCount,
                   _import.ImportData.ImportAllCount));
                // Raised on the import thread when an item fails, so the grid is changed on the UI
                // thread.
                this.Invoke(new MethodInvoker(() =>
                {
                    foreach (DataGridViewRow dgvRow in this.dgv_Selected.Rows)
                    {
                        if (dgvRow.Cells["dgv_Selected_Col_Id"].Value.ToString() == item.ViewData.Id)
                        {
                            if (success)
                            {
                                dgvRow.Cells["dgv_Selected_Col_Result"].Style.ForeColor = Color.Green;
                                dgvRow.Cells["dgv_Selected_Col_Result"].Value = "已导入";
                            }
                            else
                            {
                                dgvRow.Cells["dgv_Selected_Col_Result"].Style.ForeColor = Color.Red;
                                dgvRow.Cells["dgv_Selected_Col_Result"].Value = "导入失败";
                            }
                            break;
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("GetHouseDataEnd", ex);
            }
        }

        /// <summary>
        /// 完成导入
        /// </summary>
        private void ImportOver()
        {
            try
            {
                // SetControlsForOver re-enables the site, account and confirm controls, so
                // IsRunning turns false and another run can begin.
                this.ShowMsg("导入完成. 点击 [关闭] 关闭当前窗口. 您也可以继续导入房源");
                this.SetControlsForOver();
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("GetHouseDataEnd", ex);
            }
        }

        /// <summary>
        /// 关闭语句
        /// </summary>
        private void but_Close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 点击确定
        /// </summary>
        private void but_Selected_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty account combo means the portal has no bound accounts, so no run is
                // started.
                if (this.comBox_Users.Items.Count < 1)
                {
                    MessageBox.Show("[" + this.GetSelectWebsiteName() + "]" + "没有绑定端口,请先绑定端口.");
                    return;
                }
                // Controls are locked before LoadImport; if it throws, the catch below unlocks
                // them with SetControlsForOver and shows the error text.
                this.SetControlsForStart();
                this.LoadImport();
                // Start runs on the handed-out thread, which is kept in _thread for later abort.
                _thread = PostThreadManager.Instace.GetUseThread(new Action(Start), null);
            }
            catch (Exception ex)
            {
                this.SetControlsForOver();
                this.SetControlsForError();
                RemindLogManager.Error("but_Selected_Click", ex);
            }
        }

        /// <summary>
        /// 点击取消
        /// </summary>
        private void but_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 点击导入
        /// </summary>
        private void but_Import_Click(object sender, EventArgs e)
        {
            try
            {
                // Checked rent items are added before sell items, so dgv_Selected lists them in
                // that order.
                List<ImportDataItem> list = new List<ImportDataItem>();
                List<ImportDataItem> rentList = this.GetSelectViewData(HouseDataType.Rent, this.dgv_Rent);
                List<ImportDataItem> sellList = this.GetSelectViewData(HouseDataType.Sell, this.dgv_Sell);
                foreach (ImportDataItem item in rentList)
                {
                    list.Add(item);
                }
                foreach (ImportDataItem item in sellList)
                {
                    list.Add(item);
                }
                if (list.Count == 0)
                {
                    MessageBox.Show("您没有选择要导入的房源，请先选择要导入的房源.");
                    return;
                }
                if (DialogResult.OK == MessageBox.Show(
                    "您选择了:    " +
                    rentList.Count + "条出租房源  " + sellList.Count + "条出售房源" + "\r\n" +
                    "\r\n\r\n" + "点击 [确定] 开始导入" + "\r\n" + "点击 [取消] 重新选择", "确认导入", MessageBoxButtons.OKCancel))
                {
                    // The import button is disabled to prevent a second start, and the results
                    // grid replaces the tab control in the same spot; SetControlsForInit put it
                    // there.
                    this.but_Import.Enabled = false;
                    this.tabControl.Visible = false;
                    this.dgv_Selected.Rows.Clear();
                    this.dgv_Selected.Visible = true;
                    this.LoadSelectedViewData(list);
                    this.ShowMsg("正在导入,请耐心等待...");
                    // SelectList must be set before Import starts, since Import is given no other
                    // input.
                    _import.ImportData.SelectList = list;
                    // Any earlier thread, such as the one that ran login and listing, is aborted
                    // before the import thread starts; abort errors are ignored.
                    if (_thread != null)
                    {
                        try
                        {
                            this._thread.Abort();
                            this._thread = null;
                        }
                        catch { }
                    }
                    _thread = PostThreadManager.Instace.GetUseThread(new Action(_import.Import), null);
                }
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("but_Import_Click", ex);
            }
        }

        private void But_Submit_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty code is rejected here, before Submit is disabled, so the user can
                // retype without the button locking.
                if (string.IsNullOrEmpty(this.Txt_ImageCode.Text))
                {
                    ShowMsg("请输入验证码");
                    this.Txt_ImageCode.Select();
                    return;
                }
                this.But_Submit.Enabled = false;
                this.SubmitImageCode();
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("But_Submit_Click", ex);
            }
        }

        private void but_Rent_SelectAll_Click(object sender, EventArgs e)
        {
            try
            {
                this.SelectAll(HouseDataType.Rent, true);
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("but_Rent_SelectAll_Click", ex);
            }
        }

        private void but_Sell_SelectAll_Click(object sender, EventArgs e)
        {
            try
            {
                this.SelectAll(HouseDataType.Sell, true);
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("but_Sell_SelectAll_Click", ex);
            }
        }

        private void but_Rent_SelectAllCancel_Click(object sender, EventArgs e)
        {
            try
            {
                this.SelectAll(HouseDataType.Rent, false);
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("but_Rent_SelectAllCancel_Click", ex);
            }
        }

        private void but_Sell_SelectAllCancel_Click(object sender, EventArgs e)
        {
            try
            {
                this.SelectAll(HouseDataType.Sell, false);
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("but_Sell_SelectAllCancel_Click", ex);
            }
        }


        private void dgv_Rent_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                this.OpenHouseDataInIE(HouseDataType.Rent, sender as DataGridView, e);
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("dgv_Rent_CellContentClick", ex);
            }
        }

        private void dgv_Sell_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                this.OpenHouseDataInIE(HouseDataType.Sell, sender as DataGridView, e);
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("dgv_Sell_CellContentClick", ex);
            }
        }

        private void dgv_Selected_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Only clicks in the link column open a page; clicks elsewhere, such as the status
                // column, do nothing.
                string colName = this.dgv_Selected.Columns[e.ColumnIndex].Name;
                if (colName == "dgv_Selected_Col_Info")
                {
                    ImportDataItem item = this.dgv_Selected.Rows[e.RowIndex].Tag as ImportDataItem;
                    Process.Start("iexplore.exe", QuoteUrl(item.ViewData.Url));
                }
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("dgv_Selected_CellContentClick", ex);
            }
        }

        private void WebInfoImportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Both the cancel and close buttons end up here through Close; while busy the user
                // must confirm, and choosing Cancel keeps the form open.
                if (this.IsRunning)
                {
                    if (DialogResult.OK == MessageBox.Show("您确定要取消吗?", "确认取消", MessageBoxButtons.OKCancel))
                    {
                        if (_thread != null)
                        {
                            _thread.Abort();
                        }
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    // When idle the last thread, if any, is still aborted so it does not outlive
                    // the form.
                    if (_thread != null)
                    {
                        _thread.Abort();
                    }
                }


            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("but_Cancel_Click", ex);
            }
        }

        private void txtBox_RentKeyword_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // The grid is emptied and refilled with the matches, so every shown row is checked
                // again and earlier unchecking is lost.
                this.dgv_Rent.Rows.Clear();
                this.SetSearchResult(HouseDataType.Rent, this.txtBox_RentKeyword.Text);
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("txtBox_RentKeyword_TextChanged", ex);
            }
        }

        private void txtBox_SellKeyword_TextChanged(object sender, EventArgs e)
        {
            try
            {
                this.dgv_Sell.Rows.Clear();
                this.SetSearchResult(HouseDataType.Sell, this.txtBox_SellKeyword.Text);
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("txtBox_SellKeyword_TextChanged", ex);
            }
        }

        private void comBox_Websites_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Each site change reloads the account list for that site.
                this.LoadUser();
            }
            catch (Exception ex)
            {
                this.SetControlsForError();
                RemindLogManager.Error("comBox_Websites_SelectedIndexChanged", ex);
            }
        }

        #region Tools

        /// <summary>
        /// 获取所选网站的KEY
        /// </summary>
        /// <returns></returns>
        private string GetSelectWebsiteKey()
        {
            // Returns an empty string when nothing is selected or the item is not an
            // ImportWebsite.
            ImportWebsite website = this.comBox_Websites.SelectedItem as ImportWebsite;
            if (website != null)
            {
                return website.Key;
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取所选网站名称
        /// </summary>
        /// <returns></returns>
        private string GetSelectWebsiteName()
        {
            ImportWebsite website = this.comBox_Websites.SelectedItem as ImportWebsite;
            if (website != null)
            {
                return website.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取选择的帐号
        /// </summary>
        /// <returns></returns>
        private SiteUserInfo GetSelectedUser()
        {
            PostWebSiteUser wsu = null;
            // The combo is read through Invoke because Login runs on the worker thread.
            this.Invoke(new MethodInvoker(
                () => { wsu = this.comBox_Users.SelectedItem as PostWebSiteUser; }
                ));
            SiteUserInfo siteUserInfo = new SiteUserInfo()
            {
                SiteName = _import.WebsiteKey,
                UserName = wsu.UserName,
                Password = wsu.Password,
            };
            return siteUserInfo;
        }

        /// <summary>
        /// 设置控件为初始状态
        /// </summary>
        private void SetControlsForInit()
        {
            // Controls are touched directly without Invoke, so Run must be called on the UI
            // thread.
            this.Lab_Msg.Text = "选择账号后点击[确定]开始导入房源.";
            this.comBox_Websites.Enabled = true;
            this.comBox_Users.Enabled = true;
            this.but_Selected.Enabled = true;
            this.but_Import.Enabled = false;
            this.but_Cancel.Enabled = false;
            this.but_Close.Visible = false;
            this.Panel_ImageCode.Visible = false;
            this.Height = 550;
            this.Pic_ImageCode.Image = null;
            this.Txt_ImageCode.Text = string.Empty;
            this.tabControl.Visible = true;
            this.dgv_Selected.Visible = false;
            // The results grid is placed where the tab control is, so the two can be swapped by
            // visibility alone.
            this.dgv_Selected.Location = new Point(tabControl.Location.X, tabControl.Location.Y);

            HouseHelper.SetDoubleBuffered(this.dgv_Rent, true);
            HouseHelper.SetDoubleBuffered(this.dgv_Sell, true);
            HouseHelper.SetDoubleBuffered(this.dgv_Selected, true);
        }

        private void SetControlsForError()
        {
            // Only the status text changes; control states are left as they were.
            ShowMsg("操做失败,请联系客服.");
        }

        /// <summary>
        /// 设置控件为开始状态
        /// </summary>
        private void SetControlsForStart()
        {
            try
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    this.comBox_Websites.Enabled = false;
                    this.comBox_Users.Enabled = false;
                    this.but_Selected.Enabled = false;
                    this.but_Import.Enabled = false;
                    this.but_Cancel.Enabled = true;
                    this.but_Close.Visible = false;
                    // Both listing grids are cleared so a new login starts from empty lists.
                    this.dgv_Rent.Rows.Clear();
                    this.dgv_Sell.Rows.Clear();
                    this.tabControl.Visible = true;
                    this.dgv_Selected.Visible = false;
                    this.Panel_ImageCode.Visible = false;
                    this.Height = 550;
                    this.Pic_ImageCode.Image = null;
                    this.Txt_ImageCode.Text = string.Empty;
                }
                ));
            }
            catch { }
        }

        /// <summary>
        /// 设置控件为完成状态
        /// </summary>
        private void SetControlsForOver()
        {
            try
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    this.comBox_Websites.Enabled = true;
                    this.comBox_Users.Enabled = true;
                    this.but_Selected.Enabled = true;
                    this.but_Import.Enabled = false;
                    // Cancel stays enabled and Close is shown, so the user can leave or pick
                    // another site or account for a new run.
                    this.but_Cancel.Enabled = true;
                    this.but_Close.Visible = true;
                    this.Panel_ImageCode.Visible = false;
                    this.Height = 550;
                    this.Pic_ImageCode.Image = null;
                    this.Txt_ImageCode.Text = string.Empty;
                }
                ));
            }
            catch { }
        }

        /// <summary>
        /// 设置控件为完成导入状态
        /// </summary>
        private void SetControlsForLoadViewDataOver()
        {
            try
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    this.but_Selected.Enabled = false;
                    this.but_Import.Enabled = true;
                }
                ));
            }
            catch { }
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="msg"></param>
        private void ShowMsg(string msg)
        {
            try
            {
                // Invoke lets any thread set the label; any exception is swallowed, so the status
                // text is best effort.
                this.Invoke(new MethodInvoker(() =>
                {
                    this.Lab_Msg.Text = msg;
                }
                ));
            }
            catch { }
        }

        /// <summary>
        /// 全选 或取消 房源
        /// </summary>
        /// <param name="type"></param>
        /// <param name="selected"></param>
        private void SelectAll(HouseDataType type, bool selected)
        {
            DataGridView dgView = null;
            if (type == HouseDataType.Rent)
            {
                dgView = this.dgv_Rent;
            }
            else
            {
                dgView = this.dgv_Sell;
            }

            foreach (DataGridViewRow dgvRow in dgView.Rows)
            {
                // Columns are found by the same name pattern as in AddDataGridView, e.g.
                // "dgv_Sell_Col_ChkBox" for Sell; cells that are not checkbox cells are skipped.
                DataGridViewCheckBoxCell chkBox = dgvRow.Cells[string.Format("dgv_{0}_Col_ChkBox", type)] as DataGridViewCheckBoxCell;
                if (chkBox != null)
                {
                    chkBox.Value = selected;
                }
            }
        }

        private void OpenHouseDataInIE(HouseDataType type, DataGridView dgv, DataGridViewCellEventArgs e)
        {
            try
            {
                string colName = dgv.Columns[e.ColumnIndex].Name;
                // The column name is compared with the type's Info column, so only link clicks
                // open a browser, and the row's Tag supplies the URL.
                if (colName == string.Format("dgv_{0}_Col_Info", type))
                {
                    ImportDataItem item = dgv.Rows[e.RowIndex].Tag as ImportDataItem;
                    Process.Start("iexplore.exe", QuoteUrl(item.ViewData.Url));
                }
            }
            catch (Exception ex) { RemindLogManager.Error(ex.ToString()); }
        }

        /// <summary>
        /// 将网址作为单个命令行参数
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string QuoteUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            // Wrapping in quotes keeps a URL with spaces as one argument, and inner quotes become
            // %22 so they cannot end it early; e.g. a"b becomes "a%22b". Null or empty is returned
            // as is.
            return "\"" + url.Replace("\"", "%22") + "\"";
        }

        private List<ImportDataItem> GetSelectViewData(HouseDataType type, DataGridView dgv)
        {
            List<ImportDataItem> list = new List<ImportDataItem>();
            foreach (DataGridViewRow dgvRow in dgv.Rows)
            {
                DataGridViewCheckBoxCell chkBox = dgvRow.Cells[string.Format("dgv_{0}_Col_ChkBox", type)] as DataGridViewCheckBoxCell;
                if (chkBox != null)
                {
                    // The cell value is parsed from its string form, "True" or "False", and only
                    // rows that parse to true are returned.
                    bool value = bool.Parse(chkBox.Value.ToString());
                    if (value)
                    {
                        list.Add(dgvRow.Tag as ImportDataItem);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 根据关键字显示房源列表
        /// </summary>
        /// <param name="type"></param>
        /// <param name="keyword"></param>
        private void SetSearchResult(HouseDataType type, string keyword)
        {
            // The import's ImportData does the keyword matching; each match is re-added through
            // AddDataGridView, which picks the grid from the item's own type.
            List<ImportDataItem> list = _import.ImportData.GetViewDataList(type, keyword);
            foreach (ImportDataItem item in list)
            {
                this.AddDataGridView(item);
            }
        }
        #endregion




    }
}
