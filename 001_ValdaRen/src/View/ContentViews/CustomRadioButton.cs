/*
 * Defines a bindable radio-button view with no drawing or input logic of its own. It holds checked
 * state, an Option value, text color and font settings as bindable properties, so XAML bindings
 * and a renderer can read and set them. All five are registered TwoWay, so changes flow back to
 * bound sources.
 */
using ValdaRen.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace ValdaRen.View.ContentViews
{
    public class CustomRadioButton : Xamarin.Forms.View
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create("Checked", typeof(bool), typeof(CustomRadioButton), false, BindingMode.TwoWay);

        public static readonly BindableProperty OptionValueProperty =
            BindableProperty.Create("OptionValue", typeof(Option), typeof(CustomRadioButton), null, BindingMode.TwoWay);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(CustomRadioButton), Color.Default, BindingMode.TwoWay);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(Xamarin.Forms.Font), typeof(Label), Xamarin.Forms.Font.Default, BindingMode.TwoWay);

        public static readonly BindableProperty FontNameProperty =
            BindableProperty.Create(nameof(FontName), typeof(string), typeof(Label), string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// Raised by the Checked setter with the new value on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public EventHandler<bool> CheckedChanged;

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            // The event fires only through this setter, so a binding that updates CheckedProperty
            // through SetValue does not raise CheckedChanged.
            set { SetValue(CheckedProperty, value); CheckedChanged?.Invoke(this, value); }
        }
        /// <summary>
        /// Plain property, not bindable.
        /// </summary>
        public int Id { get; set; }

        public Option OptionValue
        {
            get { return (Option)GetValue(OptionValueProperty); }
            set { SetValue(OptionValueProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Xamarin.Forms.Font FontSize
        {
            get { return (Xamarin.Forms.Font)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public string FontName
        {
            get { return (string)GetValue(FontNameProperty); }
            set { SetValue(FontNameProperty, value); }
        }
    }
}
