/*
 * Gives the shared app the installed version and label, compares that version with the one on the
 * Play Store listing, and prompts the user to update or close. It also reports whether system
 * animations are on and sends the app to the home screen. GetVersionNumber fills the packageName,
 * appName and context fields that IsUpdateAvailable and GetUpdate read later, so the update check
 * calls it first. Failures are reported through AppCenterSDK_Android.Instance and mostly end as
 * false rather than an exception.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Provider;
using ValdaRen.Helpers;
using ValdaRen.Manager;
using System;
using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Android.Net;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.AppInformation_Android))]
namespace ValdaRen.Droid.Util
{
    public class AppInformation_Android : IAppInformation
    {
        private string packageName;
        private string appName;
        private Android.Content.Context context;

        /// <summary>
        /// Find version number
        /// </summary>
        /// <returns></returns>
        public string GetVersionNumber()
        {
            // Also caches the application context and fills appName and packageName. When the
            // package manager or package name is null, an empty string is returned and those
            // fields keep their earlier values.
            context = Android.App.Application.Context;
            if (context.PackageManager != null && context.PackageName != null)
            {
                PackageManager packageManager = context.PackageManager;
                PackageInfo packageInfo = packageManager
                .GetPackageInfo(context.PackageName, 0);
                appName = context.ApplicationInfo.LoadLabel(packageManager);
                packageName = packageInfo.PackageName;
                return packageInfo.VersionName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Check if update is available
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckUpdate()
        {
            // The network check finishes first, and the dialog is then built on the main thread
            // because Android views must be created there.
            bool updateAvailable = await IsUpdateAvailable();
            if (updateAvailable)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // No prompt is shown when the main activity is gone or finishing, because
                        // the dialog needs a live activity window.
                        if (MainActivity.Instance != null && !MainActivity.Instance.IsFinishing)
                        {
                            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(MainActivity.Instance);
                            alert.SetTitle(StringConstants.NewUpdate);
                            alert.SetMessage(StringConstants.DownloadNewVersion);
                            // The dialog cannot be dismissed, so the user must choose Yes, which
                            // opens the store and closes the app, or No, which only closes the
                            // app.
                            alert.SetCancelable(false);
                            alert.SetPositiveButton(StringConstants.YesTitle, (senderAlert, args) =>
                            {
                                GetUpdate();
                            });
                            alert.SetNegativeButton(StringConstants.NoTitle, (senderAlert, args) =>
                            {
                                CloseApp();
                            });
                            var dialog = alert.Create();
                            dialog.Show();
                        }
                    }
                    catch (Exception e)
                    {
                        AppCenterSDK_Android.Instance.TrackCustomException(e);
                    }
                });
            }
            // Returns true whenever a newer version was found, even if the dialog could not be
            // shown.
            return updateAvailable;
        }

        /// <summary>
        /// Regex update from play store page
        /// </summary>
        /// <returns></returns>
        private async Task<bool> IsUpdateAvailable()
        {
            try
            {
                string curVersion = GetVersionNumber();
                // Versions are compared part by part as integers. For example, "1.3.0" is newer
                // than "1.2.10". A non-numeric version throws, and the check then returns false.
                int[] currentVersionNumber = ParseVersion(curVersion);//Current Version Number of the App				
                // If the page yields no version, the two arrays stay identical, the comparison
                // gives 0, and no update is reported.
                int[] playStoreVersionNumber = currentVersionNumber;//Defaults to the current version number				

                using (var client = new HttpClient(new AndroidClientHandler()))
                {
                    // The English listing is requested so that the page text matches the "Current
                    // Version" label in the pattern.
                    System.Uri uri = new System.Uri("https://play.google.com/store/apps/details?id=" + packageName + "&hl=en");
                    HttpResponseMessage httpResponseMessage = await client.GetAsync(uri);
                    try
                    {
                        //Get Play Store Response

                        string playstoreResponse = httpResponseMessage.Content != null ? await httpResponseMessage.Content.ReadAsStringAsync() : null;

                        //Regex pattern to find Version number
                        if (!string.IsNullOrEmpty(playstoreResponse))
                        {
                            // Captures the text between the inner span and the next tag after the
                            // "Current Version" heading; for example, ">1.4.2<" yields "1.4.2".
                            var group = Regex.Match(playstoreResponse, "<div[^>]*>Current Version</div><span[^>]*><div[^>]*><span[^>]*>(.*?)<").Groups[1];//Has only one string:The version number
                            if (group.Success)
                            {
                                playStoreVersionNumber = ParseVersion(group.Value);//PlayStore Version Number
                            }
                            else
                            {
                                Exception ex = new Exception(StringConstants.PlayStoreRegexMatchError);
                                AppCenterSDK_Android.Instance.TrackCustomException(ex);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AppCenterSDK_Android.Instance.TrackCustomException(e);
                        // Failures while reading or parsing the store version end the check with
                        // false instead of reporting an update.
                        return false;
                    }
                }
                // A negative result means the installed version is older; for example, 2.0 against
                // 2.0.1 gives -1 at the third part, so the check returns true.
                return CompareVersions(currentVersionNumber, playStoreVersionNumber) < 0;
            }
            catch (Exception e)
            {
                AppCenterSDK_Android.Instance.TrackCustomException(e);
                return false;
            }
        }

        private static int[] ParseVersion(string version)
        {
            // Splits on dots and converts each trimmed part, so "2. 05" gives [2, 5]. An empty
            // part, as in "1..2", or non-numeric text makes Convert.ToInt32 throw, and a null
            // version throws as well; callers catch these.
            string[] parts = version.Trim().Split('.');
            int[] numbers = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                numbers[i] = Convert.ToInt32(parts[i].Trim(), CultureInfo.InvariantCulture);
            }
            return numbers;
        }

        private static int CompareVersions(int[] a, int[] b)
        {
            // Missing trailing parts count as 0, so 1.2 and 1.2.0 are equal, while 1.2 against
            // 1.2.1 returns -1 at index 2.
            int length = Math.Max(a.Length, b.Length);
            for (int i = 0; i < length; i++)
            {
                int x = i < a.Length ? a[i] : 0;
                int y = i < b.Length ? b[i] : 0;
                if (x != y)
                {
                    return x.CompareTo(y);
                }
            }
            return 0;
        }

        /// <summary>
        /// Get new update from playstore or fallback to opening google play from store app maker on browser.
        /// </summary>
        private void GetUpdate()
        {
            // If no app can handle the market link, ActivityNotFoundException leads to the
            // fallback that opens the store web page in a browser.
            try
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(String.Format("market://details?id={0}", appName)));
                intent.SetPackage(packageName);
                intent.SetFlags(ActivityFlags.NewTask);
                MainActivity.Instance.StartActivity(intent);
                CloseApp();
            }
            catch (ActivityNotFoundException)
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(String.Format("https://play.google.com/store/apps/details?id={0}&hl=en", packageName)));
                // NewTask is required here because context is the application context, not an
                // activity.
                intent.SetFlags(ActivityFlags.NewTask);
                context.StartActivity(intent);
                CloseApp();
            }
            catch (Exception e)
            {
                // Any other failure is only reported, and the app stays open.
                AppCenterSDK_Android.Instance.TrackCustomException(e);
            }
        }

        /// <summary>
        /// close Xamarin.Android app by finishing the main activity.
        /// </summary>
        private void CloseApp()
        {
            // Finishes only the main activity, so MainActivity.Instance must be set when this
            // runs.
            MainActivity.Instance.Finish();
        }

        public bool IsAnimationsEnabled()
        {
            float animatorDurationScale = 0;
            try
            {
                if (context == null)
                {
                    context = Android.App.Application.Context;
                }
                // Reads the global animator duration scale; a value of 0 means animations are off.
                // A missing setting or any error also gives 0, which reports animations as
                // disabled.
                animatorDurationScale = Android.Provider.Settings.Global.GetFloat(context.ContentResolver, Android.Provider.Settings.Global.AnimatorDurationScale, 0);
            }
            catch (Exception)
            {
                animatorDurationScale = 0;
            }
            return animatorDurationScale > 0;
        }

        public void ExitApp()
        {
            try
            {
                // Opens the home screen instead of finishing an activity, so the app moves to the
                // background.
                Intent intent = new Intent(Intent.ActionMain);
                intent.AddCategory(Intent.CategoryHome);
                intent.SetFlags(ActivityFlags.NewTask);
                MainActivity.Instance.StartActivity(intent);
            }
            catch (Exception e)
            {
                AppCenterSDK_Android.Instance.TrackCustomException(e);
            }
        }
    }
}
