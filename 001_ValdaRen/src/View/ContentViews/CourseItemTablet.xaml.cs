/*
 * A tablet course item: a StackLayout loaded from compiled XAML whose bindable Command and
 * CommandParameter let a parent bind an action and its argument, plus a handler that changes how
 * the course and category labels break their lines.
 */
using ValdaRen.Helpers;
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews
{
    [ComVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseItemTablet : StackLayout
    {
        /// <summary>
        /// Both properties default to null, so a Command left unbound does nothing until a value is
        /// set.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(CourseItemTablet), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(CourseItemTablet), null);
        
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public CourseItemTablet()
        {
            // Creates the named labels that ExpandCourseDetails uses, so it must run first.
            InitializeComponent();
        }

        private void ExpandCourseDetails(object sender, EventArgs e)
        {
            // Each label takes whatever mode UtilityHelper computes from that label's current
            // state.
            CourseName.LineBreakMode = UtilityHelper.SwitchLineBreakMode(CourseName);
            CategoryName.LineBreakMode = UtilityHelper.SwitchLineBreakMode(CategoryName);
        }
    }
}
