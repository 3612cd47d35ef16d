using ffimageloading = FFImageLoading.Forms;
using ffimageloadingsvg = FFImageLoading.Svg.Forms;
using fftransformations = FFImageLoading.Transformations;
using common = ValdaRen.Helpers;
using resources = ValdaRen.Resource;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ValdaRen.ViewModel;
using System.Runtime.CompilerServices;

namespace ValdaRen.View
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserprofilePicView : ContentPage
    {
        private ValdaRen.ViewModel.UserprofilePicViewModel userprofilePicViewModel { get; set; }
        internal MasterView masterView { get; set; }
        public UserprofilePicView (MasterView masterView, string profileUrl)
		{
			InitializeComponent ();
			this.masterView = masterView;
            userprofilePicViewModel = new ValdaRen.ViewModel.UserprofilePicViewModel();
            BindingContext = userprofilePicViewModel;
            PictureImg.Rotation = common.StringConstants.FlexDirection == FlowDirection.RightToLeft ? 180 : 0;
            // The default placeholder is not copied into the view model, so ProfilePicture stays
            // unset unless the user already has a real photo.
            if (profileUrl != "resource://ValdaRen.Images.user.svg")
            {
                userprofilePicViewModel.ProfilePicture = profileUrl;
            }
            UserProfileImage.Error += HandleProfileImageError;
        }

        public async void Submit_clicked(object sender, EventArgs e)
        {
            bool status = await userprofilePicViewModel.UpdateProfilePicture();
            // On failure the page stays open.
            if (status)
            {
                MessagingCenter.Send<MasterView, string>(masterView, "updateProfilePic", userprofilePicViewModel.ProfilePicture);
                await Navigation.PopAsync();
            }
        }

        public void Skip_clicked(object sender, EventArgs e)
        {
            // An empty value tells the main menu that no new picture was chosen.
            MessagingCenter.Send<MasterView, string>(masterView, "updateProfilePic", string.Empty);
            Navigation.PopAsync();
        }

        private void HandleProfileImageError(object sender, ffimageloading::CachedImageEvents.ErrorEventArgs e)
        {
            // When the photo fails to load, the view falls back to a bundled circle image.
            userprofilePicViewModel.ProfilePicture = "resource://ValdaRen.Images.user_fallback_circle.svg";
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page has left the navigation stack, so the Error handler is
            // detached here.
            if (Parent == null)
            {
                UserProfileImage.Error -= HandleProfileImageError;
            }
        }
    }
}
