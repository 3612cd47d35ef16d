using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ValdaRen.Helpers;
using ValdaRen.Model.ExternalAuthentication;

namespace ValdaRen.Droid.Util
{
    /// <summary>
    /// Sign-in in the browser: opens the sign-in page and completes when the browser comes back to
    /// the app at the redirect address (Platform.OnResume hands that intent to Callback).
    /// </summary>
    public static class WebAuthenticator
    {
        static TaskCompletionSource<AuthResult> tcsResponse;
        static Uri currentRedirectUri;

        public static Task<AuthResult> NavigateAsync(Uri initialUri, Uri redirectUri, Activity activity)
        {
            // A sign-in still waiting takes the result of the new one.
            tcsResponse = tcsResponse ?? new TaskCompletionSource<AuthResult>();
            currentRedirectUri = redirectUri;

            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(initialUri.OriginalString));
            intent.AddCategory(Intent.CategoryBrowsable);
            activity.StartActivity(intent);

            return tcsResponse.Task;
        }

        /// <summary>
        /// True when the intent is the redirect of the sign-in under way; its tokens (after '#')
        /// complete the sign-in.
        /// </summary>
        public static bool Callback(Intent intent)
        {
            if (tcsResponse == null || currentRedirectUri == null || intent?.Data == null)
                return false;

            var callbackUri = new Uri(intent.Data.ToString());
            if (!WebUtils.CanHandleCallback(currentRedirectUri, callbackUri))
                return false;

            var parameters = WebUtils.ParseQueryString(callbackUri.OriginalString);
            parameters.TryGetValue("access_token", out var accessToken);
            parameters.TryGetValue("refresh_token", out var refreshToken);

            var tcs = tcsResponse;
            tcsResponse = null;
            currentRedirectUri = null;
            tcs.TrySetResult(new AuthResult { AccessToken = accessToken, RefreshToken = refreshToken });
            return true;
        }
    }
}
