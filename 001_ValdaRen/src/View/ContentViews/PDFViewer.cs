/*
 * Web view that intercepts navigations to a fixed marker URL, cancels them, and passes the decoded
 * error text to the shared exception handler.
 */
using ValdaRen.Manager.ErrorManager;
using System;
using System.Net;
using Xamarin.Forms;

namespace ValdaRen.View.ContentViews
{
    public class PDFViewer : WebView
    {


        public PDFViewer()
        {
            Navigating += PDFViewer_Navigating;
        }
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            propertyName: "Source",
            returnType: typeof(string),
            declaringType: typeof(PDFViewer),
            defaultValue: default(string));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private void PDFViewer_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.Url) && e.Url.StartsWith("https://sangamdummypage.html/?"))
                {
                    e.Cancel = true;
                    string decodedString = WebUtility.UrlDecode(e.Url);
                    // Keeps the text after the ampersand, e.g. "Error=bad file"; if "&Error=" is
                    // absent, IndexOf gives -1, so the whole decoded URL is kept.
                    string result = decodedString.Substring(decodedString.IndexOf("&Error=") + 1);
                    ExceptionHandler.HandleException("Error In PDF: ", new Exception(result));
                }
            }
            catch (Exception ex)
            {
                // Any failure in decoding or reporting is passed to the same handler rather than
                // escaping the event.
                ExceptionHandler.HandleException("Error in PDFViewer.PDFViewer_Navigating", ex);
            }
        }
    }
}
