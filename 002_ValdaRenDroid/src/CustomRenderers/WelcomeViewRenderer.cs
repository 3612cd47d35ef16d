/*
 * When a WelcomeView page is attached, gives it platform parameters built by LoginHelper from the
 * hosting Activity.
 */
using ValdaRen.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.OS;
using ValdaRen.Helpers;
using ValdaRen.Droid.CustomRenderers;
using ValdaRen.Droid.Helpers;

[assembly: ExportRenderer(typeof(WelcomeView), typeof(WelcomeViewRenderer))]
namespace ValdaRen.Droid.CustomRenderers
{
    class WelcomeViewRenderer : PageRenderer
    {
        WelcomeView view;
        public WelcomeViewRenderer(Android.Content.Context context) : base(context)
        {

        }

        public WelcomeViewRenderer(Android.Content.Context context, System.IntPtr javaReference,
            Android.Runtime.JniHandleOwnership transfer) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);        

             // Any other page type, or a null element, leaves view null.
             view = e.NewElement as WelcomeView;
             Android.App.Activity activity = this.Context as Android.App.Activity;
              
             // If the context is not an Activity, PlatformParameters is left unchanged.
             if (view != null && activity != null)
             {
                view.PlatformParameters = LoginHelper.GetPlatformParameters(activity);                             
             }            
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
