using System;
using Android.Views;
using Android.Views.Accessibility;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Effects")]
[assembly: ExportEffect(typeof(ValdaRen.Droid.CustomEffects.FocusEffect), "FocusEffect")]
namespace ValdaRen.Droid.CustomEffects
{
    /// <summary>
    /// Implements automatic focus to be read by this is used to make the screen reader read the content of a control as soon as the screen is open
    /// </summary>
    /// <seealso cref="Xamarin.Forms.Platform.Android.PlatformEffect" />
    public class FocusEffect : PlatformEffect
    {
        /// <summary>
        /// Fires when effect attached
        /// </summary>
        protected override void OnAttached()
        {
            if (Control != null)
            {
                try
                {
                    // A ViewFocused event sourced from the control is sent when the effect
                    // attaches, so a screen reader moves to the control and reads it.
                    AccessibilityEvent ae = AccessibilityEvent.Obtain();
                    ae.SetSource(Control);

                    #region Complete Android API AccessibilityEvent Class Documentation https://developer.android.com/reference/android/view/accessibility/AccessibilityEvent

                    ae.EventType = EventTypes.ViewFocused;
                    ae.ClassName = "AccessibilityEvent";
                    ae.PackageName = Android.App.Application.Context.PackageName;

                    #endregion

                    // Parent must be set. A missing parent throws, which is only reported, and no
                    // announcement is made.
                    Control.Parent.RequestSendAccessibilityEvent(Control, ae);
                }
                catch (Exception ex)
                {
                    // Errors are reported to App Center and not rethrown, so attaching never
                    // fails.
                    Util.AppCenterSDK_Android.Instance.TrackCustomException(ex);
                }
            }
        }

        /// <summary>
        /// Fires when effect removed
        /// </summary>
        protected override void OnDetached()
        {

        }
    }
}
