using System.Collections.Generic;

namespace ValdaRen.Model
{
    /// <summary>
    /// A course's content as the content pages get it: its items and its learning flow.
    /// </summary>
    public class CourseContent
    {
        public CourseContent(List<CourseItem> courseItems)
        {
            CourseItems = courseItems;
        }

        public List<CourseItem> CourseItems { get; set; }

        /// <summary>
        /// True when the items must be taken in order.
        /// </summary>
        public bool LearningFlowType { get; set; }
    }

    /// <summary>
    /// What the course details popup shows of a course the user has not registered for: its
    /// name, image and the titles of its items.
    /// </summary>
    public class CourseMetaContent
    {
        public string CourseName { get; set; }
        public string CourseImage { get; set; }
        public List<string> CourseItems { get; set; }
    }
}
