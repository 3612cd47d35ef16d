using Android.Webkit;
using System;
using System.IO;
using System.Threading.Tasks;
using ValdaRen.Droid.Helpers;
using ValdaRen.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(ValdaRen.Droid.Util.ClearData_Android))]
namespace ValdaRen.Droid.Util
{
    public class ClearData_Android : IClearData
    {
        /// <summary>
        /// Clears WebView cookies only.
        /// </summary>
        public void ClearCache()
        {
            CookieManager.Instance.RemoveAllCookie();
        }

        public async Task<bool> ClearDB()
        {
            // Runs synchronously; the task is already complete when returned. Returns false
            // without deleting anything when valdarendb.db3 is absent.
            var database = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var db = Android.App.Application.Context;

            if (File.Exists(Path.Combine(database, "valdarendb.db3")))
            {

                try
                {
                    db.DeleteDatabase("valdarendb.db3");
                    // After the database is deleted, every file under the Personal folder,
                    // including subfolders, is removed. The directories themselves are kept.
                    Directory.GetFiles(database, "*", SearchOption.AllDirectories).ForEach(File.Delete);

                    return true;
                }
                catch (Exception ex)
                {
                    AppCenterSDK_Android.Instance.TrackCustomException(ex);
                }
            }
            return false;
        }
        public async Task<bool> ClearOfflineContent()
        {
            // Offline content lives under the private folder the downloads are written to. Its files
            // are deleted first, then the folder tree. Returns false if the folder is missing or deletion throws.
            var downloadFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DroidConstants.PrivateFolderName);
            if (Directory.Exists(downloadFolderPath))
            {
                try
                {
                    Directory.GetFiles(downloadFolderPath, "*", SearchOption.AllDirectories).ForEach(File.Delete);
                    Directory.Delete(downloadFolderPath, true);

                    return true;
                }
                catch (Exception ex)
                {
                    AppCenterSDK_Android.Instance.TrackCustomException(ex);
                }
            }
            return false;
        }
    }
}
