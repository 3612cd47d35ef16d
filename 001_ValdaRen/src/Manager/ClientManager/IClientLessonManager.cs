using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.Model;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Lesson download, playback, deletion and secondary content. Each operation reports to the
    /// view through its own event below.
    /// </summary>
    public interface IClientLessonManager
    {
        /// <summary>
        /// Raised with lesson data for the view.
        /// </summary>
        event ClientConstants.LessonResponseListener ViewLessonListener;
        //IST Exercise Files download option
        event ClientConstants.LessonSecondaryContentResponseListener ViewSecondaryContentListener;

        /// <summary>
        /// Raised with the list produced by GetAllDownloadedLessons.
        /// </summary>
        event ClientConstants.DownloadLessonsResponseListener ViewDownloadLessonsListener;
        /// <summary>
        /// Raised when OpenLesson plays or opens a lesson.
        /// </summary>
        event ClientConstants.LessonPlayListener ViewPlayListener;
        /// <summary>
        /// Raised when a lesson download changes state.
        /// </summary>
        event ClientConstants.LessonDownloadListener ViewDownloadListener;
        /// <summary>
        /// Raised as download progress changes. Expect it to fire many times for each download.
        /// </summary>
        event ClientConstants.LessonDownloadProgressListener ViewDownloadProgressListener;

        /// <summary>
        /// Raised once DeleteDownloadedLesson finishes.
        /// </summary>
        event ClientConstants.LessonDeleteListener ViewDeleteDownloadedLessonListener;


        /// <summary>
        /// To get the secondary contentss of the lesson
        /// </summary>
        /// <param name="lessonId">Lesson Identifier</param>
        void GetSecondaryContentOfLesson(int lessonId);

        /// <summary>
        /// To set and store lesson secondary contents belonging to a lesson
        /// </summary>
        /// <param name="secondaryContentList">List of Secondary Content</param>
        /// <param name="lessonId">Lesson Identifier</param>
        /// <remarks> Refer to comments in IDBCourseManager interface of SetSecondaryContentDetails </remarks>
        void SetSecondaryContentDetails(List<SecondaryContent> secondaryContentList, int lessonId);

        /// <summary>
        /// To get all the lessons that are downloaded
        /// </summary>
        void GetAllDownloadedLessons();

        /// <summary>
        /// To set it as the last open Lesson
        /// </summary>
        void SetLessonComplete();

        /// <summary>
        /// To store details of a lesson
        /// </summary>
        /// <param name="Lesson">Lesson Object to Store</param>
        /// <param name="lessonId">Lesson DB {primary key] of Lesson to Store</param>
        void SetLessonDetails(Lesson lesson, int lessonId);
        /// <summary>
        /// List overload. A single lessonId applies to the whole list.
        /// </summary>
        void SetLessonDetails(List<Lesson> lessonList, int lessonId);

        /// <summary>
        /// To download a lesson 
        /// </summary>
        /// <param name="lessonContentBlobUrl">Lesson Url for Downloading Lesson Content</param>
        /// <param name="lessonUrl">Lesson Remote Url for Key</param>
        /// <param name="lessonContentModuleItemId">Lesson Content Module Id</param>
        /// <param name="courseId">Course PRIMARY KEY</param>
        /// <param name="lessonName">Lesson Name</param>
        /// <returns>Is downloading in progress?</returns>
        bool DownloadLesson(Lesson lesson, int courseId, string lessonName);

        /// <summary>
        /// To open and play a lesson
        /// </summary>
        /// <param name="lessonUrl">Lesson Url</param>
        /// <param name="courseDBPrimaryKey">Course PRIMARY KEY</param>
        /// <param name="lessonContentType">Lesson Content Type</param>
        /// <returns>True if the file is downloaded locally</returns>
        bool OpenLesson(int lessonId, string lessonUrl, string lessonName);

        /// <summary>
        /// To delete downloaded lesson
        /// </summary>
        /// <param name="lessonFilePath">Path of lesson file to be deleted</param>
        void DeleteDownloadedLesson(Lesson lesson);

        /// <summary>
        /// Gets whether the specified lesson is being downloaded right now
        /// </summary>
        /// <param name="lessonId">Lesson Id</param>
        /// <returns>Is lesson downloading</returns>
        bool IsLessonDownloading(int lessonId);

        /// <summary>
        /// Add lesson to the downloading cache
        /// </summary>
        /// <param name="lessonId">Lesson Id</param>
        void AddToDownloadingCache(int lessonId);

        /// <summary>
        /// Remove from downloading cache
        /// </summary>
        /// <param name="lessonId">Lesson Id</param>
        void RemoveFromDownloadingCache(int lessonId);

        /// <summary>
        /// To delete downloaded lesson
        /// </summary>
        /// <param name="localFilePath">local file path to delete</param>
        void DeleteLocalFile(string localFilePath);

        /// <summary>
        /// Gets valid SAS link for lesson blob
        /// </summary>
        /// <remarks>Expires after validity period</remarks>
        /// <param name="lessonBlobUrl">Lesson blob url</param>
        /// <param name="lessonId">Lesson Primary id</param>
        /// <returns>Valid url with SAS </returns>
        Task<string> GetValidBlobUrl(string lessonBlobUrl, int lessonId);
        
        /// <summary>
        /// To open and play a lesson
        /// </summary>
        /// <param name="lessonId">Lesson id</param>
        /// <param name="lessonUrl">Lesson url</param>
        /// <param name="courseDBPrimaryKey">Course PRIMARY KEY</param>
        /// <returns>True if the file is downloaded locally</returns>
        Task<bool> OpenLesson(int lessonId, string lessonUrl, string lessonName, int courseDBPrimaryKey);

        /// <summary>
        /// Supplies the login manager used for blob URL, course token and status calls.
        /// </summary>
        void SetLoginObjectType(IClientLoginManager loginObject);

        /// <summary>
        /// To push lesson completion event offline queue/sync/API call
        /// </summary>
        /// <param name="lessonList"> Synced Lesson list : Used when updating offline lesson status</param>
        Task<EnumHelper.Status>PushLessonStatus(List<CourseItem> lessonList);

        /// <summary>
        /// Get lesson name
        /// </summary>
        /// <param name="lessonId"></param>
        /// <returns></returns>
        string GetLessonName(int lessonId);

    }
}
