// Stand-in for the Android Support libraries (Xamarin.Android.Support.v4, Xamarin.Android.Support.CustomTabs):
// NotificationCompat, NotificationManagerCompat, FileProvider, ContextCompat and CustomTabsActivityManager,
// the members 002 calls.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        /// <summary>Builds a notification.</summary>
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            /// <summary>
            /// The icon, large icon, colour and alert-once values are dropped in this stub, while
            /// the support library's Builder keeps them on the notification it builds.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetColor(int argb) => this;
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }

            /// <summary>
            /// The indeterminate flag is ignored here, whereas the library's Builder shows an
            /// indeterminate bar when it is true.
            /// </summary>
            public Builder SetProgress(int max, int progress, bool indeterminate)
            {
                notification.ProgressMax = max;
                notification.Progress = progress;
                return this;
            }

            /// <summary>A snapshot of what was set so far.</summary>
            public Notification Build() => new Notification
            {
                ChannelId = notification.ChannelId, Title = notification.Title, Text = notification.Text,
                ProgressMax = notification.ProgressMax, Progress = notification.Progress, ContentIntent = notification.ContentIntent,
                AutoCancel = notification.AutoCancel,
            };
        }
    }

    /// <summary>Posts to the device's notification manager.</summary>
    public class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager manager;

        NotificationManagerCompat(NotificationManager manager) { this.manager = manager; }

        public static NotificationManagerCompat From(Context context) =>
            new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public void Notify(int id, Notification notification) => manager.Notify(id, notification);
        public void Notify(string tag, int id, Notification notification) => manager.Notify(tag, id, notification);
        public void Cancel(int id) => manager.Cancel(id);
        public void Cancel(string tag, int id) => manager.Cancel(tag, id);
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>Shares the app's files as content:// URIs of its provider's authority.</summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Any path gives a URI in this stub; the library's FileProvider maps only files under
        /// roots named in the provider's paths metadata, and throws for others.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/" + System.Uri.EscapeUriString(file.Path.TrimStart('/')));
    }

    public static class ContextCompat
    {
        /// <summary>The colour of a colour resource; the app's colours are those of Resources/values/colors.xml.</summary>
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
    }
}

namespace Android.Support.CustomTabs
{
    /// <summary>Binds to a browser's Custom Tabs service: the device's browser (Android.Content.Browser) has one.</summary>
    public class CustomTabsActivityManager : Java.Lang.Object
    {
        public CustomTabsActivityManager(Activity activity) { }

        public bool BindService(string packageName = null) => (packageName ?? Android.Content.Browser.PackageName) == Android.Content.Browser.PackageName;
    }
}
