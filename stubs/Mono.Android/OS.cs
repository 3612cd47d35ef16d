// Stand-in for Mono.Android's Android.OS, Android.Runtime, Android.Net, Android.Provider, Android.Accounts,
// Android.Util and Android.Manifest: the members 002 calls. The main looper is the phone's main thread:
// Handler.Post queues work on it, and the host runs it (Looper.Loop, or RunPending in a test).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30
    }

    public static class Build
    {
        /// <summary>
        /// SdkInt here is settable and starts at Q (API level 29); on a device Build.VERSION.SdkInt
        /// is read-only and reports the device's own level.
        /// </summary>
        public static class VERSION
        {
            /// <summary>The API level of this device.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q;
        }
    }

    /// <summary>A key-value map of extras.</summary>
    public class BaseBundle : Java.Lang.Object
    {
        protected readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public long GetLong(string key, long defaultValue = 0) => values.TryGetValue(key, out var v) && v is long l ? l : defaultValue;
        public void PutLong(string key, long value) => values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public void PutInt(string key, int value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public void PutString(string key, string value) => values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        internal void Put(string key, object value) => values[key] = value;
    }

    public sealed class Bundle : BaseBundle
    {
        /// <summary>
        /// Empty is an ordinary writable bundle shared by every caller, so a Put on it is seen
        /// everywhere; Android's Bundle.Empty is immutable.
        /// </summary>
        public static readonly Bundle Empty = new Bundle();
    }

    public sealed class PersistableBundle : BaseBundle
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>
    /// A thread's message queue. The main looper belongs to the thread that prepared it (the one that
    /// creates the activities); a SynchronizationContext on that thread sends await continuations back to it,
    /// as on a phone.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        readonly object gate = new object();
        readonly List<(long due, long seq, Action action)> queue = new List<(long, long, Action)>();
        readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        long seq;
        bool quitting;

        Looper(Thread thread) { Thread = thread; }

        public static Looper MainLooper { get; private set; }

        public Thread Thread { get; }

        /// <summary>
        /// Only the main looper exists here, so other threads get null; Android gives a thread the
        /// looper it prepared for itself.
        /// </summary>
        public static Looper MyLooper() => MainLooper != null && MainLooper.Thread == Thread.CurrentThread ? MainLooper : null;

        /// <summary>Makes the calling thread the main thread, once.</summary>
        public static void PrepareMainLooper()
        {
            // A second call returns silently here; Android throws IllegalStateException when the
            // main looper is already prepared.
            if (MainLooper != null)
                return;
            MainLooper = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(MainLooper));
        }

        internal long Now => clock.ElapsedMilliseconds;

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (gate)
            {
                queue.Add((Now + Math.Max(0, delayMillis), seq++, action));
                Monitor.PulseAll(gate);
            }
        }

        Action TakeDue(int waitMillis)
        {
            lock (gate)
            {
                while (true)
                {
                    if (queue.Count > 0)
                    {
                        var next = queue.OrderBy(m => m.due).ThenBy(m => m.seq).First();
                        long wait = next.due - Now;
                        if (wait <= 0)
                        {
                            queue.Remove(next);
                            return next.action;
                        }
                        if (waitMillis == 0)
                            return null;
                        Monitor.Wait(gate, (int)Math.Min(wait, waitMillis < 0 ? int.MaxValue : waitMillis));
                    }
                    else
                    {
                        if (waitMillis == 0 || quitting)
                            return null;
                        Monitor.Wait(gate, waitMillis < 0 ? 50 : waitMillis);
                    }
                    if (quitting || waitMillis > 0)
                    {
                        waitMillis = 0;
                    }
                }
            }
        }

        /// <summary>Runs every message that is due now (and those they post that are due now); returns how many ran.</summary>
        public int RunPending()
        {
            int count = 0;
            Action action;
            while ((action = TakeDue(0)) != null)
            {
                action();
                count++;
            }
            return count;
        }

        /// <summary>Waits up to the given time for the next message to fall due and runs it; false when none did.</summary>
        public bool RunNext(TimeSpan wait)
        {
            var action = TakeDue((int)wait.TotalMilliseconds);
            if (action == null)
                return false;
            action();
            return true;
        }

        /// <summary>Runs the main thread's queue until Quit.</summary>
        public static void Loop()
        {
            // This stub throws InvalidOperationException and loops only the main thread; Android
            // throws RuntimeException and loops any thread that prepared a looper.
            var looper = MyLooper() ?? throw new InvalidOperationException("No Looper; Looper.PrepareMainLooper() wasn't called on this thread.");
            while (!looper.quitting)
                looper.RunNext(TimeSpan.FromMilliseconds(50));
        }

        /// <summary>
        /// Quitting the main looper is allowed here; Android throws IllegalStateException because
        /// the main thread may not quit.
        /// </summary>
        public void Quit()
        {
            lock (gate)
            {
                quitting = true;
                Monitor.PulseAll(gate);
            }
        }
    }

    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper looper;

        public LooperSynchronizationContext(Looper looper) { this.looper = looper; }

        public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state), 0);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == looper.Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                looper.Enqueue(() => { try { d(state); } finally { done.Set(); } }, 0);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>Posts work to a looper's queue.</summary>
    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler(Looper looper) { this.looper = looper; }

        public Looper Looper => looper;

        /// <summary>
        /// Post and PostDelayed return true even after Quit, and the work stays queued; Android
        /// returns false once the looper is quitting.
        /// </summary>
        public bool Post(Action action)
        {
            looper.Enqueue(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Enqueue(action, delayMillis);
            return true;
        }
    }

    /// <summary>Storage roots. The device's shared storage is a folder under $HOME.</summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDocuments = "Documents";

        /// <summary>The root of shared ("external") storage: $HOME/storage/emulated/0.</summary>
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "storage", "emulated", "0"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(string.IsNullOrEmpty(type) ? ExternalStorageDirectory.Path : Path.Combine(ExternalStorageDirectory.Path, type));
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    /// <summary>JNI access. There is no JVM here: lookups give a zero handle and writes do nothing.</summary>
    public static class JNIEnv
    {
        public static IntPtr FindClass(Type type) => IntPtr.Zero;
        public static IntPtr FindClass(string className) => IntPtr.Zero;
        public static IntPtr GetFieldID(IntPtr jclass, string name, string sig) => IntPtr.Zero;
        public static void SetField(IntPtr jobject, IntPtr jfieldID, int val) { }
    }
}

namespace Android.Net
{
    /// <summary>android.net.Uri: an immutable URI reference.</summary>
    public class Uri : Java.Lang.Object
    {
        readonly string uriString;

        Uri(string uriString) { this.uriString = uriString; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => uriString.Contains(":") ? uriString.Substring(0, uriString.IndexOf(':')) : null;

        public string Host => System.Uri.TryCreate(uriString, UriKind.Absolute, out var u) ? u.Host : null;

        public string Path => System.Uri.TryCreate(uriString, UriKind.Absolute, out var u) ? u.AbsolutePath : uriString;

        public override string ToString() => uriString;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
    }

    /// <summary>The active network is this machine's.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }
}

namespace Android.Provider
{
    public class Settings : Java.Lang.Object
    {
        /// <summary>System-wide device settings. The developer-options animation scale is 1 (on), as on a new phone.</summary>
        public sealed class Global : Java.Lang.Object
        {
            public const string AnimatorDurationScale = "animator_duration_scale";
            public const string TransitionAnimationScale = "transition_animation_scale";
            public const string WindowAnimationScale = "window_animation_scale";

            static readonly Dictionary<string, float> values = new Dictionary<string, float>
            {
                { AnimatorDurationScale, 1f }, { TransitionAnimationScale, 1f }, { WindowAnimationScale, 1f },
            };

            public static float GetFloat(Android.Content.ContentResolver resolver, string name, float def) =>
                values.TryGetValue(name, out var v) ? v : def;

            /// <summary>
            /// Writes succeed for any caller and stay in this process's static map; on a device a
            /// third-party app lacks WRITE_SECURE_SETTINGS and gets SecurityException.
            /// </summary>
            public static bool PutFloat(Android.Content.ContentResolver resolver, string name, float value)
            {
                values[name] = value;
                return true;
            }
        }
    }
}

namespace Android.Accounts
{
    public class Account : Java.Lang.Object
    {
        public Account(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public string Type { get; }
    }

    /// <summary>The device's accounts.</summary>
    public class AccountManager : Java.Lang.Object
    {
        static readonly AccountManager instance = new AccountManager();
        readonly List<Account> accounts = new List<Account>();

        public static AccountManager FromContext(Android.Content.Context context) => instance;
        public static AccountManager Get(Android.Content.Context context) => instance;

        /// <summary>Adds the account; false when one with that name and type is already there.</summary>
        public bool AddAccountExplicitly(Account account, string password, Android.OS.Bundle userdata)
        {
            // Password and userdata are not kept and no authenticator check is made; Android
            // throws SecurityException unless the caller's authenticator owns the account type.
            lock (accounts)
            {
                if (accounts.Any(a => a.Name == account.Name && a.Type == account.Type))
                    return false;
                accounts.Add(account);
                return true;
            }
        }

        public Account[] GetAccountsByType(string type)
        {
            lock (accounts)
                return accounts.Where(a => a.Type == type).ToArray();
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        /// <summary>
        /// Derived here by truncating Density × 160 (2.625 gives 420); Android keeps densityDpi as
        /// its own field, set by the system.
        /// </summary>
        public int DensityDpi => (int)(Density * 160);
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string Camera = "android.permission.CAMERA";
            public const string Internet = "android.permission.INTERNET";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
        }
    }
}
