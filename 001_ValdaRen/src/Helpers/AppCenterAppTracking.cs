namespace ValdaRen.Helpers
{
    using System;
    using ValdaRen.Manager;
    using Xamarin.Forms;

    /// <summary>
    /// Class to track the app center initiation
    /// </summary>
    public class AppCenterAppTracking
    {
        /// <summary>
        /// Serialises SDK start, update-manager and custom-exception calls. It is separate from the
        /// lock in AppCenterAnalyticsTracking.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// Method to initiat the app center sdk
        /// </summary>
        /// <param name="appid">app id</param>
        public static void InitiateAppCenterSDK(string appid)
        {
            try
            {
                lock (Locker)
                {
                    DependencyService.Get<IAppCenterAnalytics>().InitiateAppCenterSDK(StringConstants.AppCenterAppId);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to register update manager
        /// </summary>
        /// <param name="appid">app id</param>
        public static void RegisterUpdateManager(string appid)
        {
            // Exceptions are swallowed. If no IAppCenterAnalytics implementation is registered,
            // the call silently does nothing.
            try
            {
                lock (Locker)
                {
                    // The app id is passed through unchanged.
                    DependencyService.Get<IAppCenterAnalytics>().RegisterUpdateManager(appid);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to track the custom exception
        /// </summary>
        /// <param name="e">exception occured</param>
        public static void TrackCustomException(Exception e)
        {
            // Failures while reporting the exception are dropped, so the caller never sees a
            // second exception.
            try
            {
                lock (Locker)
                {
                    DependencyService.Get<IAppCenterAnalytics>().TrackCustomException(e);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to unregister update manager
        /// </summary>
        public static void UnregisterUpdateManager()
        {
            // Runs under the same lock as RegisterUpdateManager, so the two calls never overlap.
            try
            {
                lock (Locker)
                {
                    DependencyService.Get<IAppCenterAnalytics>().UnregisterUpdateManager();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
