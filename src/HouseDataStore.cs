/*
 * Downloads a house's images into an images folder beside the database file, then writes the house
 * row and one row per image in a single SQLite transaction, and reports the outcome through a
 * callback. Open creates both tables on first use and hands back a fresh connection. Execute binds
 * values by position as @p0, @p1 and so on. DatabasePath must be set before any call, because both
 * the image folder and the connection string come from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using HouseClient.WebInfoExtracter;
using Mono.Data.Sqlite;
using Openlab.Utils;

namespace HouseClient.WebInfoImport
{
    /// <summary>
    /// Keeps the imported houses: their images in a folder beside the database, the houses and
    /// their image files in the SQLite database at DatabasePath.
    /// </summary>
    public class HouseDataStore
    {
        /// <summary>
        /// Must be set before DownloadImgAndSaveDB or Open. When the image folder is derived, a
        /// relative path is resolved against the current directory.
        /// </summary>
        public static string DatabasePath;

        /// <summary>
        /// Downloads the house's images and saves the house, then calls done once: with the house,
        /// or with null when anything failed.
        /// </summary>
        public static void DownloadImgAndSaveDB(HouseData houseData, string websiteKey, Action<HouseData> done)
        {
            // Stays null unless every step up to the commit succeeds, so done gets null on any
            // failure.
            HouseData saved = null;
            try
            {
                string imageFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(DatabasePath)), "images");
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(imageFolder);
                List<string> files = new List<string>();
                using (HttpClient http = new HttpClient(null, Encoding.UTF8))
                {
                    for (int i = 0; i < houseData.ImageUrls.Count; i++)
                    {
                        string file = Path.Combine(imageFolder, houseData.Id + "_" + i + Path.GetExtension(new Uri(houseData.ImageUrls[i]).AbsolutePath));
                        // A failed download throws and ends the loop, so the house is never
                        // written; files already downloaded stay in the folder.
                        http.DownloadFile(houseData.ImageUrls[i], file);
                        files.Add(file);
                    }
                }
                using (SqliteConnection connection = Open())
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    // Id is the primary key, so importing the same Id a second time fails here, is
                    // logged, and done gets null.
                    Execute(connection, "INSERT INTO House (Id, WebsiteKey, Url, Title, Price, Area, Community, Description) " +
                        "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", houseData.Id, websiteKey, houseData.CurrentUrl,
                        houseData.Title, houseData.Price, houseData.Area, houseData.Community, houseData.Description);
                    // files[i] matches ImageUrls[i] because files was filled in URL order.
                    for (int i = 0; i < files.Count; i++)
                    {
                        Execute(connection, "INSERT INTO HouseImage (HouseId, Url, FilePath) VALUES (@p0, @p1, @p2)",
                            houseData.Id, houseData.ImageUrls[i], files[i]);
                    }
                    // Without Commit, disposing the transaction rolls back both inserts.
                    transaction.Commit();
                }
                saved = houseData;
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("DownloadImgAndSaveDB", ex);
            }
            // done runs outside the try, so it is called exactly once, and an exception thrown by
            // the callback itself is not caught here.
            done(saved);
        }

        /// <summary>
        /// Opens the database, creating its tables when they are not there yet.
        /// </summary>
        public static SqliteConnection Open()
        {
            // Each call opens a new connection; the caller owns it and must dispose it.
            SqliteConnection connection = new SqliteConnection("Data Source=" + DatabasePath);
            connection.Open();
            // IF NOT EXISTS makes repeated calls harmless.
            Execute(connection, "CREATE TABLE IF NOT EXISTS House (Id TEXT PRIMARY KEY, WebsiteKey TEXT, Url TEXT, Title TEXT, " +
                "Price TEXT, Area TEXT, Community TEXT, Description TEXT)");
            Execute(connection, "CREATE TABLE IF NOT EXISTS HouseImage (HouseId TEXT, Url TEXT, FilePath TEXT)");
            return connection;
        }

        static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
