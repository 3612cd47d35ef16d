/*
 * Receives calls from page JavaScript under the names invokeAction and invokeActionUpdate and
 * forwards them to the JSEnabledWebViewRenderer given through setJsEnabledWebViewRenderer. The
 * renderer is held by a weak reference, so the bridge does not keep it alive. Calls that arrive
 * before it is set, or after it has been collected, do nothing.
 */
using System;
using ValdaRen.Droid.CustomRenderers;
using Android.Webkit;
using Java.Interop;
using Xamarin.Forms.Platform.Android;
using ValdaRen.Helpers;
using Xamarin.Forms;
using Java.Lang;

namespace ValdaRen.Droid.Util
{
    class JavaScriptBridge : Java.Lang.Object
    {
        WeakReference<JSEnabledWebViewRenderer> jsEnabledWebViewRenderer;

        public JavaScriptBridge(JSEnabledWebViewRenderer hybridRenderer)
        {
        }

        public void setJsEnabledWebViewRenderer(JSEnabledWebViewRenderer hybridRenderer)
        {
            jsEnabledWebViewRenderer = new WeakReference<JSEnabledWebViewRenderer>(hybridRenderer);
        }

        /// <summary>
        /// Export and JavascriptInterface make this callable from page script as invokeAction; such
        /// calls arrive on a WebView background thread.
        /// </summary>
        [Export("invokeAction")]
        [JavascriptInterface]
        public void InvokeAction(string data, int progress)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(data))
                {
                    JSEnabledWebViewRenderer hybridRenderer;

                    if (jsEnabledWebViewRenderer != null && jsEnabledWebViewRenderer.TryGetTarget(out hybridRenderer))
                    {
                        // Every non-blank action goes to the element and to analytics first, and
                        // actions are matched ignoring case. "replay" reloads the player with the
                        // element's current settings, while "fullscreen" and "exitfullscreen" are
                        // sent with the message "allowLandScapePortrait". Any other text is taken
                        // as a progress report, e.g. ("pause", 42) calls SetVideoDuration(42).
                        hybridRenderer.Element.InvokeAction(data);

                        AppCenterAnalyticsService.GetAppCenterInstance().TrackAppEvent("AMP", data, data);

                        if (data.Equals("replay", StringComparison.OrdinalIgnoreCase))
                        {
                            hybridRenderer.replayVideoURL(hybridRenderer.Element.playURL, hybridRenderer.Element.LessonCompleteStatus, hybridRenderer.Element.typeOfVideo, hybridRenderer.Element.heightOfVideo, hybridRenderer.Element.posterUri, hybridRenderer.Element.protectionType, hybridRenderer.Element.secureToken, hybridRenderer.Element.AutoPlay, hybridRenderer.Element.IsVerticalVideo, hybridRenderer.Element.VideoTextTracks);
                        }
                        else if (data.Equals("fullscreen", StringComparison.OrdinalIgnoreCase))
                        {
                            MessagingCenter.Send<string>("fullscreen", "allowLandScapePortrait");
                        }
                        else if (data.Equals("exitfullscreen", StringComparison.OrdinalIgnoreCase))
                        {
                            MessagingCenter.Send<string>("exitfullscreen", "allowLandScapePortrait");
                        }
                        else
                        {
                            hybridRenderer.SetVideoDuration(progress);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged and not passed back to the page.
                AppCenterSDK_Android.Instance.TrackCustomException(ex);
            }
        }

        [Export("invokeActionUpdate")]
        [JavascriptInterface]
        public void InvokeActionUpdate(string data, int progress)
        {
            JSEnabledWebViewRenderer hybridRenderer;
            if (jsEnabledWebViewRenderer != null && jsEnabledWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                // The second argument is true for any text except "update", compared ignoring
                // case. data must not be null, since Equals is called on it directly.
                hybridRenderer.updateCourseModuleStatus(progress, !data.Equals("update", StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
