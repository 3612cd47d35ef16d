/*
 * Gives the shared code an Android redirect authenticator through the Xamarin.Forms dependency
 * service. Each GetAuthenticator call builds a new WebRedirectAuthenticatorSub for the given start
 * and redirect URIs and keeps it in the field, replacing the previous one.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Auth;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.WebRedirectAuthenticator_Android))]
namespace ValdaRen.Droid.Util
{
    public class WebRedirectAuthenticator_Android : IWebRedirectAuthenicator
    {
        internal global::Xamarin.Auth.WebRedirectAuthenticator webRedirectAuthenticator;

        public WebRedirectAuthenticator GetAuthenticator(Uri initialUrl, Uri redirectUri)
        {
            webRedirectAuthenticator = new WebRedirectAuthenticatorSub(initialUrl, redirectUri);
            return webRedirectAuthenticator;
        }
    }
}
