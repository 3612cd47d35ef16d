/*
 * Connects CustomRadioButton to a native Android RadioButton. Checked is kept in sync in both
 * directions, and TextColor flows from the element to the control. The native button is created
 * once, and its original text colours are saved so they can be restored whenever the element's
 * colour is Color.Default.
 */
using System;
using Android.Content;
using CheckBox = Android.Widget.CheckBox;
using ICheckable = Android.Widget.ICheckable;
using ResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValdaRen.Droid.CustomRenderers;
using ValdaRen.View.ContentViews;

[assembly: ExportRenderer(typeof(ValdaRen.View.ContentViews.CustomRadioButton), typeof(RadioButtonRenderer))]
namespace ValdaRen.Droid.CustomRenderers
{
    public class RadioButtonRenderer : ViewRenderer<CustomRadioButton, Android.Widget.RadioButton>
    {
        /// <summary>
        /// Text colours taken from a freshly created button, before any custom colour is applied.
        /// </summary>
        private Android.Content.Res.ColorStateList defaultTextColor;

        public RadioButtonRenderer(Context context) : base(context)
        {

        }

        public RadioButtonRenderer(Context context, IntPtr javaReference,
            Android.Runtime.JniHandleOwnership transfer) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomRadioButton> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                Android.Widget.RadioButton radbtn = new Android.Widget.RadioButton(Context);
                defaultTextColor = radbtn.TextColors;
                // User taps flow back to the element through RadButton_CheckedChange.
                radbtn.CheckedChange += RadButton_CheckedChange;

                SetNativeControl(radbtn);
            }

            // e.NewElement is dereferenced, so a change to a null element is not supported.
            Control.Checked = e.NewElement.Checked;
            UpdateTextColor();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "Checked":
                    // Android raises CheckedChange only when the state actually changes, and the
                    // echoed value equals Element.Checked. This keeps the two-way sync from
                    // looping.
                    Control.Checked = Element.Checked;
                    break;
                case "TextColor":
                    UpdateTextColor();
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void RadButton_CheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            Element.Checked = e.IsChecked;
        }

        private void UpdateTextColor()
        {
            if (Control == null || Element == null)
            {
                return;
            }

            // Color.Default restores the saved native colours; any other colour is converted with
            // ToAndroid.
            if (Element.TextColor == Xamarin.Forms.Color.Default)
            {
                Control.SetTextColor(defaultTextColor);
            }
            else
            {
                Control.SetTextColor(Element.TextColor.ToAndroid());
            }
        }
    }
}
