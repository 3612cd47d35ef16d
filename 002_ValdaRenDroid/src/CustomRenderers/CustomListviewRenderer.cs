/*
 * Renders the CustomListview element on Android with its native list view stripped of state
 * saving.
 */
using Android.Content;
using ValdaRen.Droid.CustomRenderers;
using ValdaRen.View.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomListview), typeof(CustomListviewRenderer))]
namespace ValdaRen.Droid.CustomRenderers
{
    class CustomListviewRenderer : ListViewRenderer
    {
        public CustomListviewRenderer(Context context) : base(context)
        { }
        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // -1 equals View.NoId, so the view has no id for Android's saved state to be keyed
                // on, and SaveEnabled false stops it saving state at all.
                Control.Id = -1;
                Control.SaveEnabled = false;
            }
        }
    }
}
