// Stand-in for Rg.Plugins.Popup (Rg.Plugins.Popup.Pages.PopupPage): a page shown over the current
// page, outside the navigation and modal stacks, through the PushPopupAsync/PopPopupAsync extensions.
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Whether the content is kept clear of the system bars, on the SystemPaddingSides edges.
        /// </summary>
        public bool HasSystemPadding { get; set; } = true;

        /// <summary>
        /// Whether the content moves up above the soft keyboard.
        /// </summary>
        public bool HasKeyboardOffset { get; set; } = true;

        public PaddingSide SystemPaddingSides { get; set; } = PaddingSide.All;

        /// <summary>
        /// Called once the popup is on screen, after OnAppearing.
        /// </summary>
        protected virtual void OnAppearingAnimationEnd()
        {
        }

        /// <summary>
        /// Called when the user taps outside the popup's content; true closes the popup.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }

        /// <summary>
        /// Back on a popup is not handled by default, so it closes the popup (see Popup.SendBackPressed).
        /// Overrides return true to keep the popup open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        internal void SendAppearingAnimationEnd()
        {
            OnAppearingAnimationEnd();
        }
    }
}
