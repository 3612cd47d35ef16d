using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace ValdaRen.Model
{
    public class CategoryCourse
    {
        public int Id { get; set; }
        public DateTime LastViewedDate { get; set; }
        public double Percentage { get; set; }
        public bool viewed { get; set; }
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }

        /// <summary>
        /// Local key (_id) of the category.
        /// </summary>
        [ForeignKey(typeof(Category))]
        public int CategoryId { get; set; }

        /// <summary>
        /// Local key (_id) of the course.
        /// </summary>
        [ForeignKey(typeof(Course))]
        public int CourseId { get; set; }

        [ManyToOne]
        public Category Category { get; set; }

        [ManyToOne]
        public Course Course { get; set; }

        /// <summary>
        /// Two entries match only when Id, Percentage and the course (Course.Compare, completion
        /// included) are equal, so a course the server changed is saved. A null argument never
        /// matches.
        /// </summary>
        public bool Compare<T>(T serverCategoryCourse) where T : CategoryCourse
        {
            if (serverCategoryCourse != null)
            {
                if (Id == serverCategoryCourse.Id &&
                    Percentage == serverCategoryCourse.Percentage &&
                    (Course == null ? serverCategoryCourse.Course == null : Course.Compare(serverCategoryCourse.Course)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
