using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using ValdaRen.Droid.Helpers;
using ValdaRen.Droid.Util;
using ValdaRen.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ValdaRen.Droid
{
    /// <summary>
    /// The start of the app: sets up Xamarin.Forms and the platform helpers, creates the sync account,
    /// and loads the shared App. A tapped download notification comes back here with its progress.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true,
        LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    // The browser's sign-in (WebAuthenticator) comes back here at the redirect address, on BaseURL's host.
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "http", DataHost = "127.0.0.1", DataPath = "/ExternalAuthentication/Redirect")]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Content authority of the offline sync; matches Resources/xml/syncadapter.xml.
        /// </summary>
        public const string AUTHORITY = "com.valdaren.app.offlinesync";

        /// <summary>
        /// Account type of the sync account; matches Resources/xml/syncadapter.xml.
        /// </summary>
        public const string ACCOUNT_TYPE = "com.valdaren.app";

        public const string ACCOUNT = "ValdaRen";

        /// <summary>
        /// The running activity, typed as Activity so callers cast when they need MainActivity.
        /// </summary>
        public static Activity Instance { get; private set; }

        /// <summary>
        /// The account the offline sync runs under; null until OnCreate has created it.
        /// </summary>
        public static Account SyncAccount { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;

            Forms.Init(this, savedInstanceState);
            Util.Platform.Init(this, savedInstanceState);

            SyncAccount = CreateSyncAccount(this);
            RegisterReceiver(new AlarmManager_Android_BroadCastReceiver(this), new IntentFilter(Intent.ActionBootCompleted));

            // The video player asks for free rotation while it is full screen and for portrait after.
            MessagingCenter.Subscribe<string>(this, StringConstants.AllowLandscapePortraitMsg, (sender) =>
            {
                RequestedOrientation = sender == "fullscreen" ? ScreenOrientation.Sensor : ScreenOrientation.Portrait;
            });

            LoadApplication(new App());
        }

        protected override void OnResume()
        {
            base.OnResume();
            Util.Platform.OnResume(Intent);
        }

        /// <summary>
        /// A tapped download notification brings its progress; any other intent is kept for OnResume.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Intent = intent;
            if (intent?.Extras != null && intent.Extras.ContainsKey(StringConstants.NotificationProgressTag))
            {
                int progress = intent.GetIntExtra(StringConstants.NotificationProgressTag, 0);
                (Xamarin.Forms.Application.Current as App)?.MoveToViewWhenUserClickedOnNotification(progress);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            LoginHelper.SetAuthenticationAgentContinuationEventArgs(requestCode, resultCode, data);
        }

        /// <summary>
        /// Back goes to the popup on top first; with none, to the page.
        /// </summary>
        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }

        /// <summary>
        /// Adds the sync account once and lets the offline sync run for it.
        /// </summary>
        static Account CreateSyncAccount(Context context)
        {
            var account = new Account(ACCOUNT, ACCOUNT_TYPE);
            var accountManager = AccountManager.FromContext(context);
            accountManager.AddAccountExplicitly(account, null, null);
            ContentResolver.SetIsSyncable(account, AUTHORITY, 1);
            return account;
        }
    }
}
