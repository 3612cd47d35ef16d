/*
 * Builds a radio group from a bindable item source, drawing each option as a framed row. Each row
 * holds the radio button, an optional image and a text label. Setting CustomSource copies the
 * value into the base ItemsSource and rebuilds all rows from the group's Items. The whole frame
 * toggles its button on tap. Images are capped at 80 units in each direction once their size is
 * known.
 */
using ValdaRen.View.ContentViews;
using Xamarin.Forms;

namespace ValdaRen.View
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CustomRadioGroup : BindableRadioGroup
    {
        #region Properties

        public static BindableProperty CustomSourceProperty = BindableProperty.Create(nameof(CustomSource), typeof(System.Collections.IEnumerable), typeof(CustomRadioGroup), defaultValue: null, propertyChanged: HandleCustomSourcePropertyChanged);
        public System.Collections.IEnumerable CustomSource
        {
            get => (System.Collections.IEnumerable)GetValue(CustomSourceProperty);
            set 
            {
                SetValue(CustomSourceProperty, value);
                // Bindings call SetValue directly and skip this setter, so the property-changed
                // handler repeats this assignment to keep ItemsSource in sync.
                ItemsSource = value;
            }
        }

        #endregion



        public CustomRadioGroup()
        {
            
        }

        #region Handler 
        /// <summary>
        /// Runs on every CustomSource change, including binding updates. It pushes the source into
        /// ItemsSource before rebuilding, so the rebuild reads the updated Items.
        /// </summary>
        static void HandleCustomSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomRadioGroup materialRadioGroup = bindable as CustomRadioGroup;
            if (materialRadioGroup != null)
            {
                materialRadioGroup.ItemsSource = materialRadioGroup.CustomSource;
                CreateCustomRadioButtons(materialRadioGroup);
            }
        }
        #endregion

        #region Helper
        /// <summary>
        /// Lays out the row in order: radio button, optional image, label. The label takes its text
        /// and color from the button's option.
        /// </summary>
        static StackLayout CreateOptionLayout(CustomRadioButton item)
        {
            StackLayout internalLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };

            internalLayout.Children.Add(item);

            var label = new Label
            {
                Text = item.OptionValue.Text,
                TextColor = item.TextColor,
                VerticalOptions = LayoutOptions.Center

            };
            if (item.OptionValue.ImageUrl != null)
            {
                // Puts the one-unit gap on the label's side facing the image, which is the left in
                // left-to-right layout and the right otherwise.
                if (ValdaRen.Helpers.UtilityHelper.FlexDirection() == FlowDirection.LeftToRight) { label.Margin = new Thickness(1, 0, 0, 0); } else { label.Margin = new Thickness(0, 0, 1, 0); }
                var image = new Image
                {
                    Source = item.OptionValue.ImageUrl,
                    Margin = new Thickness(0, 5, 0, 5)
                };
               
                image.SizeChanged += OptionImage_SizeChanged;
                internalLayout.Children.Add(image);

            }
            internalLayout.Children.Add(label);

            return internalLayout;
        }

        /// <summary>
        /// Only shrinks, never enlarges. An image measured at 120 by 60 gets WidthRequest 80 and
        /// keeps its height.
        /// </summary>
        static void OptionImage_SizeChanged(object sender, System.EventArgs e)
        {
            var image = (Image)sender;  
            if(image.Width > 80)
            {
                image.WidthRequest = 80;
            }
            if (image.Height > 80)
            {
                image.HeightRequest = 80;
            }
        }

        /// <summary>
        /// Clears existing children first, so repeated source changes replace the rows rather than
        /// adding duplicates.
        /// </summary>
        static void CreateCustomRadioButtons(CustomRadioGroup customRadioGroup)
        {
            System.Collections.ObjectModel.ObservableCollection<CustomRadioButton> optionsCollection = customRadioGroup.Items;

            customRadioGroup.Children.Clear();
            foreach (var optionItem in optionsCollection)
            {
                var radiobutton = optionItem;
                radiobutton.Margin = new Thickness(1);
                radiobutton.HorizontalOptions = LayoutOptions.StartAndExpand;
                radiobutton.FontSize = Font.SystemFontOfSize(12);
                radiobutton.VerticalOptions = LayoutOptions.Center;
                

                var optionLayout = CreateOptionLayout(radiobutton);



                var optionFrame = new Frame();
                optionFrame.BackgroundColor = Helpers.UtilityHelper.GetColorFromKey("QuizOptionBackGroundColor");
                optionFrame.CornerRadius = 5;
                optionFrame.IsClippedToBounds = true;
                optionFrame.BorderColor = Helpers.UtilityHelper.GetColorFromKey("QuizOptionBorderColor");
                optionFrame.HasShadow = false;
                optionFrame.Padding = 1;
                optionFrame.Content = optionLayout;

                


                var tapGestureRecognizer = new TapGestureRecognizer();
                // The tap handler captures this iteration's button, so each frame flips only its
                // own option's Checked state.
                tapGestureRecognizer.Tapped += (sender, e) => radiobutton.Checked =!radiobutton.Checked;
                optionFrame.GestureRecognizers.Add(tapGestureRecognizer);
                optionFrame.Margin = new Thickness(18, 0, 15, 5);
                customRadioGroup.Children.Add(optionFrame);

                // Runs after each row is added. A SelectedIndex of 0 is reset to -1, so the first
                // option does not start out selected.
                if(customRadioGroup.SelectedIndex == 0)
                {
                    customRadioGroup.SelectedIndex = -1;
                }
            }
        }

        #endregion
    }
}
