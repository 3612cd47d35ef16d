using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaRen.Model.CKBModels;
using ValdaRen.Model.T;
using ValdaRen.Model;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Course-level service calls: listing, search, module status, metadata and the video token.
    /// </summary>
    public interface IServiceCourseManager
    {
        /// <summary>
        /// Gets all the courses.
        /// </summary>
        /// <returns>The all courses details.</returns>
        Task<List<Course>> GetAllCourses();

        /// <summary>
        /// Gets the registered categories data.
        /// </summary>
        /// <returns>The registered categories data.</returns>
        Task<List<Category>> GetRegisteredCategoriesData();

        // Gets the call CKB Search API
        Task<CKBSearchResponse> GetCKBSearchResults(string searchString);

        /// <summary>
        /// Updates the course module status.
        /// </summary>
        /// <returns>The course module status.</returns>
        /// <param name="list">List.</param>
        Task<CourseModuleResponseList> UpdateCourseModuleStatus(ModulesList list);

        /// <summary>
        /// Gets the Course details.
        /// </summary>
        void GetCourseDetails();

        /// <summary>
        /// Sets the course complete to the database.
        /// </summary>
        void SetCourseComplete();

        /// <summary>
        /// Downloads the course to database.
        /// </summary>
        void DownloadCourse();

        /// <summary>
        /// Gets the video lesson course token.
        /// </summary>
        /// <returns>The video lesson course token.</returns>
        /// <param name="courseId">Course identifier.</param>
        Task<string> GetVideoLessonCourseToken(int courseId);

        /// <summary>
        /// Gets the course meta data.
        /// </summary>
        Task<CourseMetaContent> GetCourseMetaDataAsync(int courseId);
    }
}
