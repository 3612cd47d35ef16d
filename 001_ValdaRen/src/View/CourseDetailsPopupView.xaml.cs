/*
 * Shows a course's name, image and lesson list in a popup, filled from the CourseMetaContent given
 * to the constructor; a null content leaves the controls as the XAML sets them. Cancel and
 * Register both close it through ClosePopup, and Register first notifies the model in
 * UnRegisteredCoursesModelRef if one was set.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.ViewModel;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseDetailsPopupView : PopupPage
    {
        /// <summary>
        /// Set by the caller after construction; when it is null, Register only closes the popup.
        /// </summary>
        internal UnRegisteredCoursesModel UnRegisteredCoursesModelRef;

        public CourseDetailsPopupView(CourseMetaContent metaContent)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            if (metaContent != null)
            {
                CourseName.Text = metaContent.CourseName;
                CourseImage.Source = metaContent.CourseImage;
                LessonsListView.ItemsSource = metaContent.CourseItems;

            }
        }

        protected async override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();

            if (DependencyService.Get<ICheckAccessibility>().IsAccessibilityEnabled())
            {
                // Waits half a second before moving screen-reader focus to the close icon.
                await Task.Delay(500);
                UtilityHelper.SetAccessibilityFocusToControl(crossIcon);
            }
        }

        public async void ClosePopup()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            // Pops only when this popup type is on top, so a different popup stacked above it is
            // not closed instead.
            if (popup?.GetType() == typeof(CourseDetailsPopupView))
            {
                    await Navigation.PopPopupAsync();

            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the popup stays open.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the backdrop is tapped.
            return false;
        }

        private void Cancel_Button_Clicked(object sender, EventArgs e)
        {
            ClosePopup();
        }

        private void Register_Clicked(object sender, EventArgs e)
        {
            if (UnRegisteredCoursesModelRef != null)
            {
                UnRegisteredCoursesModelRef.OnRegisterButtonClick();
            }

            ClosePopup();
        }

        private void ExpandCourseName(object sender, EventArgs e)
        {
            // Toggles between one truncated line and full wrapping; any other starting mode
            // becomes TailTruncation.
            CourseName.LineBreakMode = CourseName.LineBreakMode == LineBreakMode.TailTruncation ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
        }
    }
}
