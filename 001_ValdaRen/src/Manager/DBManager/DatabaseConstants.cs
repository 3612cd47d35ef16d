/*
 * Holds the database storage file name, the table names (including the download queue table) and a
 * version number as compile-time constants shared by the DB manager.
 */
namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// This class declares all the constants that are required by DB manager.
    /// </summary>
    public class DatabaseConstants
    {
		/// <summary>
		/// A bare file name with no directory part.
		/// </summary>
		public const string DATABASE_STORAGE_FILE = "valdarendb.db3";

		//tables
        public const string TABLE_COURSE = "Course";
        public const string TABLE_CATEGORY = "Category";
        public const string TABLE_CATEGORY_COURSE = "CategoryCourse";
        public const string TABLE_USER = "UserProfileModel";
        public const string TABLE_LESSON = "Lesson";
        public const string TABLE_QUIZ = "Quiz";
        public const string TABLE_QUESTION = "Question";
        public const string TABLE_JOB = "Job";
        public const string TABLE_AnalyticsEventKeyTracker = "AnalyticsEventKeyTracker";
        public const string TABLE_NOTIFICATION = "Notification";
        /// <summary>
        /// Unlike the other members this is an int, not a table name; as a const it is copied into
        /// each referencing assembly at compile time, so changing it needs those assemblies
        /// rebuilt.
        /// </summary>
        public const int DATABASE_VERSION = 10;

        //Download queue
        public const string TABLE_DOWNLOAD_QUEUE = "DownloadQueue";
    }
}
