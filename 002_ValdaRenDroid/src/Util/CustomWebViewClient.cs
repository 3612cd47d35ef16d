/*
 * Drives a video player page inside a WebView. The client holds the clip's settings and, after
 * each page load, runs the injected and action scripts and passes localized error texts to the
 * page. It then either shows a block for URLs containing "getrin" or starts playback by calling
 * the page's ampSetPlayerSrc with all settings. The public properties let the owner change the
 * protection type, token and resume position.
 */
using System;
using Android.Webkit;
using Android.Graphics;
using ValdaRen.LocResources;
using Android.Graphics.Drawables;
using ValdaRen.Helpers;

namespace ValdaRen.Droid.Util
{
    class CustomWebViewClient : WebViewClient
    {
        internal string playUrl;
        internal bool lessonCompleteStatus;
        internal string type;
        internal string height;
        internal string poster;
        internal string protectionType;
        internal string token;
        internal string injectJS;
        internal string actionJS;
        internal int progress;
        internal bool autoPlay;
        internal bool isVerticalVideo;
        internal string videoTextTracks;

        public string ProtectionType
        {
            get { return protectionType; }
            set { protectionType = value; }
        }
        public string SecureToken
        {
            get { return token; }
            set { token = value; }
        }
        public int VideoProgressDuration
        {
            get { return progress; }
            set { progress = value; }
        }

        /// <summary>
        /// The permissionType argument is stored as protectionType, and VideoProgressDuration as
        /// progress.
        /// </summary>
        public CustomWebViewClient(string url, bool lessonCompleteStatus, string type, string height, string poster, string permissionType, string token, int VideoProgressDuration, bool autoPlay, bool isVerticalVideo, string injectJS, string actionJS, string videoTextTracks)
        {
            playUrl = url;
            this.type = type;
            this.height = height;
            this.poster = poster;
            protectionType = permissionType;
            this.token = token;
            this.autoPlay = autoPlay;
            this.isVerticalVideo = isVerticalVideo;

            this.progress = VideoProgressDuration;
            this.injectJS = injectJS;
            this.actionJS = actionJS;
            this.videoTextTracks = videoTextTracks;
            this.lessonCompleteStatus = lessonCompleteStatus;
        }

        public override void OnPageStarted(WebView view, string url, Bitmap icon)
        {
            base.OnPageStarted(view, url, icon);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            if (view != null)
            {
                // injectJS runs before actionJS, and both run before the error-text and player
                // calls.
                view.LoadUrl($"javascript: {injectJS}");
                view.LoadUrl($"javascript: {actionJS}");
                if (playUrl != null)
                {
                    // The six localized texts are passed as double-quoted JavaScript string
                    // arguments in this fixed order.
                    var errorString = $"javascript:updateErrorText({"\"" + AppResource.VideoQuizError + "\""},{"\"" + AppResource.Oops + "\""},{"\"" + AppResource.VideoLoadingError + "\""},{"\"" + AppResource.VideoNetworkError + "\""},{"\"" + AppResource.RetryBtnString + "\""},{"\"" + AppResource.VideoSkipErrorMessage + "\""})";
                    view.LoadUrl(errorString);

                    // URLs containing "getrin" only show the block and never reach
                    // ampSetPlayerSrc.
                    if (playUrl.Contains("getrin"))
                    {
                        string functionString = "javascript:showRinBlock()";
                        view.LoadUrl(functionString);
                    }
                    else
                    {
                        string tokenFormat = null;
                        if (token != null)
                        {
                            // The token is sent as "Bearer=<token>". With no token, null
                            // concatenates as an empty string, so the page receives "".
                            tokenFormat = "Bearer=" + token;
                        }
                        // Booleans arrive through ToString as "True" or "False", and the resume
                        // position as a decimal string, e.g. 90 becomes "90".
                        string functionString = $"javascript:ampSetPlayerSrc({"\"" + playUrl + "\""},{"\"" + type + "\""},{"\"" + height + "\""},{"\"" + poster + "\""},{"\"" + protectionType + "\""},{"\"" + tokenFormat + "\""},{"\"" + progress.ToString() + "\""},{"\"" + autoPlay.ToString() + "\""},{"\"" + isVerticalVideo.ToString() + "\""},{"\"" + videoTextTracks + "\""},{"\"" + lessonCompleteStatus.ToString() + "\""})";
                        view.LoadUrl(functionString);
                    }
                }
            }
        }
    }
}
