/*
 * Hosts an Android WebView from WebViewMgr as the native control for JSEnabledWebView and drives a
 * video player inside the loaded page by evaluating JavaScript. On an element change the renderer
 * registers itself with WebViewMgr. If the manager has no CustomWebViewClient yet, it creates one
 * that holds the playback parameters and both bridge scripts; otherwise it injects the bridge
 * scripts and starts playback with ampSetPlayerSrc. A later secureToken change updates the
 * existing client and restarts playback with replayAMPVideo. VideoProgressDuration is shared
 * between these paths and is passed to the page as the progress argument.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text.Method;
using Com.ViewPagerIndicator;
using ValdaRen.Droid.Util;
using ValdaRen.Droid.CustomRenderers;
using ValdaRen.View.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Webkit;
using Java.Util;
using Xamarin.Forms.Internals;
using ValdaRen.Helpers;
using ValdaRen.LocResources;

[assembly: ExportRenderer(typeof(JSEnabledWebView), typeof(JSEnabledWebViewRenderer))]

namespace ValdaRen.Droid.CustomRenderers
{
    public class JSEnabledWebViewRenderer : ViewRenderer<JSEnabledWebView, Android.Webkit.WebView>
    {
        //The javascript function called when the native side is wanting to synchronise / invoke javascript to the browser.
        private const string JavaScriptFunction = "function invokeCSharpAction(data,progress){jsBridge.invokeAction(data,progress);}";
        /// <summary>
        /// Defines invokeCSharpActionUpdate in the page, which forwards to
        /// jsBridge.invokeActionUpdate. It travels with JavaScriptFunction in every path that sets
        /// up the page: both are either injected or handed to CustomWebViewClient.
        /// </summary>
        private const string actionScriptFunction = "function invokeCSharpActionUpdate(data,progress){jsBridge.invokeActionUpdate(data,progress);}";

        /// <summary>
        /// Element captured at the end of OnElementChanged, and only when it has a playURL. Until
        /// then updateCourseModuleStatus and getVideoSecureToken do nothing.
        /// </summary>
        private JSEnabledWebView webview;
        /// <summary>
        /// WebView obtained from WebViewMgr. replayVideoURL dereferences it, so it must be set
        /// before any replay.
        /// </summary>
        private Android.Webkit.WebView androidWebview;

        /// <summary>
        /// Highest progress reported so far. It is reset to 0 on every element change and only
        /// grows through SetVideoDuration.
        /// </summary>
        private int VideoProgressDuration;
        public JSEnabledWebViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// The JNI handle and ownership arguments are ignored; only the context reaches the base
        /// constructor.
        /// </summary>
        public JSEnabledWebViewRenderer(Context context, IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(context)
        {
        }

        // Use for open video popup
        public void replayVideoURL(string url, bool lessonCompleteStatus, string typeOfVideo, string height,
            string poster, string protectionType, string secureToken, bool autoPlay, bool isVerticalVideo,string videoTextTracks)
        {
            // Marshals the work onto the UI thread, because Android WebView calls must run there.
            Device.BeginInvokeOnMainThread(() =>
            {
                // A null url, or no native control yet, makes the whole replay a no-op.
                if (Control != null && url != null)
                {
                    // Load error messages in java script
                    string strLocalization = string.Format("updateErrorText({0},{1},{2},{3},{4},{5})",
                        ToJsString(AppResource.VideoQuizError),
                        ToJsString(AppResource.Oops),
                        ToJsString(AppResource.VideoLoadingError),
                        ToJsString(AppResource.VideoNetworkError),
                        ToJsString(AppResource.RetryBtnString),
                        ToJsString(AppResource.VideoSkipErrorMessage));
                    // The localised error strings are sent to the page before the playback call on
                    // every replay.
                    Control.EvaluateJavascript(strLocalization, null);

                    // Any url containing the substring "getrin" skips playback and calls
                    // showRinBlock instead; the error strings have still been sent.
                    if (url.Contains("getrin"))
                    {
                        string scriptGetrin = "javascript:showRinBlock()";
                        Control.LoadUrl(scriptGetrin);
                    }
                    else
                    {
                        string authHeader = null;
                        // Asks the element to refresh its token; this does nothing while webview
                        // is null. The header below is built from the secureToken argument.
                        getVideoSecureToken();
                        // Null and empty tokens both leave authHeader null, which ToJsString sends
                        // as an empty string. For example, token "abc" gives "Bearer=abc".
                        if (!string.IsNullOrEmpty(secureToken))
                        {
                            authHeader = "Bearer=" + secureToken;
                        }

                        // Lets the replay start without a user tap.
                        androidWebview.Settings.MediaPlaybackRequiresUserGesture = false;
                        // allow to unmute our video and start playing
                        // Start video playback inside java script
                        string source = string.Format(
                            "replayAMPVideo({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10})",
                            ToJsString(url),
                            ToJsString(typeOfVideo),
                            ToJsString(height),
                            ToJsString(poster),
                            ToJsString(protectionType),
                            ToJsString(authHeader),
                            ToJsString(VideoProgressDuration.ToString()),
                            ToJsString(autoPlay.ToString()),
                            ToJsString(isVerticalVideo.ToString()),
                            ToJsString(videoTextTracks),
                            ToJsString(lessonCompleteStatus.ToString()));
                        // All 11 arguments arrive as JS strings. Booleans use .NET formatting, so
                        // true becomes "True", and a progress of 45 becomes "45".
                        Control.EvaluateJavascript(source, null);
                    }
                }
            });
        }

        // Call from ValdaRen Interface jsBridge.cs
        public void updateCourseModuleStatus(int progress, bool autoSelectNextLesson = true)
        {
            // Callbacks that arrive before an element with a playURL has been captured are
            // dropped.
            if (webview != null)
            {
                // The progress is recorded before the element's completion action is raised.
                SetVideoDuration(progress);
                webview.InvokeOnVideoCompletedAction(autoSelectNextLesson);
            }
        }

        public void SetVideoDuration(int progress)
        {
            // Keeps the maximum. With a current value of 30, a progress of 20 leaves 30 and a
            // progress of 45 sets 45; equal values change nothing.
            if (VideoProgressDuration < progress)
            {
                VideoProgressDuration = progress;
            }
        }

        public void getVideoSecureToken()
        {
            if (webview != null)
                webview.InvokeVideoSecureTokenAction();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<JSEnabledWebView> e)
        {
            base.OnElementChanged(e);
            // Each new element starts from zero progress, so the client or ampSetPlayerSrc call
            // below always receives 0.
            VideoProgressDuration = 0;
            // Native setup happens only the first time. This path dereferences
            // e.NewElement.Source, so it expects a new element.
            if (Control == null)
            {
                androidWebview =
                    WebViewMgr.GetInstance(Context, e.NewElement.Source); // get video player instance from manager

                // If the manager cannot provide a WebView, the method returns with no native
                // control, no client and no captured element.
                if (androidWebview == null)
                {
                    return;
                }

                androidWebview.SetBackgroundColor(Android.Graphics.Color.Black);

                // Makes this renderer the one WebViewMgr routes bridge calls to.
                WebViewMgr.SetjavaScriptBridgeRenderer(this);

                // The same WebView may still sit in an earlier parent. Calling RemoveAllViews on
                // that parent detaches it, along with any siblings, so SetNativeControl can adopt
                // it.
                if (androidWebview.Parent != null)
                {
                    // remove this from the parent if it is alreay attached so that we can attach it to new view group
                    (androidWebview.Parent as Android.Views.ViewGroup)?.RemoveAllViews();
                }

                SetNativeControl(androidWebview);
            }

            // For the outgoing element, the jsBridge interface is removed, the element is cleaned
            // up and the control's children are cleared.
            if (e != null && e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("jsBridge");
                e.OldElement?.Cleanup();
                (Control as Android.Views.ViewGroup)?.RemoveAllViews();
            }

            // Playback is set up only when the new element has a playURL.
            if (e != null && e.NewElement != null && e.NewElement.playURL != null)
            {
                androidWebview = WebViewMgr.GetInstance(Context, e.NewElement.Source);
                if (androidWebview == null)
                {
                    return;
                }

                // With no client yet, the parameters and both bridge scripts go into a new client
                // instead of being evaluated here. With an existing client, the scripts are
                // injected and playback starts directly.
                if (WebViewMgr.GetCustomWebViewClient() == null)
                {
                    // sets new web client if null 
                    WebViewMgr.SetCustomWebViewClient(new CustomWebViewClient(e.NewElement.playURL,
                        e.NewElement.LessonCompleteStatus,
                        e.NewElement.typeOfVideo,
                        e.NewElement.heightOfVideo,
                        e.NewElement.posterUri,
                        e.NewElement.protectionType,
                        e.NewElement.secureToken,
                        VideoProgressDuration,
                        e.NewElement.AutoPlay,
                        e.NewElement.IsVerticalVideo,
                        JavaScriptFunction,
                        actionScriptFunction,
                        e.NewElement.VideoTextTracks
                    ));
                }
                else if (e.NewElement != null)
                {
                    InjectJS(JavaScriptFunction);
                    InjectJS(actionScriptFunction);
                    loadURLInvoke(e.NewElement.playURL, e.NewElement.LessonCompleteStatus, e.NewElement.typeOfVideo,
                        e.NewElement.heightOfVideo,
                        e.NewElement.posterUri, e.NewElement.protectionType, e.NewElement.secureToken,
                        VideoProgressDuration, e.NewElement.AutoPlay, e.NewElement.IsVerticalVideo, e.NewElement.VideoTextTracks);
                }

                // Autoplay elements need no user gesture; the others do.
                androidWebview.Settings.MediaPlaybackRequiresUserGesture = !e.NewElement.AutoPlay;

                // Captured last, so bridge callbacks reach this element only after its playback
                // has been set up.
                this.webview = e.NewElement;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The page's Dispose is invoked while the native control still exists, before the
            // child views are removed and the base disposes.
            disposeCurrentVideo();
            this.RemoveAllViews();
            base.Dispose(disposing);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change named secureToken is acted on here.
            if (e.PropertyName.Equals("secureToken"))
            {
                JSEnabledWebView webViewObj = (JSEnabledWebView)sender;

                CustomWebViewClient webViewClient = WebViewMgr.GetCustomWebViewClient();
                // With an existing client, its token, protection type and current progress are
                // updated before playback restarts in place.
                if (webViewClient != null)
                {
                    webViewClient.SecureToken = webViewObj.secureToken;
                    webViewClient.ProtectionType = webViewObj.protectionType;
                    webViewClient.VideoProgressDuration = VideoProgressDuration;
                    // if we already have instance then call to update video url
                    replayVideoURL(webViewObj.playURL, webViewObj.LessonCompleteStatus, webViewObj.typeOfVideo,
                        webViewObj.heightOfVideo,
                        webViewObj.posterUri, webViewObj.protectionType, webViewObj.secureToken,
                        webViewObj.AutoPlay, webViewObj.IsVerticalVideo, webViewObj.VideoTextTracks);
                }
                else
                {
                    // If web view is null then create it
                    if (WebViewMgr.GetInstance(Context, null) == null)
                    {
                        // If no WebView can be obtained, no client is created.
                        return;
                    }

                    // Otherwise a new client is built from the element's current values and the
                    // current progress.
                    WebViewMgr.SetCustomWebViewClient(new CustomWebViewClient
                    (
                        webViewObj.playURL,
                        webViewObj.LessonCompleteStatus,
                        webViewObj.typeOfVideo,
                        webViewObj.heightOfVideo,
                        webViewObj.posterUri,
                        webViewObj.protectionType,
                        webViewObj.secureToken,
                        VideoProgressDuration,
                        webViewObj.AutoPlay,
                        webViewObj.IsVerticalVideo,
                        JavaScriptFunction,
                        actionScriptFunction,
                        webViewObj.VideoTextTracks
                    ));
                }
            }
        }

        protected override void OnDetachedFromWindow()
        {
            // While no element is attached, the base detach handling is skipped.
            if (Element == null)
            {
                return;
            }

            base.OnDetachedFromWindow();
        }

        private void InjectJS(string script)
        {
            if (Control != null)
            {
                // The "javascript:" prefix makes LoadUrl run the script in the current page
                // instead of navigating.
                Control.LoadUrl(string.Format("javascript: {0}", script));
            }
        }

        /// <summary>
        /// Starts the first playback through ampSetPlayerSrc. Unlike replayVideoURL, it runs on the
        /// caller's thread and takes the progress as a parameter.
        /// </summary>
        private void loadURLInvoke(string url, bool lessonCompleteStatus, string typeOfVideo, string height,
            string poster, string protectionType, string secureToken,
            int videoProgressDuration, bool autoPlay, bool isVerticalVideo, string videoTextTracks)
        {
            if (Control != null)
            {
                // Load error messages in java script
                string strLocalization = string.Format("updateErrorText({0},{1},{2},{3},{4},{5})",
                        ToJsString(AppResource.VideoQuizError),
                        ToJsString(AppResource.Oops),
                        ToJsString(AppResource.VideoLoadingError),
                        ToJsString(AppResource.VideoNetworkError),
                        ToJsString(AppResource.RetryBtnString),
                        ToJsString(AppResource.VideoSkipErrorMessage));
                Control.EvaluateJavascript(strLocalization, null);

                if (url.Contains("getrin"))
                {
                    string scriptGetrin = "javascript:showRinBlock()";
                    Control.LoadUrl(scriptGetrin);
                }
                else
                {
                    string authHeader = null;
                    // Only null is tested here, so an empty token produces "Bearer=".
                    if (secureToken != null)
                    {
                        authHeader = "Bearer=" + secureToken;
                    }

                    // Start video playback inside java script
                    string source = string.Format(
                    "ampSetPlayerSrc({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10})",
                        ToJsString(url),
                        ToJsString(typeOfVideo),
                        ToJsString(height),
                        ToJsString(poster),
                        ToJsString(protectionType),
                        ToJsString(authHeader),
                        ToJsString(videoProgressDuration.ToString()),
                        ToJsString(autoPlay.ToString()),
                        ToJsString(isVerticalVideo.ToString()),
                        ToJsString(videoTextTracks),
                        ToJsString(lessonCompleteStatus.ToString()));
                    Control.EvaluateJavascript(source, null);
                }
            }
        }

        private static string ToJsString(string value)
        {
            // JSONObject.Quote wraps the value in double quotes and escapes quotes and
            // backslashes, so each value stays a single string argument. A null value becomes "".
            return Org.Json.JSONObject.Quote(value ?? string.Empty);
        }

        private void disposeCurrentVideo()
        {
            if (Control != null)
            {
                // Calls the page's Dispose function; it is skipped when there is no native
                // control.
                Control.LoadUrl("javascript:Dispose()");
            }
        }
    }
}
