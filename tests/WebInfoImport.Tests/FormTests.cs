using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoImport;
using HouseCommon;
using Xunit;

namespace WebInfoImport.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, so these tests never overlap on
    /// the global user or the shared portal list that they change.
    /// </summary>
    [Collection("Shared portal state")]
    public class FormTests
    {
        /// <summary>
        /// Opens the window as the start does, for a user in the city; the portal list is built
        /// anew for that city.
        /// </summary>
        static WebInfoImportForm Open(string city, string defaultWebsiteKey)
        {
            HouseUser user = HouseGlobal.CurrentUser;
            // WebInfoImportGlobal's static initializer is rerun while this user is current, so the
            // list it builds is for that city; the previous user is put back right after.
            HouseGlobal.CurrentUser = new HouseUser() { City = city };
            typeof(WebInfoImportGlobal).TypeInitializer.Invoke(null, null);
            HouseGlobal.CurrentUser = user;
            WebInfoImportForm form = new WebInfoImportForm();
            form.DefaultWebsiteKey = defaultWebsiteKey;
            form.Run();
            return form;
        }

        static T Get<T>(WebInfoImportForm form, string name)
        {
            // A wrong field name makes GetField return null and GetValue throw; a field of another
            // type fails the cast.
            return (T)typeof(WebInfoImportForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        static string[] Items(ComboBox box)
        {
            return box.Items.Cast<object>().Select((item) => item.ToString()).ToArray();
        }

        /// <summary>
        /// Opens and shows the window for the portal, as the start does, and clicks [确定] once
        /// the form has been prepared.
        /// </summary>
        static WebInfoImportForm Confirm(string key, Action<WebInfoImportForm> prepare)
        {
            // Only evaluating Portal.Server matters here; the string is discarded.
            Portal.Server.ToString();
            WebInfoImportForm form = null;
            // The form is made, shown and clicked on the window thread, so its controls belong to
            // that thread; callers wait for the outcome with Until.
            Portal.Window.Invoke(new MethodInvoker(() =>
            {
                form = Open("扬州", key);
                form.Show();
                prepare(form);
                Get<Button>(form, "but_Selected").PerformClick();
            }));
            return form;
        }

        /// <summary>
        /// Waits up to half a minute for the condition, read on the window thread.
        /// </summary>
        static bool Until(Func<bool> condition)
        {
            // 300 tries 100 ms apart give the half minute; the condition goes through Invoke so it
            // reads controls on their own thread, and the object Invoke returns is unboxed to
            // bool.
            for (int i = 0; i < 300; i++)
            {
                if ((bool)Portal.Window.Invoke(condition))
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void WindowListsTheCitysPortalsSelectsTheDefaultAndShowsItsAccounts()
        {
            Portal.Window.Invoke(new MethodInvoker(ListsTheCitysPortals));
        }

        static void ListsTheCitysPortals()
        {
            WebInfoImportForm form = Open("扬州", "soufun");
            ComboBox websites = Get<ComboBox>(form, "comBox_Websites");
            // The seven portals for 扬州 in list order; the default key soufun selects 搜房帮 and fills
            // the accounts with its one user.
            Assert.Equal(new[] { "安居客", "搜房帮", "新浪乐居", "58网邻通", "58经纪人", "赶集推广", "赶集经纪人" }, Items(websites));
            Assert.Equal("搜房帮", websites.SelectedItem.ToString());
            Assert.Equal(new[] { "sf_agent" }, Items(Get<ComboBox>(form, "comBox_Users")));

            // Changing the selected portal refills the account list.
            websites.SelectedIndex = 0;
            Assert.Equal(new[] { "ajk_agent" }, Items(Get<ComboBox>(form, "comBox_Users")));

            // A portal with no line in PostWebSites.txt has no account to log in with.
            List<PostWebSite> sites = PostWebSiteManager.Instance.WebSiteList;
            PostWebSite ganjiagent = sites.Find((ws) => ws.SiteKeyName == "ganjiagent");
            sites.Remove(ganjiagent);
            try
            {
                // Index 6 is 赶集经纪人, whose entry was just taken out of the shared list; the finally
                // block puts it back for the other tests.
                websites.SelectedIndex = 6;
                Assert.Empty(Items(Get<ComboBox>(form, "comBox_Users")));
            }
            finally
            {
                sites.Add(ganjiagent);
            }
        }

        [Fact]
        public void CityWithNoPortalShowsThePlaceholder()
        {
            Portal.Window.Invoke(new MethodInvoker(ShowsThePlaceholder));
        }

        static void ShowsThePlaceholder()
        {
            // 北京 has no portal, so the window shows the message and a single placeholder item.
            WebInfoImportForm form = Open("北京", "soufun");
            Assert.Equal("您所在地区没有支持可导入房源的网站", Get<Label>(form, "Lab_Msg").Text);
            Assert.Equal(new[] { "您所在地区不支持" }, Items(Get<ComboBox>(form, "comBox_Websites")));
        }

        [Fact]
        public void FailedLoginShowsThePortalsMessageAndLetsTheUserTryAgain()
        {
            // The account list is replaced before the click, so the login sends the wrong
            // password.
            WebInfoImportForm form = Confirm("anjuke", (f) => Get<ComboBox>(f, "comBox_Users").DataSource =
                new List<PostWebSiteUser>() { new PostWebSiteUser() { UserName = "ajk_agent", Password = "wrong" } });
            Assert.True(Until(() => Get<Button>(form, "but_Selected").Enabled));
            Assert.Equal("用户名或密码错误", Get<Label>(form, "Lab_Msg").Text);
            Assert.True(Get<ComboBox>(form, "comBox_Websites").Enabled && Get<ComboBox>(form, "comBox_Users").Enabled);
            Portal.Window.Invoke(new MethodInvoker(form.Dispose));
        }

        /// <summary>
        /// The import thread reports each listing's start and failure; the listing's row shows
        /// them, with no error (a grid changed off its thread throws as it repaints).
        /// </summary>
        [Fact]
        public void ImportRowsShowWhatTheImportThreadReports()
        {
            WebInfoImportForm form = Confirm("anjuke", (f) => { });
            // [导入] being enabled means loading is done; RentList[0] needs the account to have at
            // least one rent listing.
            Assert.True(Until(() => Get<Button>(form, "but_Import").Enabled));
            WebInfoImportBase import = Get<WebInfoImportBase>(form, "_import");
            ImportDataItem item = import.ImportData.RentList[0];
            DataGridView selected = Get<DataGridView>(form, "dgv_Selected");
            // As [导入] does once the import is confirmed.
            Portal.Window.Invoke(new MethodInvoker(() =>
            {
                selected.Visible = true;
                // Fills dgv_Selected with just this item, so row 0 is its row.
                typeof(WebInfoImportForm).GetMethod("LoadSelectedViewData", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { new List<ImportDataItem>() { item } });
            }));
            DataGridViewCell result = selected.Rows[0].Cells["dgv_Selected_Col_Result"];
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log");
            // The log's length before the reports, so that only what they add is read afterwards.
            long logged = File.Exists(log) ? new FileInfo(log).Length : 0;

            import.ImportItemDataBeginHandler(item);
            // The handlers are called from the test thread, as the import thread would call them,
            // and each assertion needs the cell set before the handler returns.
            Assert.Equal("正在导入", result.Value);
            import.ImportItemDataEndHandler(false, item);
            Assert.Equal("导入失败", result.Value);
            string errors = File.Exists(log) ? Encoding.UTF8.GetString(File.ReadAllBytes(log).Skip((int)logged).ToArray()) : string.Empty;
            // Only the newly logged text is searched for GetHouseData.
            Assert.DoesNotContain("GetHouseData", errors);
            Portal.Window.Invoke(new MethodInvoker(form.Dispose));
        }
    }
}
