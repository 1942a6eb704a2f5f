/*
 * Starts the import desktop app. It sets the current user and the database file from App.config,
 * and hooks the importers' shared image-download-and-save handler to the data store, with the form
 * as its control. It then runs the form; any exception on this path is logged and Main returns.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoImport.Website;
using HouseCommon;

namespace HouseClient.WebInfoImport
{
    class Program
    {
        /// <summary>
        /// Opens the import window for the user's city (App.config); the first argument, when
        /// given, is the portal key selected at the start.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                HouseGlobal.CurrentUser = new HouseUser() { City = ConfigurationManager.AppSettings["City"] };
                // The configured database path is resolved against the executable's directory; an
                // absolute path in the config stays as it is under Path.Combine.
                HouseDataStore.DatabasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DatabasePath"]);
                WebInfoImportForm form = new WebInfoImportForm();
                // Static members on the base class, so every importer created later shares this
                // handler and control.
                WebInfoImportBase.DownloadImgAndSaveDBHandler = HouseDataStore.DownloadImgAndSaveDB;
                WebInfoImportBase.DownloadImgAndSaveDBHandlerControl = form;
                if (args.Length > 0)
                {
                    form.DefaultWebsiteKey = args[0];
                }
                form.Run();
                Application.Run(form);
            }
            catch (Exception ex)
            {
                // Once the error is logged Main returns, so the process ends.
                RemindLogManager.Error("Main", ex);
            }
        }
    }
}
