/*
 * Drives app start-up from a single page: it opens the local database, makes sure a UI language is
 * chosen, obtains a login token silently, and then decides whether the user goes to the courses
 * view or must finish a profile first. InvokeApp is the entry point; it leads to AcquireToken and
 * then StartView, or it first shows a language picker whose MessagingCenter reply resumes that
 * same chain. When the silent token attempt fails, a welcome or pre-login page is pushed modally,
 * and a token later delivered through NavigateViewHandling restarts StartView. Login and profile
 * state is kept in Settings and shared through CoursesViewModelLocator.MainPageModel and the
 * static ShouldExitApp flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Model;
using ValdaRen.View;
using ValdaRen.View.ContentViews;
using Plugin.Connectivity;
using ValdaRen.Manager.ErrorManager;

namespace ValdaRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : BaseContentView, IViewUpdateListener
    {

        #region Private Declarations
        IClientConfigurationManager clientConfigurationManager;
        bool Retry { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor to initialize components
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            
            NavigationPage.SetHasNavigationBar(this, false);

            // When the ViewJobs deployment setting converts to false, the title is the app title;
            // otherwise it is the courses tab title.
            if (!ConversionHelper.ConvertValue<bool>(DeploymentConstants.ViewJobs))
            {
                Title = DeploymentConstants.AppTitle;
            }
            else
            {
                Title = LocResources.AppResource.CoursesTabTitle;
            }

            RetryBtn.Clicked += RetryBtn_Clicked;

            // The error panel stays visible until some auth data has been stored.
            if (string.IsNullOrEmpty(Settings.AuthData))
            {
                ErrorStack.IsVisible = true;
            }
            else
            {
                ErrorStack.IsVisible = false;
            }

            // Tapping the error label opens ApiConstants.BaseUrl outside the app.
            ErrorRetryLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(OnLabelClicked)
            });

            ShouldExitApp = false;

            // One-shot subscription: the handler unsubscribes on its first message, so a repeated
            // ExitAppMsg does nothing. It swaps the waiting text for the press-back-to-exit hint
            // and hides the loader.
            MessagingCenter.Subscribe<string>(this, "ExitAppMsg", (showState) =>
            {
                MessagingCenter.Unsubscribe<string>(this, "ExitAppMsg");

                PleaseWaitLabel.Text = AppResource.PressBackToExit;
                Loader.IsVisible = false;
            });
        }

        #region Methods
        /// <summary>
        /// Event - opens the error url
        /// </summary>
        void OnLabelClicked()
        {
            Device.OpenUri(new Uri(ApiConstants.BaseUrl));
        }

        /// <summary>
        /// Event to retry connection if loading fails
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RetryBtn_Clicked(object sender, EventArgs e)
        {
            StartView(true);
        }


        /// <summary>
        /// Static, so it is shared by every MainPage instance and read in OnAppearing.
        /// </summary>
        public static bool ShouldExitApp;

        #endregion


        /// <summary>
        /// Invokes the app on load by checking if user is logged in
        /// </summary>
        public void InvokeApp()
        {
            try
            {
                // The database must be initialized before any later call reads profile details
                // from it offline.
                clientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
                clientConfigurationManager.InitializeDataBase();

                SetViewUpdateListener(this);

                SubscribeForAuthToken();

                // When the stored language is empty or the user is not logged in, the language
                // picker is shown, and the token request waits until a language is chosen.
                if (Settings.LocalizedLanguage == string.Empty || !Settings.IsLoggedIn)
                {
                    var languageView = new LanguageSelectionView(this);
                    // The handler applies the chosen language before requesting the token, then
                    // removes the picker and restores the spinner layout. It unsubscribes at the
                    // end so a later selection cannot start the login chain a second time.
                    MessagingCenter.Subscribe<MainPage, string>(this, "languageSelected", (sender, selectedLanguage) =>
                    {
                        Settings.LocalizedLanguage = selectedLanguage;
                        SetLocalizationLanguage();
                        AcquireToken();
                        MainStack.Children.Remove(languageView);
                        ActivityStack.IsVisible = true;
                        PleaseWaitLabel.Text = AppResource.PleaseWait;
                        MainStack.VerticalOptions = LayoutOptions.CenterAndExpand;
                        MessagingCenter.Unsubscribe<MainPage, string>(this, "languageSelected");
                    });
                    // The spinner is hidden and the stack is set to fill so the picker gets the
                    // full page.
                    ActivityStack.IsVisible = false;
                    MainStack.VerticalOptions = LayoutOptions.FillAndExpand;
                    MainStack.Children.Add(languageView);
                }
                else
                {
                    SetLocalizationLanguage();
                    AcquireToken();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in MainPage.invokeApp ", ex);
            }
        }

        private void SetLocalizationLanguage()
        {
            try
            {
                if (Settings.LocalizedLanguage != string.Empty)
                {
                    StringConstants.FlexDirection = UtilityHelper.FlexDirection();
                    var selectedLanguage = Settings.LocalizedLanguage;
                    // If no entry matches the stored name, the default KeyValuePair is returned,
                    // and its key (the key type's default) is what gets passed to
                    // SetCurrentCulture.
                    var languageCode = StringConstants.localizationLanguagesAndCodes.FirstOrDefault(language => language.Value == selectedLanguage).Key;

                    DependencyService.Get<ICultureInfo>().SetCurrentCulture(languageCode);
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException("Error on MainPage.SetLocalizationLanguage ", ex);
            }
        }

        /// <summary>
        /// Overrides Native back button pressed event
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Removes the listener registered in InvokeApp before the page handles back
            // navigation.
            DeleteUpdateListener(this);
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Reloads the welcome view if logout is performed successfully
        /// </summary>
        private async void Reload()
        {
            #region GCM Change

            // Login is re-initialized before the welcome view is pushed, so that view starts from
            // a fresh login state.
            ClientAbstractionLayer.Instance().GetDefaultClient().InitializeLogin();

            #endregion

            await Navigation.PushModalAsync(new WelcomeView(this));
        }

        /// <summary>
        /// Starts the post login flow: shows the courses or the registration view
        /// </summary>
        /// <param name="retry"></param>
        private async void StartView(bool retry)
        {
            try
            {
                // The user is marked as logged in before any profile check, so the next InvokeApp
                // goes straight to AcquireToken.
                Settings.IsLoggedIn = true;
                CoursesViewModelLocator.MainPageModel.IsLoading = true;
                Retry = retry;
                SetLocalizationLanguage();

                if (CrossConnectivity.Current.IsConnected)
                {
                    //To show only if user is connected to internet
                    //Check app update is available
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DependencyService.Get<IAppInformation>().CheckUpdate();
                    });
                }

                // A completion flag saved by an earlier run skips the profile lookup entirely.
                if (Settings.IsProfileCompleted)
                {
                    App.MoveToCoursesViewAfterLogin();
                    return;
                }

                if (CrossConnectivity.Current.IsConnected)
                {
                    // Only Item1 is examined; the returned status in Item2 is not used to decide
                    // the path.
                    Tuple<List<ValdaRen.Model.UserProfileItem>, EnumHelper.Status> result = await ClientAbstractionLayer.Instance().GetDefaultClient().GetUserProfileDetailsFromService(null);
                    if(result.Item1 != null)
                    {
                        bool isProfileComplete = CheckIfProfileIsComplete(result.Item1);
                        if (isProfileComplete)
                        {
                            App.MoveToCoursesViewAfterLogin();
                            // The flag is saved after navigation, so the next StartView takes the
                            // shortcut above.
                            Settings.IsProfileCompleted = true;
                        }
                        else
                        {
                            CoursesViewModelLocator.MainPageModel.IsLoading = false;
                            ShowRegistrationView(result.Item1);
                        }

                    }
                    else
                    {
                        // A null profile list leaves the user on this page with the navigation bar
                        // and the service-failure message.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            NavigationPage.SetHasNavigationBar(this, true);
                            CoursesViewModelLocator.MainPageModel.IsLoading = false;
                            CoursesViewModelLocator.MainPageModel.ErrorMessage = AppResource.ServiceFailureError;
                            CoursesViewModelLocator.MainPageModel.ErrorMessageVisible = true;
                        });
                    }
                }
                else
                {
                    // With no connection, the locally stored profile is used instead, and it
                    // follows the same complete, incomplete or error branches.
                    List<UserProfileItem> result = ClientAbstractionLayer.Instance().GetDefaultClient().GetUserProfileDetailsFromDB();
                    if (result != null)
                    {
                        bool isProfileComplete = CheckIfProfileIsComplete(result);
                        if (isProfileComplete)
                        {
                            App.MoveToCoursesViewAfterLogin();
                            Settings.IsProfileCompleted = true;
                        }
                        else
                        {
                            CoursesViewModelLocator.MainPageModel.IsLoading = false;
                            ShowRegistrationView(result);
                        }

                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            NavigationPage.SetHasNavigationBar(this, true);
                            CoursesViewModelLocator.MainPageModel.IsLoading = false;
                            CoursesViewModelLocator.MainPageModel.ErrorMessage = AppResource.ServiceFailureError;
                            CoursesViewModelLocator.MainPageModel.ErrorMessageVisible = true;
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on StartView ", ex);
            }
        }

        /// <summary>
        /// Acquires authentication tokens.
        /// </summary>
        private async void AcquireToken()
        {
            try
            {
                // The app first tries to get a token silently.
                await ClientAbstractionLayer.Instance().GetDefaultClient().AcquireLoginTokenWithoutUserInput();
                if (string.IsNullOrEmpty(Settings.AuthData))
                {
                    // Success with empty auth data is sent to the catch block, so it is handled
                    // the same way as a failed request.
                    throw new Exception("Acquire token failed");
                }
            }
            catch (Exception)
            {
                // With no auth data, the login entry page is pushed: the pre-login page for the
                // LinkedIn flow, otherwise the welcome view.
                if (string.IsNullOrEmpty(Settings.AuthData))
                {
                    if (StringConstants.loginFlowType == EnumHelper.LoginFlowType.LinkedIn)
                    {
                        await Navigation.PushModalAsync(new PreLoginPage(this));
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new WelcomeView(this));
                    }
                    return;
                }

                // If auth data exists but the silent request failed while online, the user is sent
                // to the welcome view. If the device is offline, neither branch returns, so
                // StartView runs with the stored auth data.
                if(CrossConnectivity.Current.IsConnected && !string.IsNullOrEmpty(Settings.AuthData))
                {
                    await Navigation.PushModalAsync(new WelcomeView(this));
                    return;
                }
            }
            //Post login flow
            StartView(true);
        }

        /// <summary>
        /// A non-empty token hides the error panel and restarts the post-login flow. An empty token
        /// shows the error panel and sends the user back to the welcome view through Reload.
        /// </summary>
        void IViewUpdateListener.NavigateViewHandling(string token)
        {
            if (!string.IsNullOrEmpty(token))
            {
                ErrorStack.IsVisible = false;
                StartView(false);
            }
            else
            {
                ErrorStack.IsVisible = true;
                Reload();
            }
        }

        private bool CheckIfProfileIsComplete(List<UserProfileItem> userDetails)
        {
            // The profile counts as complete only when the MappingId -1 (zone) and -2 (dealer)
            // items both have non-blank values. For example, zone "North" with dealer "D12" gives
            // true, while a missing dealer item gives null and so false. A null list also yields
            // false, through the null-conditional operators.
            var zone = userDetails?.FirstOrDefault(x => x.MappingId == -1)?.Value?.ToString();
            var dealer = userDetails?.FirstOrDefault(x => x.MappingId == -2)?.Value?.ToString();
            if (!string.IsNullOrWhiteSpace(zone) && !string.IsNullOrWhiteSpace(dealer))
            {
                return true;
            }
            return false;
        }

        private void ShowRegistrationView(List<UserProfileItem> currentUser)
        {
            // The view changes are posted to the main thread. A null list shows the
            // service-failure error instead of the profile form.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (currentUser != null)
                {
                    UserProfileView userProfileView = new UserProfileView(this, currentUser);
                    MainStack.VerticalOptions = LayoutOptions.FillAndExpand;
                    MainStack.Children.Add(userProfileView);
                }
                else
                {
                    NavigationPage.SetHasNavigationBar(this, true);
                    CoursesViewModelLocator.MainPageModel.ErrorMessage = AppResource.ServiceFailureError;
                    CoursesViewModelLocator.MainPageModel.ErrorMessageVisible = true;
                }
            });
        }
        #endregion

        /// <summary>
        /// Leaves the page if an exit was requested while the app was in the background.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The flag is cleared before leaving so that later appearances do not exit again.
            if (ShouldExitApp)
            {
                ShouldExitApp = false;
                // Calling the base method directly skips this class's override, so
                // DeleteUpdateListener is not run on this path.
                base.OnBackButtonPressed();
            }
        }
    }
}
