/*
 * Asks Android's sync framework to run a sync for MainActivity's sync account and authority, with
 * no extras. When no sync account has been set, no request is made.
 */
using Android.Accounts;
using Android.Content;
using Android.OS;
using ValdaRen.Manager;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.SyncManagerAndroid))]
namespace ValdaRen.Droid.Util
{
    public class SyncManagerAndroid : ISyncManager
    {
        public SyncManagerAndroid()
        {

        }

        public void PerformSync()
        {
            if (MainActivity.SyncAccount != null)
            {
                ContentResolver.RequestSync(MainActivity.SyncAccount, MainActivity.AUTHORITY, Bundle.Empty);
            }
        }
    }
}
