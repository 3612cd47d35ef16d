using System.Collections.Generic;
using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Local store for lessons and their secondary content.
    /// </summary>
    public interface IDBLessonManager
    {
        /// <summary>
        /// Gets all Lessons to database
        /// </summary>
        /// <returns>The all Lessons to database.</returns>
        List<Lesson> GetAllLessons(int courseId);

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
        /// Gets the secondary content of lesson.
        /// </summary>
        /// <returns>The secondary content of lesson.</returns>
        /// <param name="lessonId">Lesson identifier.</param>
        List<SecondaryContent> GetSecondaryContentOfLesson(int lessonId);

        /// <summary>
        /// Sets the secondary content details to the database.
        /// </summary>
        /// <param name="secondaryContentList">Secondary Content list.</param>
        /// <param name="lessonId">Lesson Identifier.</param>
        void SetSecondaryContentDetails(List<SecondaryContent> secondaryContentList, int lessonId);

        /// <summary>
        /// Sets the Lesson complete to the database.
        /// </summary>
        void SetLessonComplete();

        /// <summary>
        /// Sets the Lesson details to the database.
        /// </summary>
        /// <param name="Lesson">Lesson.</param>
        /// <param name="lessonId">Lesson identifier.</param>
        void SetLessonDetails(Lesson Lesson, int lessonId);

        /// <summary>
        /// Sets Multiple Lesson details to the database.
        /// </summary>
        /// <param name="LessonList">Lesson list.</param>
        /// <param name="lessonId">Lesson identifier.</param>
        void SetLessonDetails(List<Lesson> LessonList, int lessonId);

        /// <summary>
        /// Deletes the content of the downloaded lesson.
        /// </summary>
        void DeleteDownloadedLesson(Lesson lesson);

        /// <summary>
        /// Deletes the previously stored Lesson data.
        /// </summary>
        void DeleteLessons(List<Lesson> lessonList);

        /// <summary>
        /// Looks up only a lesson's name by its id, without loading the lesson.
        /// </summary>
        string GetLessonName(int lessonId);
    }
}
