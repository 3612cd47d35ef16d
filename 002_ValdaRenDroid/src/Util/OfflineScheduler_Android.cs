/*
 * Builds the job info from the context extension CreateJobInfoBuilderForOfflineScheduler and hands
 * it to the system JobScheduler.
 */
using Android.App.Job;
using Android.Content;
using ValdaRen.Manager;
using Xamarin.Forms;

[assembly: Dependency(typeof(ValdaRen.Droid.Util.OfflineScheduler_Android))]
namespace ValdaRen.Droid.Util
{
    /// <summary>
    /// Schedules the offline job (OfflineJobScheduler) with the device's job scheduler.
    /// </summary>
    public class OfflineScheduler_Android : IOfflineScheduler
    {
        public void OfflineJobScheduler()
        {
            var context = Android.App.Application.Context;
            var jobInfo = context.CreateJobInfoBuilderForOfflineScheduler(0).Build();
            // The cast is needed because GetSystemService returns a plain Java object.
            var jobScheduler = (JobScheduler)context.GetSystemService(Context.JobSchedulerService);
            jobScheduler.Schedule(jobInfo);
        }
    }
}
