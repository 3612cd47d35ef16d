/*
 * Takes over rendering of every Xamarin.Forms ProgressBar on Android and tints both its
 * indeterminate and its progress drawable gray. SrcIn keeps each drawable's shape but paints it in
 * that single color. The tint is applied once, when an element is attached and the native control
 * exists.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using ValdaRen.Droid.CustomRenderers;
using System;
using Xamarin.Forms;
using fp = Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.ProgressBar), typeof(ProgressRenderer))]
namespace ValdaRen.Droid.CustomRenderers
{
    class ProgressRenderer : Xamarin.Forms.Platform.Android.ProgressBarRenderer
    {
        public ProgressRenderer(Context context) : base(context)
        {

        }

        public ProgressRenderer(Context context, IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(context)
        {

        }
        protected override void OnElementChanged(fp.ElementChangedEventArgs<Xamarin.Forms.ProgressBar> e)
        {
            base.OnElementChanged(e);

            // A null NewElement means the renderer is being detached, so there is nothing to tint.
            if (e.NewElement == null)
                return;

            if (Control != null)
            {
                UpdateBarColor();
            }

        }

        void UpdateBarColor()
        {
            Control.IndeterminateDrawable.SetColorFilter(Android.Graphics.Color.Gray, Android.Graphics.PorterDuff.Mode.SrcIn);
            Control.ProgressDrawable.SetColorFilter(Android.Graphics.Color.Gray, Android.Graphics.PorterDuff.Mode.SrcIn);

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
