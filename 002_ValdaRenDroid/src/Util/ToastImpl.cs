/*
 * Shows a toast through the application context, so no activity is needed; showLong selects the
 * long duration, otherwise the short one is used.
 */
using Android.App;
using Android.Widget;
using ValdaRen.Manager;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.ToastImpl))]
namespace ValdaRen.Droid.Util
{
    internal class ToastImpl : IToastImpl
    {
        public void ShowToast(string toastString, bool showLong = false)
        {
            var toastLength = ToastLength.Short;
            if (showLong)
            {
                toastLength = ToastLength.Long;
            }
            Android.Widget.Toast.MakeText(Application.Context, toastString, toastLength).Show();
        }
    }
}
