/*
 * Starts App Center with Analytics and Crashes and is registered as the Xamarin.Forms
 * implementation of IAppCenterAnalyticsService. Events go out as an App Center event that carries
 * two properties, and exceptions are flattened into one text-only exception before they are sent
 * to Crashes.
 */
using Android.Content;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using ValdaRen.Helpers;
using ValdaRen.Manager;
using System;
using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.AppCenterAnalyticsService))]
namespace ValdaRen.Droid.Util
{
    public class AppCenterAnalyticsService : IAppCenterAnalyticsService
    {
        private static AppCenterAnalyticsService thisRef;

        public AppCenterAnalyticsService()
        {
        }

        /// <summary>
        /// Builds the shared instance on the first call and returns that same one on later calls,
        /// while objects made through the public constructor, as DependencyService makes them, stay
        /// separate from it.
        /// </summary>
        public static AppCenterAnalyticsService GetAppCenterInstance()
        {
            if (thisRef == null)
            {
                thisRef = new AppCenterAnalyticsService();
            }

            return thisRef;
        }

        public void InitializeAnalytics(Context AppContext = null)
        {
            AppCenter.Start(StringConstants.AppCenterAppId,
                typeof(Analytics), typeof(Crashes));
        }

       
        public void TrackAppScreen(string PageNameToTrack)
        {
        }

       
        /// <summary>
        /// The category argument becomes the App Center event name, and EventToTrack and EventLabel
        /// are sent as the Category and Description properties.
        /// </summary>
        public void TrackAppEvent(string GAEventCategory, string EventToTrack, string EventLabel)
        {
            string GAEvent = GAEventCategory;
            Analytics.TrackEvent(GAEvent, new Dictionary<string, string>
            {
                { "Category", EventToTrack },
                { "Description", EventLabel }
            });
        }

       
        public void TrackAppException(Exception e, bool isFatalException)
        {
            Crashes.TrackError(GetExceptionMessageToTrack(e));
        }

        /// <summary>
        /// Null message, stack trace or inner exception each become empty text. The new exception
        /// is never thrown, so it has no stack trace of its own, and the original trace survives
        /// only inside its message.
        /// </summary>
        private Exception GetExceptionMessageToTrack(Exception e)
        {
            string exceptionMsg = string.Empty;
            string exceptionStackTrace = string.Empty;
            string exceptionInnerException = string.Empty;

            if (e.Message != null)
            {
                exceptionMsg = e.Message;
            }
            if (e.StackTrace != null)
            {
                exceptionStackTrace = e.StackTrace;
            }
            if (e.InnerException != null)
            {
                exceptionInnerException = e.InnerException.ToString();
            }

            return new Exception("Message: " + exceptionMsg + "\nStackTrace: " + exceptionStackTrace + "\nInnerException: " + exceptionInnerException);
        }
    }
}
