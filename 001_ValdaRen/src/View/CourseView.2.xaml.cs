/*
 * Builds the course screen, binding it to the shared CourseViewModel singleton. It keeps the
 * add-courses button text localized and picks a category item template by device type. On tablets
 * each category is a bordered button inside a ViewCell. On other devices it is a CategoryItemView.
 * Either way a tap runs the page view model's CategoryClicked command with the tapped category as
 * its parameter.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.View.Base;
using ValdaRen.View.ContentViews;
using ValdaRen.ViewModel;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseView : BaseContentView, IViewUpdateListener
    {
        public CourseView()
        {
            
            // The binding context is set before InitializeComponent so that XAML bindings resolve
            // against the singleton view model as soon as they are created.
            BindingContext = CourseViewModel.Instance;
            InitializeComponent();
            AddCoursesBtn.Text = LocalizationHelper.GetLocalizedString("EMS_Add_Courses");
            // Reads the context back through the bindable property and subscribes only if it is a
            // CourseViewModel, so the button label follows later language switches.
            if(GetValue(BindingContextProperty) is CourseViewModel courseView)
            {
                courseView.onLanguageChanged += CourseViewModel_OnLanguageChanged;
            }
            if (App.IsTablet)
            {
                CategoryDataTemplate = new DataTemplate(() =>
                {
                    var button = new Button
                    {
                        StyleId = "CategoryBtn",
                        WidthRequest = 150,
                        Margin = new Thickness(5),
                        Padding = new Thickness(5, 0),
                        BorderWidth = 1,
                        BorderRadius = 18,
                        HeightRequest = 36,
                        BorderColor = (Color)Application.Current.Resources["CategoryBorderColor"],
                        FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        IsEnabled = true,

                    };
                    // Each item's binding context is one category object, so colors, text and the
                    // parameter bind to that item.
                    button.SetBinding(VisualElement.BackgroundColorProperty, new Binding(path: "CategoryBackgroundColor", mode: BindingMode.TwoWay));
                    button.SetBinding(Button.TextColorProperty, new Binding(path: "CategoryTextColor"));
                    // The command lives on the page's view model, not on the item, so the binding
                    // goes through the CoursePage element's BindingContext instead of the item's
                    // own context.
                    button.SetBinding(Button.CommandProperty, new Binding { Path = "BindingContext.CategoryClicked", Source = CoursePage });
                    button.SetBinding(Button.TextProperty, new Binding(path: "Name", mode: BindingMode.Default));
                    // Path "." passes the whole category object to CategoryClicked rather than one
                    // of its properties.
                    button.SetBinding(Button.CommandParameterProperty, new Binding
                    {
                        Path = "."
                    });

                    return new ViewCell { View = button };
                });
            }
            else
            {
                CategoryDataTemplate = new DataTemplate(() =>
                {
                    var customView = new CategoryItemView()
                    {
                        
                    };
                    // Same routing as the tablet button: the command comes from the page's view
                    // model and the category item is the parameter.
                    customView.SetBinding(CategoryItemView.CommandProperty, new Binding { Path = "BindingContext.CategoryClicked", Source = CoursePage });
                    customView.SetBinding(CategoryItemView.CommandParameterProperty, new Binding
                    {
                        Path = "."
                    });
                    return customView;
                });
            }
            
        }

        /// <summary>
        /// Raised by the view model's onLanguageChanged event and re-reads the same resource key
        /// used in the constructor.
        /// </summary>
        private void CourseViewModel_OnLanguageChanged(object sender, EventArgs e)
        {
            AddCoursesBtn.Text = LocalizationHelper.GetLocalizedString("EMS_Add_Courses");
        }
    }
}
