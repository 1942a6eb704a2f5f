using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HouseClient.WebInfoImport;
using HouseCommon;
using Xunit;

namespace WebInfoImport.Tests
{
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
            return (T)typeof(WebInfoImportForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        static string[] Items(ComboBox box)
        {
            return box.Items.Cast<object>().Select((item) => item.ToString()).ToArray();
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
            Assert.Equal(new[] { "安居客", "搜房帮", "新浪乐居", "58网邻通", "58经纪人", "赶集推广", "赶集经纪人" }, Items(websites));
            Assert.Equal("搜房帮", websites.SelectedItem.ToString());
            Assert.Equal(new[] { "sf_agent" }, Items(Get<ComboBox>(form, "comBox_Users")));

            websites.SelectedIndex = 0;
            Assert.Equal(new[] { "ajk_agent" }, Items(Get<ComboBox>(form, "comBox_Users")));
        }

        [Fact]
        public void CityWithNoPortalShowsThePlaceholder()
        {
            Portal.Window.Invoke(new MethodInvoker(ShowsThePlaceholder));
        }

        static void ShowsThePlaceholder()
        {
            WebInfoImportForm form = Open("北京", "soufun");
            Assert.Equal("您所在地区没有支持可导入房源的网站", Get<Label>(form, "Lab_Msg").Text);
            Assert.Equal(new[] { "您所在地区不支持" }, Items(Get<ComboBox>(form, "comBox_Websites")));
        }
    }
}
