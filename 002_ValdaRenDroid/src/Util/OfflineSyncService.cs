/*
 * Connects the offline sync to the Android sync framework. The service creates one adapter and
 * returns that adapter's binder. The system then calls OnPerformSync on the adapter's own
 * background thread.
 */
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.OS;
using ValdaRen.Manager;

namespace ValdaRen.Droid.Util
{
    /// <summary>
    /// The sync adapter behind ContentResolver.RequestSync for MainActivity.AUTHORITY: pushes the
    /// progress kept while offline (SyncOfflineData).
    /// </summary>
    public class OfflineSyncAdapter : AbstractThreadedSyncAdapter
    {
        public OfflineSyncAdapter(Context context, bool autoInitialize) : base(context, autoInitialize)
        {
        }

        public override void OnPerformSync(Account account, Bundle extras, string authority, ContentProviderClient provider, SyncResult syncResult)
        {
            // Wait blocks the sync thread, so the sync stays running until the push finishes. A
            // failure surfaces as an AggregateException.
            ClientAbstractionLayer.Instance().GetDefaultClient().SyncOfflineData().Wait();
        }
    }

    /// <summary>
    /// Hands the system the offline sync adapter.
    /// </summary>
    [Service(Name = "com.valdaren.app.OfflineSyncService", Exported = true)]
    [IntentFilter(new[] { "android.content.SyncAdapter" })]
    [MetaData("android.content.SyncAdapter", Resource = "@xml/syncadapter")]
    public class OfflineSyncService : Service
    {
        // Static, so every binding shares one adapter even when the service is recreated.
        static OfflineSyncAdapter syncAdapter;

        public override void OnCreate()
        {
            base.OnCreate();
            if (syncAdapter == null)
            {
                syncAdapter = new OfflineSyncAdapter(ApplicationContext, true);
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            // Relies on OnCreate having run, which the system does before OnBind.
            return syncAdapter.SyncAdapterBinder;
        }
    }
}
