/*
 * Broadcast receiver that Android starts on the boot-completed broadcast and that other apps
 * cannot call. It has an empty constructor for the system and one that takes the main activity,
 * and OnReceive reads the intent extras only when an activity was given.
 */
using Android.App;
using Android.Content;
using ValdaRen.Droid.Helpers;
using Xamarin.Forms;

namespace ValdaRen.Droid.Util
{    
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class AlarmManager_Android_BroadCastReceiver : BroadcastReceiver
    {
        internal const string TAG = "OfflineSyncScheduler";
        internal Android.App.Activity Activity;

        public AlarmManager_Android_BroadCastReceiver()
        {
        }

        public AlarmManager_Android_BroadCastReceiver(MainActivity activity)
        {
            this.Activity = activity;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (Activity != null)
            {
                // Reads the job scheduler result stored under the shared key, and falls back to -1
                // when that key is missing.
                long offlineSyncResult = intent.Extras.GetLong(DroidConstants.JobSchedulerResultKey, -1);
            }
        }
    }
}
