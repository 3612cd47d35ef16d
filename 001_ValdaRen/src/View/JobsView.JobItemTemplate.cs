/*
 * Builds the list cell for one job entry in code: an HTML description, an "applied" message, and
 * Know More and Apply buttons whose state follows the bound item's applyStatus. GetResource finds
 * converters and colours in the view's own resources first, then in the application's. Each cell
 * binds to jobDescription, applyStatus, jobLink and jobData on its binding context. Button clicks
 * go to KnowMore_Clicked and Apply_Clicked, with the link or job data set as each button's
 * CommandParameter.
 */
using LabelHtml.Forms.Plugin.Abstractions;
using ValdaRen.Helpers;
using ValdaRen.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    public partial class JobsView : BaseContentView
    {
        /// <summary>
        /// A key in the view's own Resources wins over an application-wide resource with the same
        /// key; the application dictionary is only consulted when the local lookup fails or
        /// Resources is null.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each call builds a fresh control tree, so every row gets its own buttons, triggers and
        /// Clicked subscriptions.
        /// </summary>
        private ViewCell LoadJobItemTemplate()
        {
            var descriptionLabel = new HtmlLabel
            {
                HeightRequest = 130,
                Margin = new Thickness(20, 20, 20, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // The description text passes through the converter before display, and the label
            // keeps a fixed 130 height whatever the text length.
            descriptionLabel.SetBinding(Label.TextProperty,
                new Binding("jobDescription", converter: (IValueConverter)GetResource("addingellipsizetodesc")));

            var appliedMessageLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0),
                Text = (string)new TranslateExtension { Text = "AppliedJobMessage" }.ProvideValue(null),
                TextColor = ColorConstants.AppHeaderColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            // The label shows only when the converter turns the row's applyStatus into true.
            appliedMessageLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("applyStatus", converter: (IValueConverter)GetResource("jobappliedmessagevisibilityConverter")));

            var knowMoreButton = new Button
            {
                Text = (string)new TranslateExtension { Text = "KnowMoreBtnText" }.ProvideValue(null),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                TextColor = (Color)GetResource("KnowMoreTextColor"),
                BackgroundColor = Color.Transparent,
                WidthRequest = 65,
                HorizontalOptions = LayoutOptions.End
            };
            // No Command is set, so CommandParameter only carries the row's jobLink on the button
            // for the Clicked handler.
            knowMoreButton.SetBinding(Button.CommandParameterProperty, new Binding("jobLink"));
            knowMoreButton.Clicked += KnowMore_Clicked;

            var applyButton = new Button
            {
                Text = (string)new TranslateExtension { Text = "ApplyBtnText" }.ProvideValue(null),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                BorderWidth = 1,
                BorderRadius = 25,
                BorderColor = (Color)GetResource("ApplyButtonColor"),
                TextColor = (Color)GetResource("ApplyButtonColor"),
                BackgroundColor = Color.Transparent,
                WidthRequest = 100,
                IsEnabled = true,
                IsVisible = true
            };
            applyButton.SetBinding(Button.CommandParameterProperty, new Binding("jobData"));
            applyButton.HorizontalOptions = LayoutOptions.End;
            applyButton.Clicked += Apply_Clicked;

            // While this converter maps applyStatus to "True", the button stays visible but is
            // disabled and drawn in the disabled text and border colours.
            applyButton.Triggers.Add(new DataTrigger(typeof(Button))
            {
                Binding = new Binding("applyStatus", converter: (IValueConverter)GetResource("jobapplyingbtnvisibilityConverter")),
                Value = "True",
                Setters =
                {
                    new Setter { Property = Button.TextColorProperty, Value = GetResource("ApplyBtnDisableStateTextColor") },
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = false },
                    new Setter { Property = Button.BorderColorProperty, Value = GetResource("ApplyBtnDisableBorderderTextColor") },
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });
            // This uses the same converter as the applied message's IsVisible binding, so the
            // Apply button hides in exactly the rows where that message appears.
            applyButton.Triggers.Add(new DataTrigger(typeof(Button))
            {
                Binding = new Binding("applyStatus", converter: (IValueConverter)GetResource("jobappliedmessagevisibilityConverter")),
                Value = "True",
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                }
            });

            // EndAndExpand pushes the two buttons to the right end of the footer, leaving the
            // applied message on the left.
            var buttonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            buttonsLayout.Children.Add(knowMoreButton);
            buttonsLayout.Children.Add(applyButton);

            var footerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 20, 10)
            };
            footerLayout.Children.Add(appliedMessageLabel);
            footerLayout.Children.Add(buttonsLayout);

            var contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            contentLayout.Children.Add(descriptionLabel);
            contentLayout.Children.Add(footerLayout);

            // The root layout supplies the row background colour, and its one-unit padding
            // surrounds the content on all four sides.
            var rootLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(1, 1, 1, 1),
                BackgroundColor = (Color)GetResource("ExpandedListItemColor")
            };
            rootLayout.Children.Add(contentLayout);

            return new ViewCell { View = rootLayout };
        }
    }
}
