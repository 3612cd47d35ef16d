using System;
using System.Collections;
using System.Collections.ObjectModel;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using Xamarin.Forms;

namespace ValdaRen.View
{
    /// <summary>
    /// A vertical group of radio buttons built from ItemsSource, one CustomRadioButton per Option.
    /// At most one button is checked; SelectedIndex holds its position, or -1 when none is.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        #region Properties

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BindableRadioGroup), defaultValue: null, propertyChanged: HandleItemsSourcePropertyChanged);

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(BindableRadioGroup), defaultValue: -1, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleSelectedIndexPropertyChanged);

        /// <summary>
        /// Raised with the index of the button the user checked.
        /// </summary>
        public event EventHandler<int> CheckedChanged;

        /// <summary>
        /// Set while SelectedIndex checks and unchecks the buttons, so those changes are not taken
        /// for the user's.
        /// </summary>
        private bool isApplyingSelectedIndex;

        /// <summary>
        /// The buttons built from ItemsSource, in its order; each one's Id is its index.
        /// </summary>
        public ObservableCollection<CustomRadioButton> Items { get; } = new ObservableCollection<CustomRadioButton>();

        /// <summary>
        /// The options to offer. Setting it rebuilds Items and the children.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        #endregion

        #region Handler

        static void HandleItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            BindableRadioGroup radioGroup = (BindableRadioGroup)bindable;
            foreach (CustomRadioButton oldButton in radioGroup.Items)
            {
                oldButton.CheckedChanged -= radioGroup.OnButtonCheckedChanged;
            }
            radioGroup.Items.Clear();
            radioGroup.Children.Clear();
            if (newValue is IEnumerable options)
            {
                int index = 0;
                foreach (object option in options)
                {
                    CustomRadioButton radioButton = new CustomRadioButton
                    {
                        Id = index,
                        OptionValue = option as Option,
                        Checked = index == radioGroup.SelectedIndex
                    };
                    radioButton.CheckedChanged += radioGroup.OnButtonCheckedChanged;
                    radioGroup.Items.Add(radioButton);
                    radioGroup.Children.Add(radioButton);
                    index++;
                }
            }
        }

        static void HandleSelectedIndexPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            BindableRadioGroup radioGroup = (BindableRadioGroup)bindable;
            radioGroup.isApplyingSelectedIndex = true;
            foreach (CustomRadioButton radioButton in radioGroup.Items)
            {
                bool isSelected = radioButton.Id == (int)newValue;
                if (radioButton.Checked != isSelected)
                {
                    radioButton.Checked = isSelected;
                }
            }
            radioGroup.isApplyingSelectedIndex = false;
        }

        /// <summary>
        /// Checking a button unchecks the others and selects it; unchecking the selected one
        /// leaves the group with no selection. CheckedChanged is raised only for a new
        /// selection made on a button, not when SelectedIndex itself checks one.
        /// </summary>
        void OnButtonCheckedChanged(object sender, bool isChecked)
        {
            CustomRadioButton radioButton = (CustomRadioButton)sender;
            if (isApplyingSelectedIndex)
            {
                return;
            }
            if (isChecked && radioButton.Id != SelectedIndex)
            {
                SelectedIndex = radioButton.Id;
                CheckedChanged?.Invoke(this, radioButton.Id);
            }
            else if (radioButton.Id == SelectedIndex)
            {
                SelectedIndex = -1;
            }
        }

        #endregion
    }
}
