/*
 * Extension methods that build a JobInfo.Builder for OfflineJobScheduler under the fixed
 * JobSchedulerJobId. The given int is stored as a long in the job's extras under
 * JobSchedulerValueKey. Scheduling and constraints are left to the caller.
 */
using Xamarin.Essentials;
using Android.App.Job;
using ValdaRen.Droid.Helpers;
using Android.OS;
using Android.Content;
using Java.Lang;

namespace ValdaRen.Droid.Util
{
    public static class JobSchedulerHelpers
    {
        //JobScheduler
        public static JobInfo.Builder CreateJobInfoBuilderForOfflineScheduler(this Context context, int value)
        {
            // A fixed job id means that scheduling again replaces any pending job with that id.
            var componentName = context.GetComponentNameForJob<Droid.OfflineJobScheduler>();

            return new JobInfo
                .Builder(DroidConstants.JobSchedulerJobId, componentName)
                .SetJobInfoBuilderValue(value);
        }

        public static ComponentName GetComponentNameForJob<T>(this Context context)
            where T : JobService
        {
            // Class.FromType maps the managed JobService subclass to the Java class that
            // ComponentName needs.
            var jobServiceClass = Class.FromType(typeof(T));
            return new ComponentName(context, jobServiceClass);
        }

        public static JobInfo.Builder SetJobInfoBuilderValue(this JobInfo.Builder builder, int value)
        {
            var persistableBundle = new PersistableBundle();
            persistableBundle.PutLong(DroidConstants.JobSchedulerValueKey, value);
            builder.SetExtras(persistableBundle);

            return builder;
        }

    }
}
