/*
 * Checks list loading. After logging in through Portal.LoggedIn, LoadViewList fills the importer's
 * rent and sale lists from the account's back-office pages. The tests compare those lists with the
 * listings the portal server holds for the account. Further classes cover the agent caps on
 * listings and pages, list pages that keep answering 503, and ImportData's split into rent and
 * sale and its keyword filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HouseClient;
using HouseClient.WebInfoImport;
using PortalStub;
using Xunit;

namespace WebInfoImport.Tests
{
    /// <summary>
    /// Because this class shares a collection name with LoginTests, xUnit runs the two classes one
    /// after the other rather than in parallel.
    /// </summary>
    [Collection("Shared portal state")]
    public class ListTests
    {
        /// <summary>
        /// Logs in, loads the lists and returns the importer; the listings shown must be the ones
        /// the importer collected.
        /// </summary>
        internal static WebInfoImportBase Load(string key, string user, string password)
        {
            // AgentLimitTests also calls Load, so every check made here holds for those accounts
            // too.
            WebInfoImportBase import = Portal.LoggedIn(key, user, password);
            List<ImportDataItem> shown = new List<ImportDataItem>();
            bool over = false;
            import.GetNewViewDataHandler = shown.Add;
            import.LoadViewDataOverHandler = () => over = true;
            import.LoadViewList();
            // LoadViewList runs on this thread and must have raised the over handler before it
            // returns.
            Assert.True(over);
            // Both sides are sorted by ViewData.Id, so reporting order does not matter. A
            // duplicate or missing report still makes the sequences differ.
            Assert.Equal(import.ImportData.RentList.Concat(import.ImportData.SellList).OrderBy((i) => i.ViewData.Id), shown.OrderBy((i) => i.ViewData.Id));
            return import;
        }

        /// <summary>
        /// Both lists hold exactly the account's listings of their kind, each summary naming its
        /// listing; the data's page sizes make every paging importer read more than one page.
        /// </summary>
        static void AssertListsHoldTheAccountsListings(string key, string user, string password)
        {
            WebInfoImportBase import = Load(key, user, password);
            // The expected set is every listing the server holds for this site and user.
            List<Listing> listings = Portal.Server.Listings.FindAll((l) => l.Site == key && l.User == user);
            // Anonymous pairs let a single loop apply the same checks to the rent and sale lists,
            // each keyed by the listing's type string.
            foreach (var pair in new[] { new { Type = "rent", Items = import.ImportData.RentList }, new { Type = "sell", Items = import.ImportData.SellList } })
            {
                List<Listing> expected = listings.FindAll((l) => l.Type == pair.Type);
                // Guards against an empty pass when the data has no listing of that kind.
                Assert.NotEmpty(expected);
                // Comparing the sorted detail addresses fails on a missing listing, an extra one,
                // or one filed under the wrong kind.
                Assert.Equal(expected.Select(PortalServer.DetailUrl).OrderBy((u) => u), pair.Items.Select((i) => i.ViewData.Url).OrderBy((u) => u));
                foreach (ImportDataItem item in pair.Items)
                {
                    // The listing is found by address, and its Title must appear within the
                    // summary text.
                    Assert.Contains(expected.Find((l) => PortalServer.DetailUrl(l) == item.ViewData.Url).Title, item.ViewData.SimpleInfo);
                }
            }
        }

        [Theory]
        [InlineData("anjuke", "ajk_agent", "ajk123")]
        [InlineData("soufun", "sf_agent", "sf123")]
        [InlineData("58vip", "tc_vip", "vip123")]
        [InlineData("58agent", "tc_agent", "agent123")]
        [InlineData("ganjivip", "gj_vip", "gvip123")]
        [InlineData("ganjiagent", "gj_agent", "gagent123")]
        public void ListsHoldTheAccountsRentAndSaleListings(string key, string user, string password)
        {
            AssertListsHoldTheAccountsListings(key, user, password);
        }

        [Fact]
        public void SinalejuListsAreReadThroughEachListingsViewPage()
        {
            // Same assertions as the theory above, with this key in a fact of its own.
            AssertListsHoldTheAccountsListings("sinaleju", "lj_agent", "lj123");
        }
    }

    public class AgentLimitTests
    {
        [Theory]
        [InlineData("58agent", "tc_many", 100)]
        [InlineData("58agent", "tc_pages", 22)]
        [InlineData("ganjiagent", "gj_many", 100)]
        [InlineData("ganjiagent", "gj_pages", 22)]
        public void ReadingStopsAtAHundredListingsOrElevenPages(string key, string user, int count)
        {
            // The password follows from the account suffix. "_many" accounts expect the
            // 100-listing cap, and "_pages" accounts expect the page cap, which yields 22.
            WebInfoImportBase import = ListTests.Load(key, user, user.EndsWith("_many") ? "many123" : "pages123");
            // The count spans both lists, so the cap applies to the total rather than to each
            // kind.
            Assert.Equal(count, import.ImportData.RentList.Count + import.ImportData.SellList.Count);
        }
    }

    public class ListOutageTests
    {
        /// <summary>
        /// The account logs in, but its list pages answer 503: each list page is tried a few times,
        /// then the loading ends, empty.
        /// </summary>
        [Theory]
        [InlineData("anjuke", "ajk_down")]
        [InlineData("soufun", "sf_down")]
        [InlineData("sinaleju", "lj_down")]
        [InlineData("58vip", "tc_vip_down")]
        [InlineData("58agent", "tc_down")]
        [InlineData("ganjivip", "gj_vip_down")]
        [InlineData("ganjiagent", "gj_down")]
        public void ListPagesThatKeepFailingEndTheLoading(string key, string user)
        {
            // These accounts log in normally; only their list pages fail.
            WebInfoImportBase import = Portal.LoggedIn(key, user, "down123");
            bool over = false;
            import.GetNewViewDataHandler = (item) => { };
            import.LoadViewDataOverHandler = () => over = true;
            // Loading runs on its own thread so that a retry loop that never ends is limited to 60
            // seconds instead of hanging the run.
            Thread thread = new Thread(import.LoadViewList);
            thread.Start();
            bool ended = thread.Join(TimeSpan.FromSeconds(60));
            if (!ended)
            {
                // Reached only on timeout, so the stuck loader does not go on running after the
                // test fails.
                thread.Abort();
            }
            // Passes only if loading finished in time and also raised the over handler.
            Assert.True(ended && over);
            // No partial listing is kept from the failed pages.
            Assert.Empty(import.ImportData.RentList.Concat(import.ImportData.SellList));
        }
    }

    public class ImportDataTests
    {
        [Fact]
        public void ItemsAreSplitIntoRentAndSaleAndFilteredByKeyword()
        {
            ImportData data = new ImportData();
            // Two rent items and one sale item; one text appears in both kinds.
            data.Add(new ImportDataItem() { ViewData = new ViewData() { SimpleInfo = "文昌花园 出租", Type = HouseDataType.Rent } });
            data.Add(new ImportDataItem() { ViewData = new ViewData() { SimpleInfo = "东关小区 出租", Type = HouseDataType.Rent } });
            data.Add(new ImportDataItem() { ViewData = new ViewData() { SimpleInfo = "文昌花园 出售", Type = HouseDataType.Sell } });
            Assert.Equal(2, data.RentList.Count);
            Assert.Single(data.SellList);
            // An empty keyword returns the same list instance, not a filtered copy.
            Assert.Same(data.RentList, data.GetViewDataList(HouseDataType.Rent, string.Empty));
            // The keyword is matched against SimpleInfo within the requested kind only, so the
            // shared text gives one item per kind.
            Assert.Equal(new[] { "文昌花园 出租" }, data.GetViewDataList(HouseDataType.Rent, "文昌").Select((i) => i.ViewData.SimpleInfo));
            Assert.Equal(new[] { "文昌花园 出售" }, data.GetViewDataList(HouseDataType.Sell, "文昌").Select((i) => i.ViewData.SimpleInfo));
            // A keyword found only under the other kind gives an empty result.
            Assert.Empty(data.GetViewDataList(HouseDataType.Sell, "东关"));
        }
    }
}
