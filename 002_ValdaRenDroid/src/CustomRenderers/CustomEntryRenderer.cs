/*
 * Renders the shared CustomEntry control on Android as a standard entry. Its native text field
 * gets a transparent background and asks the keyboard not to switch to its full-screen extract
 * editor. Both settings are applied once the base renderer has created the native control.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ValdaRen.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ValdaRen.CustomRenderers.CustomEntry), typeof(CustomEntryRenderer))]
namespace ValdaRen.Droid.CustomRenderers
{
    class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Android.Content.Context context) : base(context)
        {

        }

        public CustomEntryRenderer(Context context, IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                // ImeFlags.NoExtractUi is cast to ImeAction so it can be assigned, and the
                // assignment overwrites any IME options already on the control.
                Control.ImeOptions = (ImeAction)ImeFlags.NoExtractUi;               
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
