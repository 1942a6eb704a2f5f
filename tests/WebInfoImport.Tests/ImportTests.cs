/*
 * Runs importers end to end against the shared portal server. Each test puts detail-page addresses
 * into the select list and calls Import on its own thread. It collects one success flag per item
 * through the handlers, then reads the SQLite database to check the saved house row and its image
 * files. The constructor has to run before each test: it starts the server and sets the static
 * save handler and database path used by the saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HouseClient.WebInfoImport;
using Mono.Data.Sqlite;
using PortalStub;
using Xunit;

namespace WebInfoImport.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Sets the save handler as the start does, with the test run's window thread in place of
        /// the window, and the database in a new folder.
        /// </summary>
        public ImportTests()
        {
            // Reading Server starts the portal and sets http_proxy before any importer is created.
            Portal.Server.ToString();
            // xUnit builds a new instance for every test and may run classes in parallel. The lock
            // and null check set the static handler once, so every test shares one database file.
            lock (typeof(ImportTests))
            {
                if (WebInfoImportBase.DownloadImgAndSaveDBHandlerControl == null)
                {
                    // A new GUID-named folder means a run never sees rows left behind by an
                    // earlier run.
                    string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    Directory.CreateDirectory(folder);
                    HouseDataStore.DatabasePath = Path.Combine(folder, "house.db");
                    WebInfoImportBase.DownloadImgAndSaveDBHandler = HouseDataStore.DownloadImgAndSaveDB;
                    // Portal.Window is created on its own message-loop thread with cross-thread
                    // checks turned on, so a save that touches it from the wrong thread throws.
                    WebInfoImportBase.DownloadImgAndSaveDBHandlerControl = Portal.Window;
                }
            }
        }

        /// <summary>
        /// Imports the listings at the addresses and returns whether each ended imported.
        /// </summary>
        static List<bool> Import(WebInfoImportBase import, params string[] urls)
        {
            // Gets one flag for each item, in the order the end handler fires.
            List<bool> ended = new List<bool>();
            bool over = false;
            import.ImportItemDataBeginHandler = (item) => { };
            import.ImportItemDataEndHandler = (success, item) => ended.Add(success);
            import.ImportOverHandler = () => over = true;
            foreach (string url in urls)
            {
                import.ImportData.SelectList.Add(new ImportDataItem() { ViewData = new ViewData() { Url = url } });
            }
            import.Import();
            // Import is called on this thread, so the over handler must already have run by the
            // time it returns.
            Assert.True(over);
            return ended;
        }

        /// <summary>
        /// The saved house holds the listing's fields, and one downloaded file for each image.
        /// </summary>
        static void AssertSaved(string key, ImportDataItem item, Listing listing)
        {
            // Rows are looked up by the HouseData.Id that the import filled in on the item.
            using (SqliteConnection connection = HouseDataStore.Open())
            using (SqliteCommand command = new SqliteCommand("SELECT WebsiteKey, Url, Title, Price, Area, Community, Description FROM House WHERE Id = @id", connection))
            {
                command.Parameters.AddWithValue("@id", item.HouseData.Id);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // Comparing two arrays reports every column in a single failure, and the
                    // stored Url must be the listing's detail address.
                    Assert.Equal(new object[] { key, PortalServer.DetailUrl(listing), listing.Title, listing.Price, listing.Area, listing.Community, listing.Description },
                        new object[] { reader[0], reader[1], reader[2], reader[3], reader[4], reader[5], reader[6] });
                }
                command.CommandText = "SELECT FilePath FROM HouseImage WHERE HouseId = @id";
                int files = 0;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each path must point to a non-empty file on disk, which shows the image
                        // was downloaded and not just recorded.
                        Assert.True(new FileInfo(reader.GetString(0)).Length > 0);
                        files++;
                    }
                }
                // The file count must equal the listing's Images, so a skipped or doubled image
                // fails.
                Assert.Equal(listing.Images, files);
            }
        }

        [Theory]
        [InlineData("anjuke")]
        [InlineData("soufun")]
        [InlineData("sinaleju")]
        [InlineData("58vip")]
        [InlineData("ganjivip")]
        public void TickedListingIsReadFromItsDetailPageAndSavedWithItsImages(string key)
        {
            // The first listing of that site with at least one image is chosen, so the image check
            // cannot pass with nothing to check.
            Listing listing = Portal.Server.Listings.Find((l) => l.Site == key && l.Images > 0);
            WebInfoImportBase import = ImportCreateManager.Create(key);
            Assert.Equal(new[] { true }, Import(import, PortalServer.DetailUrl(listing)));
            AssertSaved(key, import.ImportData.SelectList[0], listing);
        }

        [Fact]
        public void ListingWhosePageFailsEndsFailedAndTheNextOneGoesOn()
        {
            Listing listing = Portal.Server.Listings.Find((l) => l.Site == "ganjiagent" && l.Images > 0);
            WebInfoImportBase import = ImportCreateManager.Create("ganjiagent");
            // The first address is a detail page the server fails. The expected [false, true]
            // shows that a failed item ends false and does not stop the next one.
            Assert.Equal(new[] { false, true }, Import(import, "http://yz.ganji.com/detail/9.html", PortalServer.DetailUrl(listing)));
            // A failed item is left with no HouseData.
            Assert.Null(import.ImportData.SelectList[0].HouseData);
            AssertSaved("ganjiagent", import.ImportData.SelectList[1], listing);
        }
    }
}
