/*
 * Keeps one shared WebView, its JavaScript bridge and its client in static fields. GetInstance
 * creates the view on the first call that passes non-null HTML, and later calls return the same
 * view and ignore their arguments. The HTML is loaded with the app's asset folder as base URL, so
 * relative links resolve to bundled assets. SetCustomWebViewClient and SetjavaScriptBridgeRenderer
 * use that view and bridge, so they must run after it exists.
 */
using Android.Content;
using Android.Webkit;
using ValdaRen.Droid.CustomRenderers;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using Android.App;

namespace ValdaRen.Droid.Util
{
    class WebViewMgr
    {
        static WebView webViewInstance;
        static CustomWebViewClient customWebViewClient;
        static JavaScriptBridge javaScriptBridge;

        static WebView CreateInstance(Context context, string htmlStr)
        {
            WebView web = new WebView(context);

            web.Settings.JavaScriptEnabled = true;
            web.Settings.AllowFileAccess = true;
            web.Settings.AllowContentAccess = true;
            web.Settings.AllowFileAccessFromFileURLs = false;
            web.Settings.AllowUniversalAccessFromFileURLs = false;
            web.SetWebChromeClient(new CustomWebChromeClient(context as Activity, web));

            javaScriptBridge = new JavaScriptBridge(null);
            // Page script reaches the bridge object through the global name jsBridge.
            web.AddJavascriptInterface(javaScriptBridge, "jsBridge");
            web.LoadDataWithBaseURL("file:///android_asset/", htmlStr, "text/html", null, null);

            return web;
        }

        public static WebView GetInstance(Context context, string htmlStr)
        {
            if(webViewInstance == null && htmlStr != null)
            {
               webViewInstance = CreateInstance(context, htmlStr);
            }
          
           
            return webViewInstance;
        }

        public static void SetCustomWebViewClient(CustomWebViewClient webViewClient)
        {
            // Only the first client is kept and attached; later calls leave the existing client in
            // place.
            if(customWebViewClient == null)
            {
                customWebViewClient = webViewClient;
                webViewInstance.SetWebViewClient(customWebViewClient);
            }
          
        }

        public static CustomWebViewClient GetCustomWebViewClient()
        {
            return customWebViewClient;
        }

        public static void SetjavaScriptBridgeRenderer(JSEnabledWebViewRenderer jSEnabledWebViewRenderer)
        {
            javaScriptBridge.setJsEnabledWebViewRenderer(jSEnabledWebViewRenderer);
        }
    }
}
