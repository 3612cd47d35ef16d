// Stand-in for Mono.Android's Android.App and Android.App.Job: the members 002 calls. Activities are driven
// by the host as Android drives them (PerformCreate, PerformStart, ... stand for the framework's calls);
// dialogs that are shown are listed where the host can show and press them; a scheduled job runs on the main
// thread when the app schedules it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    /// <summary>The app process's Application object.</summary>
    public class Application : ContextWrapper
    {
        static Application current;
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        /// <summary>The application context.</summary>
        public static Context Context => current ?? (current = new Application());

        internal static Application Current => (Application)Context;

        /// <summary>The installed app: its private folders (files and settings) exist, as on a phone.</summary>
        Application()
        {
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create);
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create);
        }

        public override Context ApplicationContext => this;

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks) callbacks.Add(callback);
        }

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            List<IActivityLifecycleCallbacks> list;
            lock (callbacks) list = callbacks.ToList();
            foreach (var callback in list)
                call(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    /// <summary>
    /// An activity. Android calls its lifecycle methods; on this machine the host does it through the
    /// Perform* methods, which also run the app's lifecycle callbacks, as the framework does.
    /// </summary>
    public class Activity : ContextWrapper
    {
        /// <summary>Android creates the app (Application.Context) and the main thread before any activity.</summary>
        public Activity()
        {
            Looper.PrepareMainLooper();
            _ = Application.Context;
        }

        public Intent Intent { get; set; } = new Intent(Android.Content.Intent.ActionMain);

        public Application Application => Application.Current;

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        /// <summary>Views added over the content (for example a full-screen video).</summary>
        public IList<Android.Views.View> ContentViews { get; } = new List<Android.Views.View>();

        /// <summary>
        /// The layout parameters are ignored, and the view is only listed, whereas Android adds it
        /// to the window's views.
        /// </summary>
        public void AddContentView(Android.Views.View view, Android.Views.ViewGroup.LayoutParams @params) => ContentViews.Add(view);

        /// <summary>
        /// Only IsFinishing is set, and no lifecycle calls follow, unlike Android, whose Finish
        /// goes on to pause, stop and destroy the activity.
        /// </summary>
        public virtual void Finish() => IsFinishing = true;

        /// <summary>The activity started for a result and the request code; the result comes back through OnActivityResult.</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
                action();
            else
                new Handler(Looper.MainLooper).Post(action);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        /// <summary>The activities created and not yet destroyed, the newest last.</summary>
        internal static IReadOnlyList<Activity> Running
        {
            get { lock (running) return running.ToList(); }
        }

        static readonly List<Activity> running = new List<Activity>();

        public void PerformCreate(Bundle savedInstanceState)
        {
            lock (running) running.Add(this);
            OnCreate(savedInstanceState);
            // On Android this callback runs inside the base OnCreate, so it runs before the rest
            // of an override that calls base first; here it runs after the whole OnCreate.
            Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        public void PerformStart()
        {
            OnStart();
            Application.Dispatch(c => c.OnActivityStarted(this));
        }

        public void PerformResume()
        {
            OnResume();
            Application.Dispatch(c => c.OnActivityResumed(this));
        }

        public void PerformPause()
        {
            OnPause();
            Application.Dispatch(c => c.OnActivityPaused(this));
        }

        public void PerformStop()
        {
            OnStop();
            Application.Dispatch(c => c.OnActivityStopped(this));
        }

        public void PerformDestroy()
        {
            OnDestroy();
            lock (running) running.Remove(this);
            Application.Dispatch(c => c.OnActivityDestroyed(this));
        }

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
    }

    /// <summary>A service of the app.</summary>
    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
    }

    /// <summary>A window-level dialog. The dialogs being shown are listed in <see cref="Showing"/>, top last.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        static readonly List<Dialog> showing = new List<Dialog>();

        public static IReadOnlyList<Dialog> Showing
        {
            get { lock (showing) return showing.ToList(); }
        }

        /// <summary>Raised when a dialog is shown (on the thread that showed it).</summary>
        public static event EventHandler DialogShown;

        public bool Cancelable { get; private set; } = true;
        public string Title { get; private set; }
        public bool IsShowing { get; private set; }

        public event EventHandler CancelEvent;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public virtual void SetTitle(string title) => Title = title;

        public virtual void Show()
        {
            lock (showing)
            {
                if (IsShowing)
                    return;
                IsShowing = true;
                showing.Add(this);
            }
            DialogShown?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            lock (showing)
            {
                IsShowing = false;
                showing.Remove(this);
            }
        }

        /// <summary>The back key or a touch outside: dismisses a cancelable dialog.</summary>
        public virtual void Cancel()
        {
            // This check stands for the back key and touches outside the dialog; Android's
            // Dialog.cancel() cancels even a dialog that is not cancelable.
            if (!Cancelable)
                return;
            Dismiss();
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>An alert dialog: title, message, up to three buttons or a list of items.</summary>
    public class AlertDialog : Dialog
    {
        readonly Dictionary<DialogButtonType, (string text, EventHandler<DialogClickEventArgs> handler)> buttons =
            new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();

        public string Message { get; private set; }
        public string[] Items { get; private set; }
        EventHandler<DialogClickEventArgs> itemsHandler;

        public void SetMessage(string message) => Message = message;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, text, handler);

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) =>
            buttons[(DialogButtonType)whichButton] = (text, handler);

        /// <summary>The dialog's button; null when it has none of that kind.</summary>
        public Android.Widget.Button GetButton(int whichButton)
        {
            // A new Button is made on every call, even before Show, while Android's GetButton
            // gives null until the dialog is shown and then the same view each time.
            if (!buttons.TryGetValue((DialogButtonType)whichButton, out var button))
                return null;
            var view = new Android.Widget.Button(Application.Context) { Text = button.text };
            view.Click += (s, e) =>
            {
                Dismiss();
                button.handler?.Invoke(this, new DialogClickEventArgs(whichButton));
            };
            return view;
        }

        /// <summary>Taps the list item at the position.</summary>
        public void PerformItemClick(int position)
        {
            Dismiss();
            itemsHandler?.Invoke(this, new DialogClickEventArgs(position));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Negative, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Neutral, text, handler); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.Items = items; dialog.itemsHandler = handler; return this; }
            public Builder SetOnCancelListener(EventHandler handler) { dialog.CancelEvent += handler; return this; }
            /// <summary>
            /// Every call returns the same dialog, unlike Android, whose Builder.create() makes a
            /// new AlertDialog each time.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public int ProgressMax { get; set; }
        public int Progress { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public bool AutoCancel { get; set; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>The status bar: notification channels and the notifications posted, by tag and id.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<(string tag, int id), Notification> active = new Dictionary<(string, int), Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A channel with the same id is replaced whole, whereas Android keeps an existing
            // channel's importance and updates only its name and description.
            lock (channels) channels[channel.Id] = channel;
        }

        /// <summary>The notifications now in the status bar.</summary>
        public IReadOnlyList<Notification> ActiveNotifications
        {
            get { lock (active) return active.Values.ToList(); }
        }

        public void Notify(int id, Notification notification) => Notify(null, id, notification);

        public void Notify(string tag, int id, Notification notification)
        {
            lock (active) active[(tag, id)] = notification;
        }

        /// <summary>The user taps the notification in the status bar: its intent is sent, and an auto-cancel one goes.</summary>
        public void Tap(Notification notification)
        {
            if (notification.AutoCancel)
                lock (active)
                    foreach (var key in active.Where(n => n.Value == notification).Select(n => n.Key).ToList())
                        active.Remove(key);
            notification.ContentIntent?.Send();
        }

        public void Cancel(int id) => Cancel(null, id);

        public void Cancel(string tag, int id)
        {
            lock (active) active.Remove((tag, id));
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }

    /// <summary>An intent to start later (when a notification is tapped).</summary>
    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent) { Intent = intent; }

        public Intent Intent { get; }

        /// <summary>
        /// The requestCode and flags are ignored, and each call gives a new PendingIntent, while
        /// Android reuses a matching one and applies the flags (UpdateCurrent replaces its extras).
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);

        /// <summary>
        /// Starts the intent as Android does: a single-top activity of the app that is on top gets it as a new
        /// intent (paused and resumed around it); anything else is started.
        /// </summary>
        public void Send()
        {
            var top = Activity.Running.LastOrDefault();
            if (top != null && Intent.Component == top.GetType()
                && top.GetType().GetCustomAttributes(typeof(ActivityAttribute), true).OfType<ActivityAttribute>().Any(a => a.LaunchMode == LaunchMode.SingleTop))
                new Handler(Looper.MainLooper).Post(() =>
                {
                    top.PerformPause();
                    top.PerformNewIntent(Intent);
                    top.PerformResume();
                });
            else
                Application.Context.StartActivity(Intent);
        }
    }
}

namespace Android.App.Job
{
    public class JobParameters : Java.Lang.Object
    {
        internal JobParameters(JobInfo job)
        {
            JobId = job.Id;
            Extras = job.Extras ?? new PersistableBundle();
        }

        public int JobId { get; }
        public PersistableBundle Extras { get; }
    }

    /// <summary>A job's description: its id, the JobService that runs it and its extras.</summary>
    public class JobInfo : Java.Lang.Object
    {
        public int Id { get; private set; }
        public ComponentName Service { get; private set; }
        public PersistableBundle Extras { get; private set; }
        public long IntervalMillis { get; private set; }
        public bool IsPeriodic => IntervalMillis > 0;

        public class Builder : Java.Lang.Object
        {
            readonly JobInfo job = new JobInfo();

            public Builder(int jobId, ComponentName jobService)
            {
                job.Id = jobId;
                job.Service = jobService;
            }

            public Builder SetExtras(PersistableBundle extras) { job.Extras = extras; return this; }
            public Builder SetPeriodic(long intervalMillis) { job.IntervalMillis = intervalMillis; return this; }
            /// <summary>
            /// The persisted setting and the required network type are ignored here, so the job
            /// runs whatever the network state, unlike on Android.
            /// </summary>
            public Builder SetPersisted(bool isPersisted) => this;
            public Builder SetRequiredNetworkType(NetworkType networkType) => this;
            public JobInfo Build() => job;
        }
    }

    public enum NetworkType
    {
        None = 0,
        Any = 1,
        Unmetered = 2,
    }

    /// <summary>The service that runs a scheduled job: OnStartJob runs on the main thread.</summary>
    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);

        /// <summary>
        /// This does nothing, whereas Android releases the job here and reschedules it when
        /// wantsReschedule is true.
        /// </summary>
        public void JobFinished(JobParameters @params, bool wantsReschedule) { }

        public override IBinder OnBind(Intent intent) => null;
    }

    /// <summary>
    /// The device's job scheduler. A scheduled job runs as soon as the main thread is free: its JobService
    /// is created and OnStartJob is called with the job's extras.
    /// </summary>
    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;
        public const int ResultFailure = 0;

        internal static readonly JobScheduler Instance = new JobScheduler();
        readonly Dictionary<int, JobInfo> pending = new Dictionary<int, JobInfo>();

        public IList<JobInfo> AllPendingJobs
        {
            get { lock (pending) return pending.Values.ToList(); }
        }

        public int Schedule(JobInfo job)
        {
            var type = job.Service?.Class?.ManagedType;
            if (type == null || !typeof(JobService).IsAssignableFrom(type))
                return ResultFailure;
            lock (pending) pending[job.Id] = job;
            // The job is posted only once, so a periodic job stays pending without running again,
            // unlike Android, which runs it once in each interval.
            new Handler(Looper.MainLooper).Post(() =>
            {
                lock (pending)
                {
                    if (!pending.TryGetValue(job.Id, out var current) || current != job)
                        return;
                    if (!job.IsPeriodic)
                        pending.Remove(job.Id);
                }
                var service = (JobService)Activator.CreateInstance(type, true);
                service.OnCreate();
                service.OnStartJob(new JobParameters(job));
            });
            return ResultSuccess;
        }

        public void Cancel(int jobId)
        {
            // Removing the job from pending is all this does; a job already started gets no
            // OnStopJob call, unlike Android, which stops it.
            lock (pending) pending.Remove(jobId);
        }
    }
}
