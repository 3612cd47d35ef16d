using ValdaRen.Helpers;
using ValdaRen.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Course content operations for one course. Results are delivered through the two events below
    /// rather than through return values, except for the sync task.
    /// </summary>
    public interface IClientCourseContentManager
    {
        /// <summary>
        /// Raised with the chapters and items loaded by GetCourseContent.
        /// </summary>
        event ClientConstants.CourseItemsListener ViewCourseItemsListener;
        /// <summary>
        /// Raised with the results of GetDownloadedCourseItemLessons and
        /// DeleteDownloadedCourseItems.
        /// </summary>
        event ClientConstants.DownloadCourseItemResponseListener ViewDownloadCourseItemListener;

        /// <summary>
        /// Loads course content for the given course. The result arrives through
        /// ViewCourseItemsListener, not as a return value.
        /// </summary>
        void GetCourseContent(Course courseObj);
        /// <summary>
        /// Takes no arguments and returns nothing, so any result must reach the caller through some
        /// other channel.
        /// </summary>
        void GetMessages();
        /// <summary>
        /// Takes no message argument, so whatever is sent is decided inside the implementation.
        /// </summary>
        void SendMessage();
        /// <summary>
        /// Returns nothing. Any received messages are not handed back to the caller by this call.
        /// </summary>
        void ReceiveMessages();

        /// <summary>
        /// To get downloaded lessons
        /// </summary>
        void GetDownloadedCourseItemLessons();

        /// <summary>
        /// To delete downloaded lessons
        /// </summary>
        /// <param name="courseItem"></param>
        void DeleteDownloadedCourseItems(CourseItem courseItem);

        ///<summary>
        ///To set and store Course chapters and subitems
        ///</summary>
        ///<param name="course">Course chapters and items(lessons) list</param>
        void SetCourseItemDetails(List<CourseItem> insertList, List<CourseItem> updateList, List<CourseItem> deleteList,Course courseObj);

        /// <summary>
        /// Merge Local course item moddule status with Server to take whichever is higher
        /// </summary>
        /// <remarks>Populates local DB.</remarks>
        /// <returns>true if the course items merge successfully from the service</returns>
        Task<EnumHelper.Status> SyncOfflineLessonAndQuiz();
        /// <summary>
        /// Supplies the login manager this manager uses. It takes any IClientLoginManager, so an
        /// IClientConfigurationManager can pass itself.
        /// </summary>
        void SetLoginObjectType(IClientLoginManager loginObject);
    }
}
