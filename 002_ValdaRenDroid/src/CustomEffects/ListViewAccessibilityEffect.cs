using Android.Views;
using ValdaRen.Droid.CustomEffects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(ListViewAccessibilityEffect), "ListViewAccessibilityEffect")]
namespace ValdaRen.Droid.CustomEffects
{
    /// <summary>
    /// Making our list accessible for this purpose is requried to focus each item individually 
    /// And focus should shift to each row individually  
    /// </summary>
    public class ListViewAccessibilityEffect : PlatformEffect
    {

        protected override void OnAttached()
        {
            if (Control != null)
            {
                try
                {
                    // No applies to the list view alone, not its rows, so the screen reader skips
                    // the container and focuses rows one by one.
                    Control.ImportantForAccessibility = ImportantForAccessibility.No;
                    Control.Focusable = true;
                }
                catch(System.Exception ex)
                {
                    Util.AppCenterSDK_Android.Instance.TrackCustomException(ex);
                }
            }          
        }

        protected override void OnDetached()
        {

        }
    }
}
