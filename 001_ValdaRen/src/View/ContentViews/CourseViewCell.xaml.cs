/*
 * A Xamarin.Forms list cell that frames a course entry and, on its event, resets the course and
 * category labels' line breaking from UtilityHelper.SwitchLineBreakMode.
 */
using System;
using ValdaRen.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseViewCell : ViewCell
    {
        public CourseViewCell()
        {
            InitializeComponent();
            // CourseFrame exists only after InitializeComponent loads the XAML, so the margin must
            // be set after it.
            CourseFrame.Margin = new Thickness(20, 16, 20, 0);
        }

        private void ExpandCourseDetails(object sender, EventArgs e)
        {
            // Each label gets whatever mode the helper returns for its current state.
            CourseName.LineBreakMode = UtilityHelper.SwitchLineBreakMode(CourseName);
            CategoryName.LineBreakMode = UtilityHelper.SwitchLineBreakMode(CategoryName);
        }
    }
}
