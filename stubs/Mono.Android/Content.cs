// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res: the members 002
// calls. The application's package name, version and label come from the AndroidManifest.xml beside the
// program, and string resources from Resources/values/strings.xml there, as the phone reads them from the APK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>The app's context: package, resources, system services, and activities started.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string AccessibilityService = "accessibility";
        public const string NotificationService = "notification";
        public const string JobSchedulerService = "jobscheduler";
        public const string AccountService = "account";

        static readonly List<Intent> startedActivities = new List<Intent>();

        public virtual string PackageName => Package.Current.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo();

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Resources Resources => Resources.System;

        public virtual Context ApplicationContext => Android.App.Application.Context;

        /// <summary>The intents of the activities started so far (there is no other app on this device to show them).</summary>
        public static IReadOnlyList<Intent> StartedActivities
        {
            get { lock (startedActivities) return startedActivities.ToList(); }
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case AccessibilityService: return new Android.Views.Accessibility.AccessibilityManager();
                case NotificationService: return Android.App.NotificationManager.Instance;
                case JobSchedulerService: return Android.App.Job.JobScheduler.Instance;
                // AccountService, like any name not listed, gives null here, unlike Android, which
                // returns the AccountManager for it.
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            // an intent for this app alone that none of its activities takes finds no activity, as on Android
            if (intent.Package == PackageName && intent.Component == null && !PackageManager.AppActivityFilters().Any(f => PackageManager.Matches(f, intent, 0)))
                throw new ActivityNotFoundException("No Activity found to handle " + intent.Data);
            lock (startedActivities)
                startedActivities.Add(intent);
            if (Browser.Opens(intent))
                _ = Browser.Load(new System.Uri(intent.Data.ToString()));
        }

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>The app's own folder on shared storage: Android/data/&lt;package&gt;/files, or its subfolder of that type.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, "files", type ?? string.Empty));

        /// <summary>The path of a database of this app: a file in the app's files folder.</summary>
        public virtual Java.IO.File GetDatabasePath(string name) =>
            new Java.IO.File(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), name));

        /// <summary>Deletes the database file and its journal; false when there was none.</summary>
        public virtual bool DeleteDatabase(string name)
        {
            var path = GetDatabasePath(name).Path;
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            foreach (var suffix in new[] { "-journal", "-wal", "-shm" })
                if (File.Exists(path + suffix))
                    File.Delete(path + suffix);
            return true;
        }

        /// <summary>The user granted every permission the manifest asks for on this device.</summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            BroadcastReceiver.Register(receiver, filter);
            // Always null here, unlike Android, which returns the current sticky broadcast
            // matching the filter, if there is one.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => BroadcastReceiver.Unregister(receiver);
    }

    public class ContextWrapper : Context
    {
    }

    /// <summary>The installed package as its manifest declares it.</summary>
    sealed class Package
    {
        static Package current;

        public string PackageName { get; private set; } = "com.valdaren.app";
        public string VersionName { get; private set; } = "1.0";
        public int VersionCode { get; private set; } = 1;
        public string Label { get; private set; } = string.Empty;

        public static Package Current => current ?? (current = Read());

        static Package Read()
        {
            var package = new Package();
            var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (!File.Exists(path))
                return package;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(path).Root;
            package.PackageName = (string)manifest.Attribute("package") ?? package.PackageName;
            package.VersionName = (string)manifest.Attribute(android + "versionName") ?? package.VersionName;
            if (int.TryParse((string)manifest.Attribute(android + "versionCode"), out var code))
                package.VersionCode = code;
            var label = (string)manifest.Element("application")?.Attribute(android + "label");
            package.Label = label != null && label.StartsWith("@string/") ? Resources.System.GetStringByName(label.Substring(8)) : label ?? string.Empty;
            return package;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2,
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ClearTask = 0x00008000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly List<string> categories = new List<string>();
        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public string Package { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Type Component { get; }
        /// <summary>
        /// An intent with no categories gives an empty collection here, unlike Android, where
        /// Categories is null until a category is added.
        /// </summary>
        public ICollection<string> Categories => categories;
        public Bundle Extras => extras;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }

        Intent Put(string name, object value)
        {
            (extras ?? (extras = new Bundle())).Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        public int GetIntExtra(string name, int defaultValue) => extras?.Get(name) is int i ? i : defaultValue;
        public string GetStringExtra(string name) => extras?.Get(name) as string;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras?.Get(name) is bool b ? b : defaultValue;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
    }

    /// <summary>Receives broadcast intents; those registered at run time get the matching broadcasts sent here.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> registered = new List<(BroadcastReceiver, IntentFilter)>();

        public abstract void OnReceive(Context context, Intent intent);

        internal static void Register(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (registered) registered.Add((receiver, filter));
        }

        internal static void Unregister(BroadcastReceiver receiver)
        {
            lock (registered) registered.RemoveAll(r => r.receiver == receiver);
        }

        /// <summary>Delivers a broadcast to the receivers registered for its action.</summary>
        public static void SendBroadcast(Context context, Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (registered)
                receivers = registered.Where(r => r.filter.Action == intent.Action).Select(r => r.receiver).ToList();
            // Receivers run at once on the caller's thread before SendBroadcast returns. Android
            // queues the broadcast and calls OnReceive later on the main thread.
            foreach (var receiver in receivers)
                receiver.OnReceive(context, intent);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Java.Lang.Class cls)
        {
            PackageName = context.PackageName;
            Class = cls;
        }

        public string PackageName { get; }
        public Java.Lang.Class Class { get; }
        public string ClassName => Class.Name;
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public class ContentProviderClient : Java.Lang.Object
    {
    }

    public class SyncResult : Java.Lang.Object
    {
    }

    /// <summary>A sync adapter: OnPerformSync runs on a worker thread when a sync is requested for its authority.</summary>
    public abstract class AbstractThreadedSyncAdapter : Java.Lang.Object
    {
        protected AbstractThreadedSyncAdapter(Context context, bool autoInitialize)
        {
            Context = context;
        }

        public Context Context { get; }

        public IBinder SyncAdapterBinder => new SyncAdapterBinderImpl(this);

        public abstract void OnPerformSync(Android.Accounts.Account account, Bundle extras, string authority, ContentProviderClient provider, SyncResult syncResult);

        internal sealed class SyncAdapterBinderImpl : Android.OS.Binder
        {
            public SyncAdapterBinderImpl(AbstractThreadedSyncAdapter adapter) { Adapter = adapter; }
            public AbstractThreadedSyncAdapter Adapter { get; }
        }
    }

    /// <summary>
    /// Content and sync requests. RequestSync runs the sync adapter of the authority: the app's service
    /// declared for "android.content.SyncAdapter" whose sync-adapter metadata names that authority
    /// (found in the app's assemblies), on a worker thread, as the phone's sync manager does.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        static readonly Dictionary<string, int> syncable = new Dictionary<string, int>();

        public static void SetIsSyncable(Android.Accounts.Account account, string authority, int syncable)
        {
            // The account is ignored and the setting is kept per authority only, unlike Android,
            // which keeps it for each account and authority pair.
            lock (ContentResolver.syncable) ContentResolver.syncable[authority] = syncable;
        }

        /// <summary>
        /// Empty body: the automatic-sync setting is not stored and changes nothing, unlike
        /// Android, which records it and starts syncs on its own when data changes.
        /// </summary>
        public static void SetSyncAutomatically(Android.Accounts.Account account, string authority, bool sync) { }

        public static void RequestSync(Android.Accounts.Account account, string authority, Bundle extras)
        {
            lock (syncable)
                if (syncable.TryGetValue(authority, out var s) && s == 0)
                    return;
            var serviceType = SyncServiceFor(authority);
            if (serviceType == null)
                return;
            // Each request makes a fresh service and runs the sync at once on the thread pool,
            // with no check of the account or the network. The service is never unbound or
            // destroyed, as Android would do once the sync ends.
            System.Threading.Tasks.Task.Run(() =>
            {
                var service = (Android.App.Service)Activator.CreateInstance(serviceType, true);
                service.OnCreate();
                var binder = service.OnBind(new Intent("android.content.SyncAdapter")) as AbstractThreadedSyncAdapter.SyncAdapterBinderImpl;
                binder?.Adapter.OnPerformSync(account, extras, authority, new ContentProviderClient(), new SyncResult());
            });
        }

        static Type SyncServiceFor(string authority)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => typeof(Android.App.Service).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    bool isSyncService = type.GetCustomAttributes<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains("android.content.SyncAdapter"));
                    var meta = type.GetCustomAttributes<Android.App.MetaDataAttribute>().FirstOrDefault(m => m.Name == "android.content.SyncAdapter");
                    if (isSyncService && meta?.Resource != null && SyncAdapterAuthority(meta.Resource) == authority)
                        return type;
                }
            }
            return null;
        }

        // The contentAuthority of res/xml/<name>.xml beside the program.
        static string SyncAdapterAuthority(string resource)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Resources", "xml", resource.Replace("@xml/", string.Empty) + ".xml");
            if (!File.Exists(path))
                return null;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return (string)XDocument.Load(path).Root.Attribute(android + "contentAuthority");
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128,
        MatchDefaultOnly = 65536,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        FullSensor = 10,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        Keyboard = 16,
        KeyboardHidden = 32,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        Locale = 4,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string LoadLabel(PackageManager pm) => Package.Current.Label;
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }

    /// <summary>
    /// The installed packages: this app, whose activities take the intents their [IntentFilter]s declare, and the
    /// apps installed on the phone (Install), each viewing the files of the MIME types it was installed for.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        static readonly Dictionary<string, string[]> apps = new Dictionary<string, string[]>();

        /// <summary>Installs an app that views (ACTION_VIEW, default category) files of these MIME types ("type/*" for a whole kind).</summary>
        public static void Install(string packageName, params string[] mimeTypes)
        {
            lock (apps) apps[packageName] = mimeTypes;
        }

        public static void Uninstall(string packageName)
        {
            lock (apps) apps.Remove(packageName);
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var package = Package.Current;
            if (packageName != package.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = package.PackageName, VersionName = package.VersionName, VersionCode = package.VersionCode };
        }

        /// <summary>The activities that take the intent: the app's own whose filters match it, and the installed viewers of its type.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // Each match yields an empty ResolveInfo with no activity or package details, unlike
            // Android's, which describes the activity found. Here callers can only count the
            // matches.
            var found = AppActivityFilters().Where(f => Matches(f, intent, flags)).Select(f => new ResolveInfo()).ToList();
            lock (apps)
                found.AddRange(apps.Values.Where(types => intent.Action == Intent.ActionView && intent.Type != null
                    && types.Any(t => t == "*/*" || t == intent.Type || (t.EndsWith("/*") && intent.Type.StartsWith(t.TrimEnd('*')))))
                    .Select(t => new ResolveInfo()));
            return found;
        }

        // An app activity's filter takes an intent of its action and categories (the default one for MatchDefaultOnly), with
        // no data or data of one of its schemes (and of its host and path, where it names them); these filters name no
        // MIME type, so they take no typed intent.
        internal static bool Matches(Android.App.IntentFilterAttribute filter, Intent intent, PackageInfoFlags flags)
        {
            var categories = filter.Categories ?? new string[0];
            var schemes = (filter.DataSchemes ?? new string[0]).Concat(filter.DataScheme != null ? new[] { filter.DataScheme } : new string[0]).ToList();
            return filter.Actions.Contains(intent.Action) && intent.Categories.All(categories.Contains)
                && (!flags.HasFlag(PackageInfoFlags.MatchDefaultOnly) || categories.Contains(Intent.CategoryDefault))
                && intent.Type == null && (intent.Data == null ? schemes.Count == 0 : schemes.Contains(intent.Data.Scheme, StringComparer.OrdinalIgnoreCase)
                    && (filter.DataHost == null || string.Equals(filter.DataHost, intent.Data.Host, StringComparison.OrdinalIgnoreCase))
                    && (filter.DataPath == null || filter.DataPath == intent.Data.Path));
        }

        internal static IEnumerable<Android.App.IntentFilterAttribute> AppActivityFilters()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => t.GetCustomAttribute<Android.App.ActivityAttribute>() != null))
                    foreach (var filter in type.GetCustomAttributes<Android.App.IntentFilterAttribute>())
                        yield return filter;
            }
        }

        public class NameNotFoundException : Java.Lang.Throwable
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    /// <summary>The device's configuration. A phone's smallest width is 360 dp; a tablet's is 600 dp or more.</summary>
    public class Configuration : Java.Lang.Object
    {
        public int SmallestScreenWidthDp { get; set; } = 360;
        public int ScreenWidthDp { get; set; } = 360;
        public int ScreenHeightDp { get; set; } = 640;
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int defaultColor) { DefaultColor = defaultColor; }
        public int DefaultColor { get; }
    }

    /// <summary>
    /// The app's resources. Ids are those of the app's generated Resource class; a string's value is read from
    /// Resources/values/strings.xml beside the program, as the phone reads it from the APK.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        static Dictionary<string, string> strings;

        /// <summary>
        /// Context.Resources returns this same object, so the app's strings and colours are read
        /// through it. On Android, Resources.System holds only the framework's resources and none
        /// of the app's.
        /// </summary>
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { Density = 3f, WidthPixels = 1080, HeightPixels = 1920 };

        public Configuration Configuration { get; } = new Configuration();

        /// <summary>Makes this device a tablet (smallest width 800 dp at density 2) or a phone (360 dp at density 3).</summary>
        public void SetTablet(bool tablet)
        {
            Configuration.SmallestScreenWidthDp = tablet ? 800 : 360;
            Configuration.ScreenWidthDp = tablet ? 800 : 360;
            Configuration.ScreenHeightDp = tablet ? 1280 : 640;
            DisplayMetrics.Density = tablet ? 2f : 3f;
            DisplayMetrics.WidthPixels = tablet ? 1600 : 1080;
            DisplayMetrics.HeightPixels = tablet ? 2560 : 1920;
        }

        public string GetString(int id)
        {
            var name = ResourceName("String", id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            return GetStringByName(name);
        }

        /// <summary>A colour resource's value (Resources/values/colors.xml, "#RRGGBB" or "#AARRGGBB") as ARGB.</summary>
        public int GetColor(int id)
        {
            var name = ResourceName("Color", id) ?? throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));
            var path = Path.Combine(AppContext.BaseDirectory, "Resources", "values", "colors.xml");
            var value = File.Exists(path)
                ? XDocument.Load(path).Root.Elements("color").Where(c => (string)c.Attribute("name") == name).Select(c => c.Value.Trim()).FirstOrDefault()
                : null;
            if (value == null || !value.StartsWith("#"))
                throw new NotFoundException("Color resource " + name);
            var argb = Convert.ToUInt32(value.Substring(1), 16);
            return unchecked((int)(value.Length == 7 ? 0xFF000000 | argb : argb));
        }

        /// <summary>
        /// Any id, even one that no resource has, gives a drawable here, unlike Android, which
        /// throws Resources.NotFoundException for an unknown id.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable { Id = id };

        internal string GetStringByName(string name)
        {
            if (strings == null)
            {
                var table = new Dictionary<string, string>();
                var path = Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml");
                if (File.Exists(path))
                    foreach (var s in XDocument.Load(path).Root.Elements("string"))
                        table[(string)s.Attribute("name")] = s.Value;
                strings = table;
            }
            return strings.TryGetValue(name, out var value) ? value : throw new NotFoundException("String resource " + name);
        }

        /// <summary>The id of a resource of the given kind ("Drawable", "String", ...) by name in the app's Resource class; 0 if none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored, and the Resource class of every assembly is searched, unlike
            // Android, which looks only in the named package.
            foreach (var kind in ResourceClasses(char.ToUpperInvariant(defType[0]) + defType.Substring(1)))
            {
                var field = kind.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (field != null)
                    return (int)field.GetValue(null);
            }
            return 0;
        }

        static string ResourceName(string kind, int id)
        {
            foreach (var type in ResourceClasses(kind))
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (field.FieldType == typeof(int) && (int)field.GetValue(null) == id)
                        return field.Name;
            return null;
        }

        static IEnumerable<Type> ResourceClasses(string kind)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var attribute = assembly.GetCustomAttributes().FirstOrDefault(a => a.GetType().FullName == "Android.Runtime.ResourceDesignerAttribute");
                if (attribute == null)
                    continue;
                var className = (string)attribute.GetType().GetProperty("FullName").GetValue(attribute);
                var nested = assembly.GetType(className + "+" + kind);
                if (nested != null)
                    yield return nested;
            }
        }

        public class NotFoundException : Java.Lang.Throwable
        {
            public NotFoundException(string message) : base(message) { }
        }

    }
}

namespace Android.Runtime
{
    /// <summary>Names an assembly's generated Resource class, as Xamarin.Android's build writes it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    /// <summary>Fixes up library resource ids at run time on a phone; the app's ids here are final.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
