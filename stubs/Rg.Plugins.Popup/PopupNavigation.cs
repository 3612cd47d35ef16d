// Stand-in for Rg.Plugins.Popup (Rg.Plugins.Popup.Services.PopupNavigation): the stack of popups on
// screen, in push order; the last one is on top and is what the screen shows over the current page.
// Pushing sends the popup its appearing calls, popping or removing its disappearing call; the page
// underneath is not told, as it stays where it is.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        private static readonly PopupNavigation instance = new PopupNavigation();
        private readonly List<PopupPage> popupStack = new List<PopupPage>();

        public static PopupNavigation Instance
        {
            get { return instance; }
        }

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { return popupStack.AsReadOnly(); }
        }

        internal Task PushAsync(PopupPage page)
        {
            if (popupStack.Contains(page))
            {
                throw new InvalidOperationException("The page is already in the popup stack.");
            }
            // Parented to the application, as the main page is, so that application resources and
            // inherited values reach it.
            page.Parent = Application.Current;
            popupStack.Add(page);
            page.SendAppearing();
            page.SendAppearingAnimationEnd();
            return Task.CompletedTask;
        }

        internal Task PopAsync()
        {
            if (popupStack.Count == 0)
            {
                throw new InvalidOperationException("There is no page in the popup stack.");
            }
            return RemovePageAsync(popupStack[popupStack.Count - 1]);
        }

        internal Task RemovePageAsync(PopupPage page)
        {
            if (!popupStack.Contains(page))
            {
                throw new InvalidOperationException("The page is not in the popup stack.");
            }
            page.SendDisappearing();
            popupStack.Remove(page);
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
