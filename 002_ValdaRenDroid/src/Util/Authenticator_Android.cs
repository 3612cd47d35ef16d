/*
 * Runs a browser sign-in through WebAuthenticator on the main activity and reports whether a
 * Chrome Custom Tabs service can be bound. Sign-in errors are passed to the caller.
 */
using System;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Support.CustomTabs;
using ValdaRen.Droid.Util;
using ValdaRen.Helpers;
using ValdaRen.Model.ExternalAuthentication;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.Authenticator_Android))]
namespace ValdaRen.Droid.Util
{
    public class Authenticator_Android : IAuthenticator
    {
        public async Task<AuthResult> AuthenticateAsync(Uri initialUri, Uri redirectUri)
        {
            AuthResult result = null;
            try
            {
                result = await WebAuthenticator.NavigateAsync(initialUri,
                    redirectUri, MainActivity.Instance);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public bool IsChromeEnabled()
        {
            CustomTabsActivityManager manager = null;
            try
            {
                manager = new CustomTabsActivityManager(MainActivity.Instance);
            }
            catch (Exception ex)
            {
                Droid.Util.AppCenterSDK_Android.Instance.TrackCustomException(ex);
            }
            // Attempts the Chrome binding only when the manager could be created. A failed
            // construction is reported to App Center and yields false.
            return manager != null && manager.BindService("com.android.chrome");
        }
    }
}
