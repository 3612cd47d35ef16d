// Stand-in for Xamarin.Forms' FormsAppCompatActivity: the activity that hosts the Xamarin.Forms
// Application. It starts, sleeps and resumes the Application with the activity's lifecycle, passes the back
// key to the shown page, shows the pages (PagePresenter), and shows the pages' alerts and action sheets as Android dialogs.
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using FormsApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        FormsApplication application;
        PagePresenter presenter;
        bool started;
        bool paused;

        protected void LoadApplication(FormsApplication application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            FormsApplication.SetCurrentApplication(application);
            presenter = new PagePresenter(application, this);
            presenter.Refresh();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (sender, arguments) => ShowAlert(arguments));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (sender, arguments) => ShowActionSheet(arguments));
        }

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected override void OnStart()
        {
            base.OnStart();
            if (!started && application != null)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused && application != null)
                application.SendResume();
            paused = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            base.OnDestroy();
        }

        /// <summary>The back key goes to the top modal page, else the main page; unhandled, it closes a modal page or the activity.</summary>
        public override void OnBackPressed()
        {
            var mainPage = application?.MainPage;
            if (mainPage != null)
            {
                var modalStack = mainPage.Navigation.ModalStack;
                var top = modalStack.Count > 0 ? modalStack.Last() : mainPage;
                if (top.SendBackButtonPressed())
                    return;
                if (modalStack.Count > 0)
                {
                    mainPage.Navigation.PopModalAsync();
                    return;
                }
            }
            base.OnBackPressed();
        }

        void ShowAlert(AlertArguments arguments)
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(arguments.Title);
            builder.SetMessage(arguments.Message);
            if (arguments.Accept != null)
                builder.SetPositiveButton(arguments.Accept, (o, e) => arguments.SetResult(true));
            builder.SetNegativeButton(arguments.Cancel, (o, e) => arguments.SetResult(false));
            builder.SetOnCancelListener((o, e) => arguments.SetResult(false));
            builder.Create().Show();
        }

        void ShowActionSheet(ActionSheetArguments arguments)
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(arguments.Title);
            var items = arguments.Buttons.ToArray();
            builder.SetItems(items, (o, e) => arguments.SetResult(items[e.Which]));
            if (arguments.Cancel != null)
                builder.SetPositiveButton(arguments.Cancel, (o, e) => arguments.SetResult(arguments.Cancel));
            if (arguments.Destruction != null)
                builder.SetNegativeButton(arguments.Destruction, (o, e) => arguments.SetResult(arguments.Destruction));
            builder.SetOnCancelListener((o, e) => arguments.SetResult(arguments.Cancel));
            builder.Create().Show();
        }
    }
}
