using Android.Content;
using Android.Util;
using Android.Webkit;
using ValdaRen.Droid.CustomRenderers;
using ValdaRen.Droid.Helpers;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.View.ContentViews;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.App;
using ValdaRen.Droid.Util;

[assembly: ExportRenderer(typeof(PDFViewer), typeof(PDFViewerRenderer))]
namespace ValdaRen.Droid.CustomRenderers
{
    public class PDFViewerRenderer : WebViewRenderer
    {
        public PDFViewerRenderer(Context context) : base(context)
        {
        }

        public PDFViewerRenderer(Context context, IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Setup runs only when an element is attached; the base call has already created
            // Control.
            if (e.NewElement != null)
            {
                var customWebView = Element as PDFViewer;
                // Pages loaded from file URLs may read other file URLs but not other origins;
                // universal access is switched on further down only for a PDF fetched from the
                // web.
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.AllowFileAccessFromFileURLs = true;
                // The bundled viewer pages run script, so JavaScript and DOM storage are switched
                // on.
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.DomStorageEnabled = true;

                // Pinch zoom works while the on-screen zoom buttons stay hidden.
                Control.Settings.SetSupportZoom(true);
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.DisplayZoomControls = false;
                // Link navigation inside the view now goes through
                // ExtendedWebViewClient.ShouldOverrideUrlLoading.
                Control.SetWebViewClient(new ExtendedWebViewClient(this));

                if (customWebView != null && customWebView.Source != null)
                {
                    var fileName = UtilityHelper.GetFilename(customWebView.Source);
                    var fileId = WebUtility.UrlEncode(customWebView.Source);
                    object fileType = null;
                    // The extension is the text after the last dot, so "report.v2.pdf" gives
                    // "pdf"; a name without a dot leaves fileType null and Source is loaded as it
                    // is.
                    if (!string.IsNullOrEmpty(fileName) && fileName.Contains("."))
                    {
                        fileType = UtilityHelper.ParseFileTypeEnum(fileName.Substring(fileName.LastIndexOf(".") + 1));
                    }

                    if (fileType != null)
                    {
                        var fileTypeEnum = (EnumHelper.FileType)fileType;
                        if (fileTypeEnum == EnumHelper.FileType.pdf)
                        {
                            if (!customWebView.Source.StartsWith("http"))
                            {
                                fileId = string.Format("{0}{1}", "file://", customWebView.Source);
                            }
                            else
                            {
                                // The app's own PDF.js page reads a PDF from the web.
                                Control.Settings.AllowUniversalAccessFromFileURLs = true;
                            }
                            Control.LoadUrl(string.Format(DroidConstants.PdfJsFilePath, fileId));
                        }
                        else if (fileTypeEnum == EnumHelper.FileType.None)
                        {
                            // A known file with type None skips the viewer pages and loads as a
                            // plain URL.
                            if (!customWebView.Source.StartsWith("http"))
                            {
                                fileId = string.Format("{0}{1}", "file://", customWebView.Source);
                                Control.LoadUrl(fileId);
                            }
                            else
                            {
                                Control.LoadUrl(customWebView.Source);
                            }
                        }
                        else if (fileTypeEnum == EnumHelper.FileType.doc || fileTypeEnum == EnumHelper.FileType.docx || fileTypeEnum == EnumHelper.FileType.xls || fileTypeEnum == EnumHelper.FileType.xlsx
                            || fileTypeEnum == EnumHelper.FileType.ppt || fileTypeEnum == EnumHelper.FileType.pptx || fileTypeEnum == EnumHelper.FileType.Text
                            || fileTypeEnum == EnumHelper.FileType.Image || fileTypeEnum == EnumHelper.FileType.html)
                        {
                            // These types always get the URL-encoded Source, even for a local
                            // path, because fileId is only re-prefixed in the other branches.
                            Control.LoadUrl(string.Format(DroidConstants.OfficeFilesPath, fileId));
                        }
                    }
                    else
                    {
                        // Without a recognised type, Source is handed to the web view as given.
                        Control.LoadUrl(customWebView.Source);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Decides for each link whether the web view loads it itself or Android opens it in
        /// another app.
        /// </summary>
        private class ExtendedWebViewClient : FormsWebViewClient
        {
            public ExtendedWebViewClient(PDFViewerRenderer webViewRender) : base(webViewRender)
            { }

            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
            {
                try
                {
                    var url = request.Url.ToString();
                    // Returning false lets the web view load http and https links itself.
                    if (URLUtil.IsNetworkUrl(url)) //if it is web then sending the url to the internel webview
                    {
                        return false;
                    }
                    else
                    {
                        // Any other scheme, such as mailto:, becomes a view intent started from
                        // MainActivity.Instance; returning true stops the web view loading it.
                        var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                        MainActivity.Instance.StartActivity(intent);
                        return true;
                    }
                }
                catch (ActivityNotFoundException)
                {
                    // Thrown when no installed app handles the intent; the non-cancelable alert's
                    // OK button just closes it.
                    var errorDialog = new AlertDialog.Builder(MainActivity.Instance).Create();
                    errorDialog.SetCancelable(false);
                    errorDialog.SetTitle(AppResource.ErrorTitle);
                    errorDialog.SetMessage(AppResource.NoAppToOpenFileMsg);
                    errorDialog.SetButton(AppResource.OKTitle, (c, ev) =>
                    {
                    });
                    errorDialog.Show();

                    return true;
                }
                catch (Exception ex)
                {
                    // Any other failure is reported to the exception tracker, and the link is
                    // still treated as handled.
                    AppCenterSDK_Android.Instance.TrackCustomException(ex);
                    return true;
                }
            }
        }
    }
}
