/*
 * Shows a modal two-action dialog for a course, with its view model as the binding context. The
 * page pads all four sides and shifts for the keyboard. Each time it appears, it has the view
 * model set up the UI. When screen reading is on, it moves focus to the title after the open
 * animation. Hardware back and background taps are ignored, so ClosePopup is the page's own way to
 * dismiss it.
 */
using ValdaRen.Helpers;
using ValdaRen.Resource;
using ValdaRen.ViewModel;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ValdaRen.Helpers.EnumHelper;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoubleActionCustomPopUp : PopupPage
    {
        DoubleActionCustomPopUpViewModel viewModel;
        public DoubleActionCustomPopUp(DoubleActionDialogEnum popupState,int courseId)
        {
            InitializeComponent();
            this.HasSystemPadding = true;
            this.HasKeyboardOffset = true;
            this.SystemPaddingSides = PaddingSide.Top | PaddingSide.Bottom | PaddingSide.Left | PaddingSide.Right;
            // The view model receives this page itself, along with the dialog state and course id.
            viewModel = new DoubleActionCustomPopUpViewModel(this, popupState, courseId);
            this.BindingContext = viewModel;
        }


        /// <summary>
        /// Life Cycle events calling
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.InitializeUI();
        }

        protected async override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();

            if (DependencyService.Get<ICheckAccessibility>().IsAccessibilityEnabled())
            {
                await Task.Delay(500);
                UtilityHelper.SetAccessibilityFocusToControl(popupTitle);
            }
        }

        /// <summary>
        /// API for closing popup
        /// </summary>
        public async void ClosePopup()
        {
            var currentPopupPage = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault();
            // The type check keeps this from popping some other popup that now sits on top of the
            // stack.
            if (currentPopupPage != null && currentPopupPage.GetType() == typeof(DoubleActionCustomPopUp))
            {
                await Navigation.PopPopupAsync();
            }
        }
        protected override bool OnBackButtonPressed()
        {
            //Disable hardware back navigation
            return true;
        }
        protected override bool OnBackgroundClicked()
        {
            return false; //false to avoid popup closing on background clicked
        }
    }
}
