// Stands in for the app store's web pages, an outside service this machine can't reach: the details page of
// this app (https://play.google.com/store/apps/details?id=<package>) shows the version the device is given
// (Version) under "Current Version". With no version given, the store doesn't list the app: every page is
// not found. Android's HTTP handler and the browser ask it instead of the network.
using System;
using System.Net;
using System.Net.Http;
using System.Web;

namespace Android.Content
{
    public static class Store
    {
        /// <summary>The version the store lists for this app; null when it lists none.</summary>
        public static string Version { get; set; }

        internal static bool Serves(Uri url) => url.Host == "play.google.com";

        internal static HttpResponseMessage Get(Uri url)
        {
            if (Version == null || url.AbsolutePath != "/store/apps/details" || HttpUtility.ParseQueryString(url.Query)["id"] != Package.Current.PackageName)
                return new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent(string.Empty) };
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent("<html><body><h1>" + WebUtility.HtmlEncode(Package.Current.Label) + "</h1>"
                    + "<div><div>Current Version</div><span><div><span>" + WebUtility.HtmlEncode(Version) + "</span></div></span></div></body></html>",
                    System.Text.Encoding.UTF8, "text/html"),
            };
        }
    }
}
