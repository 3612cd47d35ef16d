/*
 * Subclasses the Xamarin.Auth redirect authenticator and is declared as an Android activity for
 * view intents with the listed custom schemes. AuthenticationUIPlatformSpecificEmbeddedBrowser
 * builds an intent for WebRedirectAuthenticatorSubActivity. It stores this authenticator in that
 * activity's StateRepo and puts the returned key, together with the clear-cookies flag, into the
 * intent's extras.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Org.Json;
using Xamarin.Auth;

namespace ValdaRen.Droid.Util
{
    [Android.App.Activity(Label = "Authenticator", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataSchemes = new[] {
            "com.microsoft.skillzen++",
            "com.googleusercontent.apps.000000000000+",
            "com.googleusercontent.apps.111111111111+"
         })]
    public class WebRedirectAuthenticatorSub : global::Xamarin.Auth.WebRedirectAuthenticator
    {
        // Points back at this same instance.
        internal WebRedirectAuthenticator webRedirectAuthenticator;

        public WebRedirectAuthenticatorSub(Uri initialUrl, Uri redirectUrl) : base(initialUrl, redirectUrl)
        {
            webRedirectAuthenticator = this;
        }

        public Intent AuthenticationUIPlatformSpecificEmbeddedBrowser(Context context)
        {
            var intent = new Intent(context, typeof(WebRedirectAuthenticatorSubActivity));
            // If adding the extras or the state fails, the exception is swallowed and the intent
            // is returned without a StateKey.
            try
            {
                intent.PutExtra("ClearCookies", ClearCookiesBeforeLogin);

                var state = new WebRedirectAuthenticatorSubActivity.State
                {
                    Authenticator = this,
                };
                // The value StateRepo.Add returns is what the activity receives under StateKey.
                intent.PutExtra("StateKey", WebRedirectAuthenticatorSubActivity.StateRepo.Add(state));
            }
            catch(Exception)
            {
            }
            return intent;
        }
    }
}
