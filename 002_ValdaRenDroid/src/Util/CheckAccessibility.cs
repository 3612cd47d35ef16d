/*
 * Reports whether any enabled accessibility service gives spoken feedback, such as a screen
 * reader.
 */
using Android.AccessibilityServices;
using Android.App;
using Android.Content;
using Android.Views.Accessibility;
using Com.ViewPagerIndicator;
using Java.Util;
using ValdaRen.Helpers;
using System;
using Xamarin.Forms;

[assembly: Dependency(typeof(ValdaRen.Droid.Util.CheckAccessibility))]
namespace ValdaRen.Droid.Util
{
    public class CheckAccessibility : ICheckAccessibility
    {
        public bool IsAccessibilityEnabled()
        {
            try
            {
                var manager = (AccessibilityManager)Android.App.Application.Context.GetSystemService(Context.AccessibilityService);

                var accessibilityList = manager?.GetEnabledAccessibilityServiceList(FeedbackFlags.Spoken);
                // A null manager or list makes the comparison false through null propagation; an
                // exception is logged and also yields false.
                return accessibilityList?.Count > 0;
            }
            catch (Exception ex)
            {
                AppCenterSDK_Android.Instance.TrackCustomException(ex);
                return false;
            }
        }
    }
}
