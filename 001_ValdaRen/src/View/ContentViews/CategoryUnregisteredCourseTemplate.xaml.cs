using ValdaRen.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews
{
    /// <summary>
    /// One course in the tablet grid of courses not yet registered: logo, name, category and
    /// whether it is added.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryUnregisteredCourseTemplate : ContentView
    {
        public CategoryUnregisteredCourseTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tapping the name toggles both labels between one line and the full text.
        /// </summary>
        private void ExpandCourseDetails(object sender, EventArgs e)
        {
            CourseName.LineBreakMode = UtilityHelper.SwitchLineBreakMode(CourseName);
            CategoryName.LineBreakMode = UtilityHelper.SwitchLineBreakMode(CategoryName);
        }
    }
}
