/*
 * Tracks the current activity through the application's lifecycle callbacks. Created, resumed and
 * paused each overwrite one weak reference, and the other callbacks leave it as it is.
 */
using System;
using Android.App;
using Android.OS;

namespace ValdaRen.Droid.Util
{
    /// <summary>
    /// Keeps the activity last created or resumed, for Platform.GetCurrentActivity.
    /// </summary>
    class ActivityLifecycleContextListener : Java.Lang.Object, Android.App.Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Weak, so holding the last activity does not keep it alive after the system is done with
        /// it.
        /// </summary>
        readonly WeakReference<Activity> currentActivity = new WeakReference<Activity>(null);

        internal Activity Activity
        {
            // Null when nothing has been set yet or when the activity has been collected.
            get => currentActivity.TryGetTarget(out var activity) ? activity : null;
            set => currentActivity.SetTarget(value);
        }

        void Android.App.Application.IActivityLifecycleCallbacks.OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;

        void Android.App.Application.IActivityLifecycleCallbacks.OnActivityDestroyed(Activity activity)
        {
        }

        /// <summary>
        /// Paused also sets it, so the activity being left stays current until the next one is
        /// created or resumed.
        /// </summary>
        void Android.App.Application.IActivityLifecycleCallbacks.OnActivityPaused(Activity activity) => Activity = activity;

        void Android.App.Application.IActivityLifecycleCallbacks.OnActivityResumed(Activity activity) => Activity = activity;

        void Android.App.Application.IActivityLifecycleCallbacks.OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        void Android.App.Application.IActivityLifecycleCallbacks.OnActivityStarted(Activity activity)
        {
        }

        void Android.App.Application.IActivityLifecycleCallbacks.OnActivityStopped(Activity activity)
        {
        }
    }
}
