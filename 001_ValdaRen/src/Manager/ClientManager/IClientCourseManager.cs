using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.Model.CKBModels;
using ValdaRen.Model.T;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Course operations for the signed-in user. List results are raised through
    /// ViewCourseListener; the Task&lt;bool&gt; returned by the fetch methods only reports
    /// completion.
    /// </summary>
    public interface IClientCourseManager
    {
        /// <summary>
        /// Raised by GetRegisteredCourses and GetRegisteredLocalCourses with the course list. These
        /// are the parameterless counterparts of the facade methods that take a listener.
        /// </summary>
        event ClientConstants.CourseResponseListener ViewCourseListener;
    
        /// <summary>
        /// Gets user configuration{IST Membership," learningFlowType" and "Most recent Course" }
        /// </summary>
        /// <returns></returns>
        Task<ClientConstants.ClientConfigUserResponse> GetUserStatus();

        /// <summary>
        /// Gets registered Courses of a user.
        /// </summary>
        /// <returns></returns>
        Task<bool> GetRegisteredCourses();

        /// <summary>
        /// Gets Course details by ID from DB.
        /// </summary>
        /// <param name="id">course PRIMARY KEY(this is not a server key)</param>
        Course GetCourseDetails(int Id);
        /// <summary>
        /// This method downloads course
        /// </summary>
        void DownloadCourse();

        /// <summary>
        /// Supplies the login manager whose session this manager's service calls rely on.
        /// </summary>
        void SetLoginObjectType(IClientLoginManager loginObject);

        /// <summary>
        /// Sets organisation code for matching courses to register in Course class
        /// </summary>
        /// <param name="course">Course Object</param>
        /// <param name="OrganizationValue">Organization Id</param>
        void SetCourseDetails(Course course, int OrganizationValue);
        /// <summary>
        /// List overload. The one organisation value applies to every course in the list.
        /// </summary>
        void SetCourseDetails(List<Course> courses, int OrganizationValue);

        /// <summary>
        /// Update course completion percentage.
        /// </summary>
        /// <remarks>Gets Courses from DB.</remarks>
        /// <param name="list">List of course item details</param>
        /// <returns>CourseCompletionPercentageResponse</returns> 
        Task<CourseCompletionPercentageResponse> UpdateCourseModuleStatus(ModulesList list);

        /// <summary>
        /// To update video token data
        /// </summary>
        /// <param name="courseId">Course Id</param>
        /// <param name="token">Token</param>
        /// <param name="timestamp">Timestamp</param>
        void UpdateCourseToken(int courseId, string token, double timestamp);

        /// <summary>
        /// Call the AWS services to get course token
        /// </summary>
        /// <param name="course">Course object</param>
        Task GetVideoLessonCourseToken(Course course);

        /// <summary>
        /// Get course search results from CKB
        /// </summary>
        /// <param name="searchString"></param>
        /// <returns></returns>
        Task<CKBSearchResponse> GetCKBSearchResults(string searchString);

        /// <summary>
        /// Gets registered Courses from DB.
        /// </summary>
        /// <returns></returns>
        Task<bool> GetRegisteredLocalCourses();

        /// <summary>
        /// Get content count of course(count of content belonging to each module type) from service and populate offline
        /// </summary>
        /// <param name="courseId">Course Identifier</param> 
        /// <returns>null if not available.</returns>
        Task<CourseMetaContent> GetCourseMetaDataAsync(int courseId);

        /// <summary>
        /// Get All Courses from DB
        /// </summary>
        List<Course> GetAllCoursesFromDB();

        /// <summary>
        /// DB method to get the the next download no of days after which you should download
        /// </summary>
        /// <returns></returns>
        int CheckShouldAllowDownloadCourseFromDB();

        /// <summary>
        /// To add one course into Download Queue
        /// </summary>
        /// <param name="courseId"></param>
        /// <returns></returns>
        bool AddCourseToDownloadQueue(int courseId);

        /// <summary>
        /// DB method used to remove the course id in the queue after we download the course
        /// </summary>
        /// <param name="course">current course which needs to be removed from that DB</param>
        /// <returns></returns>
        bool RemoveCourseEntryFromDownloadQueue(DownloadQueue course);
    }
}
