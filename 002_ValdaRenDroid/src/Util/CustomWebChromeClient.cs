/*
 * Lets WebView content, such as a video, go full screen. When the page asks for full screen, the
 * view it supplies is added over the activity and the Xamarin.Forms title bar is hidden. When the
 * page leaves full screen, that view is hidden and the title bar restored.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace ValdaRen.Droid.Util
{
    class CustomWebChromeClient : WebChromeClient
    {
        internal Activity Activity;
        internal WebView Webview;
        internal Android.Views.View frameLayoutView;


        public CustomWebChromeClient(Activity activityArg, WebView webviewArg)
        {
            this.Activity = activityArg;
            this.Webview = webviewArg;
            Activity.RequestedOrientation = ScreenOrientation.Unspecified; // For landscape change while video full screen
        }

        public override void OnShowCustomView(Android.Views.View view, ICustomViewCallback callback)
        {
            base.OnShowCustomView(view, callback);
            // add webview to our framelayout
            frameLayoutView = view;
            // Match-parent sizing makes the page's custom view cover the whole activity.
            Activity.AddContentView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            frameLayoutView.Visibility = ViewStates.Visible;
            Xamarin.Forms.Forms.SetTitleBarVisibility((MainActivity)MainActivity.Instance, Xamarin.Forms.AndroidTitleBarVisibility.Never);
        }

        public override void OnHideCustomView()
        {
            base.OnHideCustomView();
            // The view is only made invisible, not removed from the activity. This needs
            // frameLayoutView to have been set by an earlier OnShowCustomView.
            frameLayoutView.Visibility = ViewStates.Invisible;
            Xamarin.Forms.Forms.SetTitleBarVisibility((MainActivity)MainActivity.Instance, Xamarin.Forms.AndroidTitleBarVisibility.Default);
        }
    }
}
