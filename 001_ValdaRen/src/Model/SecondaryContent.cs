using SQLite;
using SQLiteNetExtensions.Attributes;

namespace ValdaRen.Model
{
    /// <summary>
    /// A further file of a lesson (e.g. one linked from the lesson), with its download state.
    /// </summary>
    public class SecondaryContent
    {
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public string contentUrl { get; set; }
        public string name { get; set; }

        /// <summary>
        /// An EnumHelper.LessonStatus value.
        /// </summary>
        public int isLocal { get; set; }
        public string localPath { get; set; }

        /// <summary>
        /// Local key (_id) of the lesson.
        /// </summary>
        [ForeignKey(typeof(Lesson))]
        public int lessonId { get; set; }

        [ManyToOne]
        public Lesson lesson { get; set; }
    }
}
