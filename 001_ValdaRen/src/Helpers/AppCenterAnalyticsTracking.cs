namespace ValdaRen.Helpers
{
    using ValdaRen.Manager;
    using System;
    using Xamarin.Forms;

    /// <summary>
    /// App center analytics
    /// </summary>
    internal class AppCenterAnalyticsTracking
    {
        /// <summary>
        /// One lock serialises every call made through this class. It is separate from the lock in
        /// AppCenterAppTracking.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// Method to track the a page screen
        /// </summary>
        /// <param name="pageNameToTrack">Name of the page which currently viewed</param>
        public static void TrackAppScreen(string pageNameToTrack)
        {
            // Any exception is swallowed so tracking never disturbs the caller. This includes a
            // missing DependencyService registration, where Get returns null.
            try
            {
                lock (Locker)
                {
                    DependencyService.Get<IAppCenterAnalyticsService>().TrackAppScreen(pageNameToTrack);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to track the a app event
        /// </summary>
        /// <param name="globalAccessEventCategory">Event Category</param>
        /// <param name="eventToTrack">event name</param>
        /// <param name="eventLabel">event label</param>
        public static void TrackAppEvent(string globalAccessEventCategory, string eventToTrack, string eventLabel)
        {
            try
            {
                lock (Locker)
                {
                    // Category, event name and label are passed on unchanged.
                    DependencyService.Get<IAppCenterAnalyticsService>().TrackAppEvent(globalAccessEventCategory, eventToTrack, eventLabel);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to track the a app exception
        /// </summary>
        /// <param name="e">exception occured</param>
        /// <param name="isFatalException">Flag to mention whether exception is fatal</param>
        public static void TrackAppException(Exception e, bool isFatalException)
        {
            // Failures while reporting an exception are dropped rather than reported again.
            try
            {
                lock (Locker)
                {
                    DependencyService.Get<IAppCenterAnalyticsService>().TrackAppException(e, isFatalException);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
