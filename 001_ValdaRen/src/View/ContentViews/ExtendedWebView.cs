/*
 * Cancels any navigation whose URL begins with "http" and opens it in the system browser through
 * Launcher instead, passing any exception to ExceptionHandler.
 */
using ValdaRen.Manager.ErrorManager;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValdaRen.View.ContentViews
{
    public class ExtendedWebView : WebView
    {
        public ExtendedWebView() : base()
        {
            Navigating += ExtendedWebView_Navigating;
        }

        private void ExtendedWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // The case-sensitive prefix also matches "https"; URLs with other schemes, or with
                // an uppercase "HTTP", load inside the view.
                if (e.Url.StartsWith("http"))
                {
                    // stop navigation
                    e.Cancel = true;

                    // Use default web browser to open the link
                    if (Uri.TryCreate(e.Url, UriKind.Absolute, out Uri fileUri))
                    {
                        // If the URL doesn't parse as absolute, navigation stays cancelled and
                        // nothing opens.
                        Launcher.OpenAsync(new Uri(fileUri.AbsoluteUri));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in ExtendedWebView.ExtendedWebView_Navigating", ex);
            }
        }
    }
}
