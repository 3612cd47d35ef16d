// Stand-in for Mono.Android's Android.Webkit: the members 002 calls. There is no browser engine on this
// machine: a WebView keeps what it was told to load and the scripts it was asked to run, and runs nothing;
// the device stand-in makes a page script's calls to an interface the app added (CallInterface).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool SupportZoom { get; private set; }

        public void SetSupportZoom(bool support) => SupportZoom = support;
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebView : ViewGroup
    {
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        readonly List<string> scripts = new List<string>();

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient WebViewClient { get; private set; }
        public WebChromeClient WebChromeClient { get; private set; }

        /// <summary>The page last loaded (a URL, or the base URL of loaded data).</summary>
        public string Url { get; private set; }

        /// <summary>The scripts the app asked this view to run, in order.</summary>
        public IReadOnlyList<string> Scripts => scripts;

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => interfaces[name] = obj;
        public void RemoveJavascriptInterface(string name) => interfaces.Remove(name);

        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                scripts.Add(url.Substring("javascript:".Length));
            else
                Url = url;
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Url = baseUrl;

        public void EvaluateJavascript(string script, IValueCallback resultCallback) => scripts.Add(script);

        /// <summary>
        /// A call the page's script makes to an interface the app added (name.method(args)): the interface's
        /// method exported under that name runs on the WebView's bridge thread, and the script waits for it.
        /// False when there is no such interface or method.
        /// </summary>
        public bool CallInterface(string name, string method, params object[] args)
        {
            if (!interfaces.TryGetValue(name, out var target))
                return false;
            var exported = target.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == method
                && m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null);
            if (exported == null)
                return false;
            var bridge = new Thread(() => exported.Invoke(target, args)) { Name = "JavaBridge" };
            bridge.Start();
            bridge.Join();
            return true;
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnShowCustomView(View view, ICustomViewCallback callback) { }
        public virtual void OnHideCustomView() { }

        public interface ICustomViewCallback
        {
            void OnCustomViewHidden();
        }
    }

    public static class URLUtil
    {
        public static bool IsNetworkUrl(string url) =>
            url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The WebView cookie store (the web views here keep none).</summary>
    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookie() { }
        public void RemoveAllCookies(IValueCallback callback) { }
    }

    /// <summary>MIME types by file extension.</summary>
    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "pdf", "application/pdf" }, { "doc", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" }, { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint" }, { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { "txt", "text/plain" }, { "htm", "text/html" }, { "html", "text/html" }, { "zip", "application/zip" },
            { "epub", "application/epub+zip" }, { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" },
            { "gif", "image/gif" }, { "mp4", "video/mp4" }, { "mp3", "audio/mpeg" },
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) => extension != null && types.TryGetValue(extension, out var t) ? t : null;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }
}
