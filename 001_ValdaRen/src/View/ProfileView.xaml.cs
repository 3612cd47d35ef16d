/*
 * Shows the signed-in user's profile as a list bound to a ProfileViewModel and lets the user edit
 * editable entries in a popup. The constructor loads the profile details and sets the list's
 * accessibility effect and help text. A tap on an item opens ProfileEditPopupView, and a
 * MessagingCenter message from that popup tells this page to refresh the list. When the view model
 * raises a token failure, the page shows WelcomeView modally, and the NavigateViewHandling
 * callback reloads the profile.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValdaRen.Model;
using ValdaRen.ViewModel;
using Rg.Plugins.Popup.Pages;
using ValdaRen.Manager.ErrorManager;
using Plugin.Connectivity;
using ValdaRen.LocResources;
using ValdaRen.Helpers;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : BaseContentView,IViewUpdateListener
    {
        /// <summary>
        /// Set by the popup's refresh message; OnAppearing refreshes the list again while it is
        /// true, then clears it.
        /// </summary>
        private bool isRefreshProfileList;

        public ProfileView()
        {
            InitializeComponent();
            ProfileViewModel = new ProfileViewModel();
            BindingContext = ProfileViewModel;
            this.Title = AppResource.ProfileMenuTitle;
            callTime = DateTime.Now;
            ProfileViewModel.ShowLoginViewOnTokenFailure += ShowLoginView;
            ProfileViewModel.GetUserProfileDetails();
            ProviewViewList.Effects.Clear();
            ProviewViewList.Effects.Add(Effect.Resolve("Effects.ListViewAccessibilityEffect"));
            // Built from the list count when the constructor runs, so later changes to the list do
            // not update this text here.
            ProfileViewModel.ListItemCountHelpText = AccessibilityResource.InListText + ProfileViewModel.ProfileElementsList.Count.ToString() + AccessibilityResource.ItemsText + AccessibilityResource.DoubleTapToEditHelpText;
        }

        internal ProfileViewModel ProfileViewModel { get; set; }
        

        public void ProfileItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        internal void PrivacyTermsClicked(object sender, EventArgs args)
        {
            // Only a non-empty URL reaches the Uri constructor.
            if (!string.IsNullOrEmpty(ProfileViewModel.PrivacyUrl))
            {
                Device.OpenUri(new Uri(ProfileViewModel?.PrivacyUrl));
            }
        }

        internal async void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // The tapped item arrives as the gesture's parameter.
                    UserProfileItem profileItem = (UserProfileItem)((TappedEventArgs)args).Parameter;
                    if (profileItem != null && profileItem.Editable && ProfileViewModel != null)
                    {
                        // Subscribes before the popup opens so that the popup's message is
                        // received; the handler unsubscribes itself after one refresh.
                        MessagingCenter.Subscribe<ProfileEditPopupView, bool>(this, "messageRefreshProfileData", (popupsender, isRefrshProfileFlag) =>
                        {
                            isRefreshProfileList = isRefrshProfileFlag;
                            ProfileViewModel.RefreshProfileElementsList();
                            MessagingCenter.Unsubscribe<ProfileEditPopupView, bool>(this, "messageRefreshProfileData");
                        });

                        await Navigation.PushPopupAsync(new ProfileEditPopupView(profileItem, true));
                    }
                }
                else
                {
                    // When offline, no popup opens and only an alert is shown.
                    await DisplayAlert(null, AppResource.NetworkError, AppResource.OKTitle);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on ProfileView.Profile_EditClick ", ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Unsubscribe<ProfileView, string>(this, "messageRefreshProfileData");
            if (isRefreshProfileList)
            {
                isRefreshProfileList = false;
                ProfileViewModel.RefreshProfileElementsList();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent is null)
            {
                // A null Parent means the page has been removed from its parent, so the view model
                // is told the view has gone.
                ProfileViewModel.OnViewDisappear();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // If any popup is open, the top one closes and returning true consumes the back press;
            // otherwise default back handling runs.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                Navigation.PopPopupAsync();
                return true;
            }
            return false;
        }
        public async void ShowLoginView(object sender, bool showLoginView)
        {
            // The page registers itself and subscribes through base-class helpers before
            // WelcomeView is pushed with this page passed in.
            SetViewUpdateListener(this);
            SubscribeForAuthToken();
            await Navigation.PushModalAsync(new WelcomeView(this));
        }

        void IViewUpdateListener.NavigateViewHandling(string token)
        {
            // Runs as the IViewUpdateListener callback and reloads the profile from the view
            // model.
            ProfileViewModel.GetUserProfileDetails();
        }
    }
}
