/*
 * Builds the app shell and switches what it shows as the user logs in and out. The constructor
 * loads the embedded config once, checks the deployment strings, starts login on the default
 * client, and builds the single shared MasterDetailsView that every later screen change reuses.
 * SetMainPageToLogin and MoveToCoursesViewAfterLogin replace only that view's Detail page, so the
 * constructor must succeed before either is called. Notification taps read the same view back
 * through NavRootpage to push a page, and SignoutUser clears stored data between closing and
 * reopening the database connection.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using ValdaRen.View;

using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.LocResources;
using ValdaRen.Manager.ErrorManager;
using Microsoft.Identity.Client;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using ValdaRen.Model;
using Newtonsoft.Json;
using ValdaRen.ViewModel;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace ValdaRen
{
    public partial class App : Application
    {
        public static string UserName = "";
        /// <summary>
        /// Set to the shared masterDetailsView by SetMainPageToLogin; the notification methods cast
        /// it back to MasterDetailsView and do nothing if that cast fails.
        /// </summary>
        public static Page NavRootpage;
        public static Task Page { get; internal set; }

        // Global properties
        private static MasterDetailsView masterDetailsView { get; set; }
        /// <summary>
        /// Parsed once from AppPrimaryColor in the constructor and reused for the bar of every
        /// NavigationPage built afterwards.
        /// </summary>
        private static Color NavBarColor { get; set; }

        /// <summary>
        /// Setup failures are logged, and an alert is shown only if a MainPage already exists;
        /// otherwise the app is left with no main page.
        /// </summary>
        public App(IPlatformParameters parent = null)
        {
            InitializeComponent();

            // Resize makes the Android window shrink when the soft keyboard opens rather than
            // panning the content.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(),
                    Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

            Assembly assembly = typeof(App).GetTypeInfo().Assembly;
            try
            {

                // The null check keeps the settings from being loaded again if App is constructed
                // a second time.
                if (PCLAppConfig.ConfigurationManager.AppSettings == null)
                {
                    // The resource name must match the embedded app.config in this assembly, or
                    // the stream is null and initialisation fails into the catch.
                    PCLAppConfig.ConfigurationManager.Initialise(assembly.GetManifestResourceStream("ValdaRen.app.config"));
                }

                // Runs before the colour is parsed, because the next steps read values from
                // DeploymentConstants.
                DeploymentConstants.CheckDeploymentStrings();
                
                ClientAbstractionLayer.Instance().GetDefaultClient().InitializeLogin();
                
                NavBarColor = Color.FromHex(DeploymentConstants.AppPrimaryColor);
                
                masterDetailsView = new MasterDetailsView();
                masterDetailsView.Master.IconImageSource = "learn.png";
                masterDetailsView.Master.IconImageSource.AutomationId = "HamburgerAutomationID";
                
                // Finally set the MainPage
                SetMainPageToLogin();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on App launch: ", ex);
                if (Application.Current.MainPage != null)
                    Application.Current.MainPage.DisplayAlert(AppResource.FatalErrorTitle, ex.Message, AppResource.OKTitle);
            }
        }

        /// <summary>
        /// A fresh MainViewModel is created on each call, so any earlier main page state is
        /// discarded. This needs masterDetailsView from the constructor, or it throws before
        /// anything is shown.
        /// </summary>
        public static void SetMainPageToLogin()
        {
            CoursesViewModelLocator.MainModelVM = new MainViewModel();
            
            MainPage page = new MainPage();
            masterDetailsView.Detail = new NavigationPage(page)
            {
                BarBackgroundColor = NavBarColor,
                BarTextColor = UtilityHelper.GetColorFromKey("AppHeaderTextColor")
            };
            
            // Swiping is disabled so the menu cannot be opened before login;
            // MoveToCoursesViewAfterLogin turns it back on.
            masterDetailsView.IsGestureEnabled = false;
            NavRootpage = masterDetailsView;
            Application.Current.MainPage = NavRootpage;
            // MainPageModel returns the view model created above, so the loading flag is set on
            // the page that is about to start.
            CoursesViewModelLocator.MainPageModel.IsLoading = true;
            page.InvokeApp();
            (masterDetailsView.Master as MasterView)?.SetMenuItemsWithLocalization();
        }

        public static void MoveToCoursesViewAfterLogin()
        {
            // Runs on the main thread because it replaces pages and changes the menu.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Shows a placeholder name until the profile data fills in the real one.
                CoursesViewModelLocator.CoursesViewModel.SetUserFirstName(AppResource.BlankUsername);
                SetProfileDetails();
                // Replacing the view model here means TabbedView and its children start from new
                // course state after each login.
                CoursesViewModelLocator.CoursesModelVM = new CoursesViewModel();
                masterDetailsView.Detail = new NavigationPage(new TabbedView())
                {
                    BarBackgroundColor = NavBarColor,
                    BarTextColor = UtilityHelper.GetColorFromKey("AppHeaderTextColor")
                };
                

                masterDetailsView.FlowDirection = StringConstants.FlexDirection;
                masterDetailsView.IsGestureEnabled = true;
                (masterDetailsView.Master as MasterView)?.SetMenuItemsWithLocalization();
            });
        }

        /// <summary>
        /// The direct cast throws if Master is not a MasterView; the null check only guards against
        /// a missing Master.
        /// </summary>
        private static void SetProfileDetails()
        {
            var masterView = (MasterView)masterDetailsView.Master;
            if (masterView != null)
                masterView.SetProfileData();
        }

        private static void SyncOfflineData()
        {
            ClientAbstractionLayer.Instance().GetDefaultClient().SyncOfflineData();
        }

        /// <summary>
        /// Any App Center start-up exception is caught and ignored, so tracking problems never stop
        /// the app from starting.
        /// </summary>
        protected override void OnStart()
        {
            try
            {
                // Handle when your app starts
                AppCenterAppTracking.InitiateAppCenterSDK(StringConstants.AppCenterAppId);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// If progress equals NotificationProgress, DownloadsView opens unless the top page is
        /// already titled as Downloads. For any other value, LessonsView opens for ClickedCourse
        /// unless the top page title matches the course name, ignoring case. Errors such as a null
        /// ClickedCourse or Title are logged.
        /// </summary>
        public void MoveToViewWhenUserClickedOnNotification(int progress)
        {
            try
            {
                MasterDetailsView masterDetailsView = App.NavRootpage as MasterDetailsView;
                if (masterDetailsView != null && masterDetailsView.Detail != null && masterDetailsView.Detail.Navigation != null)
                {
                    var navigationStack = masterDetailsView.Detail?.Navigation?.NavigationStack;
                    if (navigationStack != null && navigationStack.Count > 0)
                    {
                        // The last entry of the navigation stack is the page currently visible.
                        int index = navigationStack.Count - 1;
                        Page pageview = navigationStack[index] as Page;
                        if (pageview != null && progress == StringConstants.NotificationProgress)
                        {
                            if (pageview.Title != AppResource.DownloadsMenuTitle)
                                ShowView(new DownloadsView());
                        }
                        else if (pageview != null && pageview.Title.ToUpper() != CoursesViewModel.ClickedCourse.Name.ToUpper())
                            ShowView(new LessonsView(CoursesViewModel.ClickedCourse, null));
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException("Error in App.MoveToViewWhenUserClickedOnNotification: ", ex);
            }
        }

        /// <summary>
        /// Returns to the root of the Detail navigation and then pushes the new page, so it sits
        /// directly above the root.
        /// </summary>
        private void ShowView(Page page)
        {
            MasterDetailsView masterDetailsView = App.NavRootpage as MasterDetailsView;
            if (masterDetailsView != null && masterDetailsView.Detail != null && masterDetailsView.Detail.Navigation != null)
            {
                masterDetailsView.Detail.Navigation.PopToRootAsync();
                masterDetailsView.Detail.Navigation.PushAsync(page);
            }
        }

        /// <summary>
        /// Order matters: the logged-in flag is cleared first, and the connection is closed before
        /// the database and offline content are cleared. It is reopened at the end so later
        /// database calls still find an open connection.
        /// </summary>
        public static async Task SignoutUser()
        {
            Settings.IsLoggedIn = false;
            DBAbstractionLayer.Instance().GetDefaultDB().CloseDatabaseConnection();
            await DependencyService.Get<IClearData>().ClearDB();
            await DependencyService.Get<IClearData>().ClearOfflineContent();
            // The stored user token is removed before the settings are cleared.
            AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
            Settings.ClearSettings();
            DependencyService.Get<IClearData>().ClearCache();
            DBAbstractionLayer.Instance().GetDefaultDB().OpenDatabaseConnection();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
