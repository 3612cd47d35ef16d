/*
 * Builds a pill-shaped category button. Its text and colours bind to the inherited BindingContext,
 * a category item with Name, CategoryBackgroundColor and CategoryTextColor. The tap command and
 * its parameter come from this view's own bindable properties. A parent sets Command and
 * CommandParameter on the view, and the button forwards them because its command bindings use the
 * view itself as source.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ValdaRen.View.ContentViews
{
    /// <summary>
    /// One category in the phone's category strip: a rounded button showing the category name in
    /// its selection colours. Tapping it runs Command with CommandParameter.
    /// </summary>
    public class CategoryItemView : ContentView
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CategoryItemView), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CategoryItemView), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public CategoryItemView()
        {
            Button categoryButton = new Button
            {
                Margin = new Thickness(5, 0),
                Padding = new Thickness(10, 0),
                BorderWidth = 1,
                CornerRadius = 18,
                HeightRequest = 36,
                BorderColor = Helpers.UtilityHelper.GetColorFromKey("CategoryBorderColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                VerticalOptions = LayoutOptions.Center
            };
            // These three bindings name no source, so they resolve against the BindingContext the
            // view inherits, such as the item of a list template.
            categoryButton.SetBinding(Button.TextProperty, "Name");
            categoryButton.SetBinding(BackgroundColorProperty, "CategoryBackgroundColor");
            categoryButton.SetBinding(Button.TextColorProperty, "CategoryTextColor");
            // Source is this view, not the BindingContext, so changing Command or CommandParameter
            // on the view updates the button at once.
            categoryButton.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));
            categoryButton.SetBinding(Button.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));
            Content = categoryButton;
        }
    }
}
