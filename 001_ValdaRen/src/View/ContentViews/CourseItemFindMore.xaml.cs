/*
 * A list cell that switches its course and category labels between truncated single-line text and
 * fully wrapped text each time the expand handler runs.
 */
using Xamarin.Forms;

namespace ValdaRen.View.ContentViews
{
    public partial class CourseItemFindMore : ViewCell
    {
        public CourseItemFindMore()
        {
            InitializeComponent();
        }

        void ExpandCourseDetails(System.Object sender, System.EventArgs e)
        {
            // Each label flips on its own current mode, so one starting in any mode other than
            // TailTruncation becomes truncated first.
            CourseName.LineBreakMode = CourseName.LineBreakMode == LineBreakMode.TailTruncation ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
            CategoryName.LineBreakMode = CategoryName.LineBreakMode == LineBreakMode.TailTruncation ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
        }
    }
}
