/*
 * Restyles every Entry in the app: transparent background, 5 px top and bottom padding, and the
 * TextBoxCursorDrawable cursor. On API 29 and above the cursor is set through the public
 * SetTextCursorDrawable. Older versions write the drawable id into TextView's private int field
 * mCursorDrawableRes through JNI.
 */
using System;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValdaRen.Droid.CustomRenderers;
using Android.OS;
using ValdaRen.Helpers;
using ValdaRen.Droid;

[assembly: ExportRenderer(typeof(Entry), typeof(SearchEntryRenderer))]
namespace ValdaRen.Droid.CustomRenderers
{
    class SearchEntryRenderer : EntryRenderer
    {
        public SearchEntryRenderer(Context context) : base(context)
        {
        }

        public SearchEntryRenderer(Context context, IntPtr javaReference,
            Android.Runtime.JniHandleOwnership transfer) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Styling runs only once a native control exists, so an element change that leaves
            // Control null is not restyled.
            if (Control != null)
            {
                // Set Backgroud
                Control?.SetBackgroundColor(Android.Graphics.Color.Transparent);

                // Set Padding
                Control?.SetPadding(0, 5, 0, 5);

                // Set Cursor
                if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Q)
                {
                    Control?.SetTextCursorDrawable(Resource.Drawable.TextBoxCursorDrawable);
                }
                else
                {
                    // Looks up the field id on the TextView class, then sets that int field on
                    // this control's Java handle.
                    IntPtr intPtrCursorRes = Android.Runtime.JNIEnv.GetFieldID(Android.Runtime.JNIEnv.FindClass(typeof(Android.Widget.TextView)), "mCursorDrawableRes", "I");
                    Android.Runtime.JNIEnv.SetField(Control.Handle, intPtrCursorRes, Resource.Drawable.TextBoxCursorDrawable);
                }

            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
