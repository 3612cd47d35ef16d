/*
 * Starts and switches App Center Analytics and Crashes, and reports exceptions with a formatted
 * text property. The constructor stores each new object as the shared Instance, so the last one
 * created, including the one DependencyService makes, is the one later callers get. Errors while
 * starting or reporting are caught and dropped, so callers never see them.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using ValdaRen.Helpers;
using ValdaRen.Manager;
using System;
using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.AppCenterSDK_Android))]
namespace ValdaRen.Droid.Util
{
    public class AppCenterSDK_Android : IAppCenterAnalytics
    {
        private static AppCenterSDK_Android _instance;
        /// <summary>
        /// Creates an object only when none has been constructed yet; otherwise it returns the most
        /// recently constructed one.
        /// </summary>
        public static AppCenterSDK_Android Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AppCenterSDK_Android();
                }
                return _instance;
            }
        }

        public AppCenterSDK_Android()
        {
            _instance = this;
        }

        public void InitiateAppCenterSDK(string appid)
        {
            // The app id always comes from StringConstants, and any startup exception is dropped,
            // so a failed start leaves App Center silent.
            try
            {
                AppCenter.Start(StringConstants.AppCenterAppId,
                    typeof(Analytics), typeof(Crashes));
                Crashes.SetEnabledAsync(true);
                Analytics.SetEnabledAsync(true);

            }
            catch (Exception)
            {
            }
        }

        public void UnregisterUpdateManager()
        {
            // The tasks from SetEnabledAsync are discarded, so this method can return before the
            // switch has taken effect.
            Crashes.SetEnabledAsync(false);
            Analytics.SetEnabledAsync(false);
        }

        public void RegisterUpdateManager(string appid)
        {
            Crashes.SetEnabledAsync(true);
            Analytics.SetEnabledAsync(true);
        }


        /// <summary>
        /// Null message, stack trace, inner exception or source each become empty text before
        /// formatting.
        /// </summary>
        public void TrackCustomException(Exception e)
        {
            string exceptionMsg = string.Empty;
            string exceptionStackTrace = string.Empty;
            string exceptionInnerException = string.Empty;
            string exceptionSource = string.Empty;
            string logFormat = string.Empty;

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
            if (e.Source != null)
            {
                exceptionSource = e.Source;
            }

            try
            {
                // Fills the format placeholders in this order: message, stack trace, source, inner
                // exception.
                logFormat = String.Format(StringConstants.LogExceptionMsg,
                    exceptionMsg,
                    exceptionStackTrace,
                    exceptionSource,
                    exceptionInnerException);
                // Sends the original exception with the formatted text attached under
                // LogExceptionKey. If formatting throws, nothing is reported.
                Crashes.TrackError(e, new Dictionary<string, string>
                {
                    { StringConstants.LogExceptionKey, logFormat },
                });
            }
            catch (Exception)
            {

            }

        }

    }
}
