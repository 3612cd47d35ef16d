/*
 * Drives the side menu page of a master-detail layout. It binds a `MasterViewModel` that holds the
 * user name and profile picture, and fills the list with localized menu entries. Picking an entry
 * replaces the detail page, and the Exit entry closes the app. Tapping the profile image
 * subscribes to the "updateProfilePic" message and then pushes the picture page. The subscription
 * handler reopens the menu, applies any non-empty URL and unsubscribes itself. If the picture
 * fails to load, an embedded icon is shown instead, and that error handler is detached once the
 * page leaves its parent.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ValdaRen.ViewModel;
using FFImageLoading.Transformations;
using ValdaRen.Model;
using Menu = ValdaRen.Model.Menu;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Manager;
using ValdaRen.LocResources;

namespace ValdaRen.View
{
    public partial class MasterView : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and set as the binding context, so name and picture
        /// changes made through it show up in the bound XAML.
        /// </summary>
        private MasterViewModel masterViewModel;

        private List<Menu> MenuItems { get; set; }

        public ListView ListView
        {
            get => listView;
        }

        public MasterView()
        {
            InitializeComponent();
            masterViewModel = new MasterViewModel();
            BindingContext = masterViewModel;
            SetMenuItemsWithLocalization();
            Title = DeploymentConstants.AppTitle;
            BackgroundColor = Color.Transparent;
            UserName.Text = AppResource.BlankUsername;
            // One recognizer is shared by all three image elements, so a tap on any of them opens
            // the picture page.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += UpdateProfilePicture_Tapped;
            UserImage.GestureRecognizers.Add(tapGestureRecognizer);
            UserBgImage.GestureRecognizers.Add(tapGestureRecognizer);
            UserCircularImage.GestureRecognizers.Add(tapGestureRecognizer);
            UserCircularImage.Error += HandleUserImageError;
            // Clearing first means the page ends up with exactly one accessibility effect, which
            // is resolved by its registered name at runtime.
            listView.Effects.Clear();
            listView.Effects.Add(Xamarin.Forms.Effect.Resolve("Effects.ListViewAccessibilityEffect"));
        }

        public void UpdateUserName(string userName)
        {
            if (masterViewModel != null)
            {
                // A null or empty name falls back to the placeholder resource, and an existing
                // name is kept as given.
                masterViewModel.UserName =string.IsNullOrEmpty(userName)? AppResource.BlankUsername : userName;
            }
        }

        public void SetProfileData()
        {
            masterViewModel.SetProfileData();
        }

        private void HandleUserImageError(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            // A failed load switches to the bundled user icon and makes the background image
            // visible again.
            masterViewModel.ProfilePicUrl = "resource://ValdaRen.Images.user.svg";
            masterViewModel.IsBgPicVisible = true;
        }

        private async void UpdateProfilePicture_Tapped(object sender, EventArgs e)
        {
            if (App.NavRootpage is MasterDetailsView masterDetailsView)
            {
                // The handler is registered before the push so the picture page can report a new
                // URL. It unsubscribes after its first message, and an empty URL leaves the
                // current picture unchanged.
                MessagingCenter.Subscribe<MasterView, string>(this, "updateProfilePic", (profileSender, profilePicUrl) =>
                {
                    masterDetailsView.IsPresented = true;
                    if(!string.IsNullOrEmpty(profilePicUrl))
                    {
                        masterViewModel.ProfilePicUrl = profilePicUrl;
                        masterViewModel.IsBgPicVisible = false;
                    }
                    MessagingCenter.Unsubscribe<MasterView, string>(this, "updateProfilePic");
                });
                await masterDetailsView.Detail.Navigation.PushAsync(new UserprofilePicView(this, masterViewModel.ProfilePicUrl));
                masterDetailsView.IsPresented = false;
            }
        }

        async private void Signout_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Sign-out runs only on a "yes" answer. An exception from the dialog or the
                // sign-out shows a generic failure alert and is then logged.
                bool answer = await Application.Current.MainPage.DisplayAlert(AppResource.LogoutMenuTitle, AppResource.LogoutAlertMessage, AppResource.YesTitle, AppResource.NoTitle);
                if (answer)
                {
                    await App.SignoutUser();
                    App.SetMainPageToLogin();
                }
            }

            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResource.LogoutMenuTitle, AppResource.ServiceFailureError, AppResource.OKTitle);
                ExceptionHandler.HandleException("Error in LogOut: ", ex);
            }
        }

        public void SetMenuItemsWithLocalization()
        {
            // Each call builds a new list from the current resource strings and replaces the list
            // source.
            MenuItems = new List<Menu> {
                        new Menu {Title = AppResource.ProfileMenuTitle,IconSource ="menu_profile.png", TargetType = typeof(ProfileView)},
                new Menu {Title = AppResource.DownloadsMenuTitle, IconSource ="menu_downloads.png", TargetType = typeof(DownloadsView)},
                new Menu {Title = AppResource.AboutTitle, IconSource ="resource://ValdaRen.Images.about.svg", TargetType =typeof(AboutView) }
            };
            // The Exit entry is added only when the deployment flag converts to true. It has no
            // `TargetType`, and the selection handler relies on that to treat it as the exit
            // action.
            if (ConversionHelper.ConvertValue<bool>(DeploymentConstants.IsExitEnable))
            {
                MenuItems.Add(new Menu { Title = AppResource.ExitTitle, IconSource = "resource://ValdaRen.Images.Exit.svg" });
            }
            LogoutMenu.Text = AppResource.LogoutMenuTitle;
            listView.FlowDirection = StringConstants.FlexDirection;
            listView.ItemsSource = MenuItems;
        }

        void listViewItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // set the ListView's SelectedItem to null so no item appears highlighted  
            ListView.SelectedItem = null;

            // Setting `SelectedItem` to null raises this event again with a null item, which the
            // null check below ignores.
            Menu item = e.SelectedItem as Menu;
            if (item != null)
            {
                if (item.TargetType != null)
                {
                    if (App.NavRootpage is MasterDetailsView Rootpage)
                    {
                        Rootpage.Detail.Navigation.PopAsync();
                        // The target page is built through its parameterless constructor after the
                        // current detail page is popped; neither navigation call is awaited.
                        Rootpage.Detail.Navigation.PushAsync((Page)Activator.CreateInstance(item.TargetType));
                        Rootpage.IsPresented = false;
                    }
                }
                else if(item.Title.Equals(AppResource.ExitTitle))
                {
                    (App.NavRootpage as MasterDetailsView).IsPresented = false;
                    DependencyService.Get<IAppInformation>().ExitApp();
                }
            }
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
            {
                // Removing the handler when the page is detached stops the image control from
                // calling back into this page.
                UserCircularImage.Error -= HandleUserImageError;
            }
        }
    }
}
