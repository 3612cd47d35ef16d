/*
 * Holds settings for an embedded video web view, such as play URL, size, poster, lesson id and
 * protection type, and relays callbacks between page code and the web view. Page code registers
 * handlers for JavaScript messages, video completion and secure-token requests, and the web view
 * side then calls the matching Invoke methods. Each Invoke method does nothing when no handler is
 * registered. Source and secureToken are bindable properties, while the other settings are plain
 * fields with no change notification.
 */
using Plugin.Connectivity;
using System;
using System.Linq;
using Xamarin.Forms;

namespace ValdaRen.View.ContentViews
{
    public class JSEnabledWebView : ContentView
    {
        /// <summary>
        /// Registered under the name "Source" though the field is UriProperty; Source reads and
        /// writes through it, so bindings and change notification apply.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Source",
            returnType: typeof(string),
            declaringType: typeof(JSEnabledWebView),
            defaultValue: default(string));

        public string Source
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        private string playurl;
        public string playURL
        {
            get => playurl;
            set => playurl = value;
        }

        private string type;
        public string typeOfVideo
        {
            get => type;
            set => type = value;
        }

        private string height;
        public string heightOfVideo
        {
            get => height;
            set => height = value;
        }

        private string width;
        public string widthOfVideo
        {
            get => width;
            set => width = value;
        }

        /// <summary>
        /// The getter does not return the stored poster directly: GetValidPoster replaces it with
        /// an empty string while offline.
        /// </summary>
        private string poster;
        public string posterUri
        {
            get => GetValidPoster();
            set => poster = value;
        }

        private int lessonId;
        public int lessonID
        {
            get => lessonId;
            set => lessonId = value;
        }

        private bool lessonCompleteStatus;
        public bool LessonCompleteStatus
        {
            get => lessonCompleteStatus;
            set => lessonCompleteStatus = value;
        }

        private string protectiontype;
        public string protectionType
        {
            get => protectiontype;
            set => protectiontype = value;
        }

        private bool autoPlay;
        public bool AutoPlay
        {
            get => autoPlay;
            set => autoPlay = value;
        }

        private bool isVerticalVideo;
        public bool IsVerticalVideo
        {
            get => isVerticalVideo;
            set => isVerticalVideo = value;
        }

        /// <summary>
        /// The registered property name matches the secureToken property, so XAML bindings can
        /// target it.
        /// </summary>
        public static readonly BindableProperty TokenProperty = BindableProperty.Create(
            propertyName: "secureToken",
            returnType: typeof(string),
            declaringType: typeof(JSEnabledWebView),
            defaultValue: default(string));

        public string secureToken
        {
            get { return (string)GetValue(TokenProperty); }
            set { SetValue(TokenProperty, value); }
        }

        private string videoTextTracks;
        public string VideoTextTracks
        {
            get => videoTextTracks;
            set => videoTextTracks = value;
        }

        /// <summary>
        /// One handler slot per callback kind; registering again replaces the previous handler
        /// rather than adding to it.
        /// </summary>
        internal Action<string> action;
        internal Action<bool> videoCompletedAction;
        internal Action videoSecureToken;

        //Reference to pass to WebView
        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            // Only the string action is cleared; the video completion and secure-token handlers
            // stay registered.
            action = null;
        }

        //Fires when JS has called invokeAction.
        public void InvokeAction(string data)
        {
            // Null data is dropped rather than forwarded, so the registered handler never receives
            // null.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }

        //Reference to pass to WebView
        public void RegisterVideoAction(Action<bool> callback)
        {
            videoCompletedAction = callback;
        }


        //Reference to pass to WebView
        public void RegisterVideoSecureTokenAction(Action callback)
        {
            videoSecureToken = callback;
        }

        //Fires when get secure token from service
        public void InvokeVideoSecureTokenAction()
        {
            if (videoSecureToken == null)
            {
                return;
            }
            videoSecureToken.Invoke();
        }


        //Fires when video completed by the user
        public void InvokeOnVideoCompletedAction(bool autoSelectNextLesson)
        {
            if (videoCompletedAction == null)
            {
                return;
            }
            // The flag is passed unchanged to the registered handler.
            videoCompletedAction.Invoke(autoSelectNextLesson);
        }

        private string GetValidPoster()
        {
            // Checks connectivity on every read, so the same stored poster can yield a URI one
            // moment and an empty string the next.
            if (CrossConnectivity.Current.IsConnected)
            {
                return poster;
            }
            else
            {
                return string.Empty;
            }

        }
    }
}
