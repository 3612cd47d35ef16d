// Stand-in for Rg.Plugins.Popup (Rg.Plugins.Popup.Extensions): showing and closing popups from any
// page's or view model's INavigation. Popups live in the one PopupNavigation stack whichever
// INavigation is used.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        /// <summary>
        /// Shows page on top of the screen. The animation is the device's part; animate changes nothing here.
        /// </summary>
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page);
        }

        /// <summary>
        /// Closes the top popup.
        /// </summary>
        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Closes page wherever it is in the popup stack.
        /// </summary>
        public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.RemovePageAsync(page);
        }
    }
}
