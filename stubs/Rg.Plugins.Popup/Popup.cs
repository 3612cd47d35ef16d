// Stand-in for Rg.Plugins.Popup (Rg.Plugins.Popup.Popup): the Android activity's hook for the back
// button, so that Back goes to the popup on top of the screen before the page underneath.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// With a popup on screen, Back goes to the top popup: unless its OnBackButtonPressed returns
        /// true (or has closed it itself), the popup is closed; true is returned either way. With none, backPressedHandler (the
        /// activity's own back handling) runs and false is returned.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed() && PopupNavigation.Instance.PopupStack.Contains(top))
            {
                PopupNavigation.Instance.RemovePageAsync(top);
            }
            return true;
        }
    }
}
