using Android.App;
using Android.App.Job;
using System.Threading.Tasks;
using ValdaRen.Manager;

namespace ValdaRen.Droid
{
    /// <summary>
    /// The scheduled offline job: pushes the progress kept while offline (SyncOfflineData) and then
    /// tells the scheduler it is done.
    /// </summary>
    [Service(Name = "com.valdaren.app.OfflineJobScheduler", Permission = "android.permission.BIND_JOB_SERVICE", Exported = true)]
    public class OfflineJobScheduler : JobService
    {
        public override bool OnStartJob(JobParameters jobParams)
        {
            Task.Run(async () =>
            {
                await ClientAbstractionLayer.Instance().GetDefaultClient().SyncOfflineData();
                JobFinished(jobParams, false);
            });
            // The work goes on after this returns.
            return true;
        }

        public override bool OnStopJob(JobParameters jobParams)
        {
            return true;
        }
    }
}
