// Stands in for the phone's web browser (the Chrome a phone comes with, custom tabs included), which this
// machine does not have: an http(s) address an activity starts with ACTION_VIEW is loaded over HTTP and its
// redirects followed. When a redirect reaches an address an activity of the app claims with its intent
// filter (ACTION_VIEW, BROWSABLE, scheme, host, path), Android hands it to the app: that activity, running,
// gets it as a new intent and resumes. A page with no redirect (and the store's, from its stand-in) stays open in the browser.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace Android.Content
{
    public static class Browser
    {
        /// <summary>The browser's package, whose custom tabs service apps bind to.</summary>
        public const string PackageName = "com.android.chrome";

        const int MaxPages = 50;

        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });

        /// <summary>Whether the intent opens the browser: a web address to view, for no other app or activity.</summary>
        internal static bool Opens(Intent intent) =>
            intent.Action == Intent.ActionView && intent.Component == null && (intent.Package == null || intent.Package == PackageName)
            && (intent.Data?.Scheme == "http" || intent.Data?.Scheme == "https");

        /// <summary>Loads the address and follows its redirects until a page shows or the app takes the address.</summary>
        internal static async Task Load(Uri url)
        {
            try
            {
                for (int page = 0; page < MaxPages; page++)
                {
                    var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url.OriginalString)).AddCategory(Intent.CategoryBrowsable);
                    var activity = Android.App.Activity.Running.LastOrDefault(a => a.GetType().GetCustomAttributes<Android.App.IntentFilterAttribute>(true)
                        .Any(f => Android.Content.PM.PackageManager.Matches(f, intent, 0)));
                    if (activity != null)
                    {
                        new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                        {
                            // the browser was in front: the app comes back with the address
                            activity.PerformPause();
                            activity.PerformStop();
                            activity.PerformNewIntent(intent);
                            activity.PerformStart();
                            activity.PerformResume();
                        });
                        return;
                    }
                    if (url.Scheme != "http" && url.Scheme != "https" || Store.Serves(url))
                        return;
                    using (var response = await client.GetAsync(url).ConfigureAwait(false))
                    {
                        if (response.Headers.Location == null)
                            return;
                        url = new Uri(url, response.Headers.Location);
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // the browser shows that the page could not be reached
            }
        }
    }
}
