using System;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Auth;

namespace ValdaRen.Droid.Util
{
    /// <summary>
    /// Platform.
    /// </summary>
    public class Platform
    {
        /// <summary>
        /// Stays null until Init runs. Until then GetCurrentActivity returns null or throws.
        /// </summary>
        internal static ActivityLifecycleContextListener lifecycleListener;

        internal static Android.Content.Context AppContext => Android.App.Application.Context;

        /// <summary>
        /// Gets the current activity or null if it cannot be determined.
        /// </summary>
        /// <param name="throwOnNull">If set to true and current activity cannot be detected then an exception is thrown, otherwise null is returned.</param>
        /// <exception cref="System.NullReferenceException">Activity.</exception>
        internal static Activity GetCurrentActivity(bool throwOnNull)
        {
            var activity = lifecycleListener?.Activity;
            if (throwOnNull && activity == null)
                throw new NullReferenceException("The current Activity can not be detected. Ensure that you have called Init in your Activity or Application class.");

            return activity;
        }

        /// <summary>
        /// Init the specified application.
        /// </summary>
        /// <param name="application">Application.</param>
        public static void Init(Android.App.Application application)
        {
            // Each call registers a fresh listener and replaces the stored one.
            lifecycleListener = new ActivityLifecycleContextListener();
            application.RegisterActivityLifecycleCallbacks(lifecycleListener);
        }
        /// <summary>
        /// Init the specified activity.
        /// </summary>
        /// <param name="activity">Activity.</param>
        public static void Init(Activity activity, Bundle bundle)
        {
            // Must run first, because Init replaces lifecycleListener. Setting Activity before it
            // would set it on a listener that is then dropped.
            Init(activity.Application);
            lifecycleListener.Activity = activity;
        }

        public static bool OnResume(Intent intent)
        {
            return WebAuthenticator.Callback(intent);
        }
    }
}
