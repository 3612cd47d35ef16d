using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaRen.Model;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Lesson service calls, including the time-limited blob URLs used to reach lesson files.
    /// </summary>
    public interface IServiceLessonManager
    {
        /// <summary>
        /// Gets the Lesson details of specified Id.
        /// </summary>
        /// <returns>The Lesson details.</returns>
        /// <param name="Id">Identifier.</param>
        List<Lesson> GetLessonDetails(int Id);

        /// <summary>
        /// Gets the All Downloaded Lessons
        /// </summary>
        /// <returns>The all downlaoded Lessonss.</returns>
        List<Lesson> GetAllDownloadedLessons();

        /// <summary>
        /// Sets the Lesson complete to the database.
        /// </summary>
        void SetLessonComplete();

        /// <summary>
        /// Downloads the Lesson.
        /// </summary>
        /// <param name="Id">Identifier.</param>
        void DownloadLesson(int Id);

        /// <summary>
        /// Gets the Valid blob url.
        /// </summary>
        /// <returns>The valid blob url for a lesson.</returns>
        /// <param name="lessonBlobUrl">Lesson blob url.</param>
        /// <param name="lessonId">Lesson id.</param>
        Task<string> GetValidBlobUrl(string lessonBlobUrl, int lessonId);

        /// <summary>
        /// Gets the valid blob url of all lesson.
        /// </summary>
        /// <returns>The all lesson valid blob url.</returns>
        /// <param name="courseId">Course id.</param>
        Task<List<Lesson>> GetAllLessonValidBlobUrl(int courseId);
    }
}
