/*
 * A list cell whose handler toggles its course and category labels between a truncated single line
 * and fully wrapped text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseItemFindMoreLandscape : ViewCell
    {
        public CourseItemFindMoreLandscape()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each label flips on its own mode, and any mode other than tail truncation becomes tail
        /// truncation, so the two stay in step only if they start alike.
        /// </summary>
        void ExpandCourseDetails(object sender, EventArgs e)
        {
            CourseName.LineBreakMode = CourseName.LineBreakMode == LineBreakMode.TailTruncation ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
            CategoryName.LineBreakMode = CategoryName.LineBreakMode == LineBreakMode.TailTruncation ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
        }
    }
}
