/*
 * Shows a course certificate in a popup page and lets the user download it or close the popup. The
 * constructor builds a CertificateViewModel from the completion flag and course, binds it, and
 * wires the close image's tap to the shared close routine. Download first checks storage
 * permission, asks the view model to fetch and download the certificate, and then closes the popup
 * on the main thread. Every close path goes through ClosePopup, which pops only when the popup
 * stack is not empty.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.ViewModel;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CertificateView : PopupPage
    {
        CertificateViewModel certificateViewModel;
        public CertificateView(bool courseCompleted, Course courseObj)
        {
            InitializeComponent();
            ViewCertificateBtn.Text = ValdaRen.LocResources.AppResource.DownloadString.ToUpper();
            // Download_Clicked later uses this same instance, so it must exist before any button
            // can be pressed.
            certificateViewModel = new CertificateViewModel(courseCompleted, courseObj);
            this.BindingContext = certificateViewModel;
            TapGestureRecognizer closeTapGestureRecognizer = new TapGestureRecognizer();
            closeTapGestureRecognizer.Tapped += ClosePopUpTapGestureRecognizer_Tapped;
            CloseImage.GestureRecognizers.Add(closeTapGestureRecognizer);
            HasSystemPadding = true;
            HasKeyboardOffset = true;
            SystemPaddingSides = Rg.Plugins.Popup.Enums.PaddingSide.All;
        }

        /// <summary>
        /// Sets accessibility focus to popup header
        /// </summary>
        protected override async void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
            if (DependencyService.Get<ICheckAccessibility>().IsAccessibilityEnabled())
            {
                // The header gets focus only after a 500 ms delay and only when a screen reader is
                // reported as enabled.
                await Task.Delay(500);
                UtilityHelper.SetAccessibilityFocusToControl(CertificateHeader);
            }
        }

        async void ClosePopUpTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await ClosePopup();
        }

        public async void Ok_Clicked(object sender, EventArgs e)
        {
            await ClosePopup();
        }

        public async void Download_Clicked(object sender, EventArgs e)
        {
            var permissionStatus = await PermissionsUtil.CheckPermissionAsync(Permission.Storage);
            // If permission is not granted, nothing is downloaded and the popup stays open.
            if (permissionStatus)
            {
                await certificateViewModel.GetAndDownloadCertificate();
                // The close is queued on the main thread because it runs after the awaited
                // download finishes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ClosePopup();
                });
            }
        }
        private async Task ClosePopup()
        {
            // If the close image and Ok are both tapped, the second close finds an empty stack and
            // does nothing.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await Navigation.PopPopupAsync();
            }
        }
    }
}
