using SQLite;

namespace ValdaRen.Model
{
    /// <summary>
    /// A course queued for download; one entry per course.
    /// </summary>
    public class DownloadQueue
    {
        [PrimaryKey]
        public int CourseId { get; set; }
        public int LessonId { get; set; }

        /// <summary>
        /// True when the whole course is to be downloaded.
        /// </summary>
        public bool DownloadFullCourse { get; set; }
    }
}
