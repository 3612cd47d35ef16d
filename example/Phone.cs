// The phone: it creates MainActivity and takes it through its lifecycle as Android does, runs the main
// thread's loop, and passes touch (tap, type, back) to the screen. The example and the tests drive it.
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using ValdaRen.Droid;

namespace ValdaRen.Example
{
    public sealed class Phone
    {
        public MainActivity Activity { get; private set; }

        SynchronizationContext main;

        /// <summary>The last toast shown, until the next touch.</summary>
        public string Toast { get; set; }

        /// <summary>How many activities had been started before the last touch; those started since show under the screen.</summary>
        int startedBefore;

        static NotificationManager StatusBar => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        /// <summary>Starts the app as the launcher does: MainActivity through OnCreate (then <paramref name="loaded"/>), OnStart and OnResume.</summary>
        public void Start(bool tablet = false, Action loaded = null)
        {
            Looper.PrepareMainLooper();
            main = SynchronizationContext.Current;
            Android.Content.Res.Resources.System.SetTablet(tablet);
            Android.Widget.Toast.ToastShown += text => Toast = text;
            Activity = new MainActivity();
            Activity.PerformCreate(null);
            loaded?.Invoke();
            Activity.PerformStart();
            Activity.PerformResume();
            Settle();
        }

        /// <summary>The user closes the app and opens it again: dialogs and popups go, the activity is destroyed and a new one launched.</summary>
        public void Relaunch()
        {
            SynchronizationContext.SetSynchronizationContext(main);
            foreach (var dialog in Android.App.Dialog.Showing)
                dialog.Dismiss();
            foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Reverse())
                Rg.Plugins.Popup.Extensions.NavigationExtensions.RemovePopupPageAsync(popup.Navigation, popup, false);
            Activity.PerformPause();
            Activity.PerformStop();
            Activity.PerformDestroy();
            Toast = null;
            Activity = new MainActivity();
            Activity.PerformCreate(null);
            Activity.PerformStart();
            Activity.PerformResume();
            Settle();
        }

        /// <summary>The app goes to the background and stops, as when the user leaves it.</summary>
        public void Stop()
        {
            Activity.PerformPause();
            Activity.PerformStop();
            Settle();
        }

        /// <summary>Runs the main thread until nothing has been due for the quiet time (or the limit passes).</summary>
        public void Settle(int quietMillis = 300, int limitMillis = 15000)
        {
            // whichever thread touches the phone acts as its main thread: awaits come back to the main queue
            SynchronizationContext.SetSynchronizationContext(main);
            var looper = Looper.MainLooper;
            var start = DateTime.UtcNow;
            var quietSince = DateTime.UtcNow;
            while ((DateTime.UtcNow - start).TotalMilliseconds < limitMillis)
            {
                if (looper.RunNext(TimeSpan.FromMilliseconds(20)))
                    quietSince = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMillis)
                    return;
            }
        }

        /// <summary>The dialog on top of the screen, if one shows.</summary>
        public static AlertDialog Dialog => Android.App.Dialog.Showing.OfType<AlertDialog>().LastOrDefault();

        /// <summary>The screen as text: a dialog over the page, the page, a toast, a sign-in page, what the app started outside itself, and the status bar's notifications.</summary>
        public string Read()
        {
            var text = Screen.Render();
            var dialog = Dialog;
            if (dialog != null)
            {
                text += "-- dialog: " + dialog.Title + "\n" + (dialog.Message == null ? "" : dialog.Message + "\n");
                foreach (var which in new[] { DialogButtonType.Positive, DialogButtonType.Neutral, DialogButtonType.Negative })
                    if (dialog.GetButton((int)which) is Button button)
                        text += "[button " + button.Text + "]\n";
                foreach (var item in dialog.Items ?? new string[0])
                    text += "[item " + item + "]\n";
            }
            if (Toast != null)
                text += "-- toast: " + Toast + "\n";
            if (Xamarin.Auth.WebRedirectAuthenticator.IsShowing)
                text += "-- sign-in page\n";
            foreach (var intent in Context.StartedActivities.Skip(startedBefore))
                text += "-- started: " + Describe(intent) + "\n";
            foreach (var notification in StatusBar.ActiveNotifications)
                text += "-- notification: " + notification.Title + ": " + notification.Text + "\n";
            return text;
        }

        /// <summary>An intent as text: its action, data, type and categories (Android's own names shortened), and a chooser's target.</summary>
        static string Describe(Intent intent) =>
            string.Join(" ", new[] { intent.Action, intent.Data?.ToString(), intent.Type }.Concat(intent.Categories).Where(s => s != null)
                .Select(s => s.StartsWith("android.intent.") ? s.Substring(s.LastIndexOf('.') + 1) : s))
            + (intent.Extras?.Get(Intent.ExtraIntent) is Intent target ? " (" + Describe(target) + ")" : "");

        /// <summary>What a touch does first: the main thread takes it, and the last toast and started activities go.</summary>
        void Touch()
        {
            SynchronizationContext.SetSynchronizationContext(main);
            Toast = null;
            startedBefore = Context.StartedActivities.Count;
        }

        /// <summary>Taps a control by AutomationId, x:Name or text (the nth of those that fit); a dialog's button or item first when one shows.</summary>
        public bool Tap(string what, int nth = 1)
        {
            Touch();
            var dialog = Dialog;
            bool done;
            if (dialog != null)
            {
                var button = new[] { DialogButtonType.Positive, DialogButtonType.Neutral, DialogButtonType.Negative }
                    .Select(w => dialog.GetButton((int)w)).FirstOrDefault(b => b != null && b.Text == what);
                int item = Array.IndexOf(dialog.Items ?? new string[0], what);
                if (button != null)
                    done = button.PerformClick();
                else if (item >= 0)
                {
                    dialog.PerformItemClick(item);
                    done = true;
                }
                else
                    done = false;
            }
            else
                done = Screen.Tap(what, nth);
            Settle();
            return done;
        }

        /// <summary>Taps a list row (or a collection's item) that shows the text, beside its controls.</summary>
        public bool TapRow(string what)
        {
            Touch();
            var done = Screen.TapRow(what);
            Settle();
            return done;
        }

        /// <summary>Taps the status bar's notification whose title or text is (else holds) the text.</summary>
        public bool TapNotification(string what)
        {
            Touch();
            var all = StatusBar.ActiveNotifications;
            var notification = all.FirstOrDefault(n => n.Title == what || n.Text == what)
                ?? all.FirstOrDefault(n => n.Title?.Contains(what) == true || n.Text?.Contains(what) == true);
            if (notification != null)
                StatusBar.Tap(notification);
            Settle();
            return notification != null;
        }

        /// <summary>Switches the phone's network connection on or off.</summary>
        public void Network(bool on)
        {
            Touch();
            Plugin.Connectivity.CrossConnectivity.Current.IsConnected = on;
            Settle();
        }

        /// <summary>Types into an entry found by AutomationId, x:Name or text (the nth of those that fit), then presses return.</summary>
        public bool Type(string what, string text, int nth = 1)
        {
            Touch();
            var done = Screen.Type(what, text, nth);
            Settle();
            return done;
        }

        /// <summary>Pulls a list (AutomationId, x:Name) down to refresh it.</summary>
        public bool Pull(string what)
        {
            Touch();
            var done = Screen.Pull(what);
            Settle();
            return done;
        }

        /// <summary>
        /// The video on screen plays to its end. Nothing plays it here: the player page's WebView makes the calls its
        /// script makes on the player's ended event (AzureMediaPlayer's _ampEventHandler) to the interface the app
        /// added, with the player's time (unknown here, so 0).
        /// </summary>
        public bool VideoEnd()
        {
            Touch();
            var player = Screen.Controls(Screen.Top).Select(c => c.Item1).OfType<ValdaRen.View.ContentViews.JSEnabledWebView>().FirstOrDefault();
            var page = player == null ? null : (Xamarin.Forms.Platform.Android.Platform.GetRenderer(player)?.View as Android.Views.ViewGroup)?.GetChildAt(0) as Android.Webkit.WebView;
            var done = page != null && page.CallInterface("jsBridge", "invokeActionUpdate", "ended", 0) && page.CallInterface("jsBridge", "invokeAction", "ended", 0);
            Settle();
            return done;
        }

        /// <summary>The hardware back button: closes a dialog or the side menu, else goes to the activity.</summary>
        public void Back()
        {
            Touch();
            var dialog = Dialog;
            if (dialog != null)
                dialog.Cancel();
            else if (Xamarin.Auth.WebRedirectAuthenticator.SendBackPressed())
            {
                // a sign-in page in front of the app takes the back key
            }
            else if (Xamarin.Forms.Application.Current?.MainPage is Xamarin.Forms.FlyoutPage menu && menu.IsPresented)
                menu.IsPresented = false; // an open drawer takes the back key, as Android's DrawerLayout does
            else
                Activity.OnBackPressed();
            Settle();
        }
    }
}
