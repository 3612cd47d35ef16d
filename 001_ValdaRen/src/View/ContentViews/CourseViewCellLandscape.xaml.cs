/*
 * Cell for a course item whose handler resets the course and category labels' line break modes to
 * whatever a helper returns for each label.
 */
using ValdaRen.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseViewCellLandscape : ViewCell
    {
        public CourseViewCellLandscape()
        {
            // Builds the XAML-declared labels, so CourseName and CategoryName exist before the
            // handler below uses them.
            InitializeComponent();
        }

        private void ExpandCourseDetails(object sender, EventArgs e)
        {
            CourseName.LineBreakMode = UtilityHelper.SwitchLineBreakMode(CourseName);
            CategoryName.LineBreakMode = UtilityHelper.SwitchLineBreakMode(CategoryName);
        }
    }
}
