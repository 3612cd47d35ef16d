using ValdaRen.Model;
using System.Collections.Generic;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Local storage for courses and the course download queue.
    /// </summary>
    public interface IDBCourseManager
    {
        /// <summary>
        /// To get all course details
        /// </summary>
        /// <returns>List of Courses</returns>
        List<Course> GetAllCourses();

        /// <summary>
        /// To get course details
        /// </summary>
        /// <param name="Id">Course primary id</param>
        /// <returns>Course based on primary id</returns>
        Course GetCourseDetails(int Id);

        /// <summary>
        /// To get course details by category
        /// </summary>
        /// <param name="Id">Course id</param>
        /// <returns>Course based on course id</returns>
        Course GetCourseDetailsByCategory(int courseId);

        /// <summary>
        /// Used to set that if learning flow type is serial 
        /// </summary>
        /// <param name="courseObj">course</param>
        void SetLearningFlowType(Course courseObj);

        /// <summary>
        /// To set course as last opened
        /// </summary>
        void SetCourseComplete();
        
        /// <summary>
        /// To set that the course is downloaded
        /// </summary>
        void DownloadCourse();

        /// <summary>
        /// It checks data exist based on courseId.else it inserts data.
        /// </summary>
        /// <param name="course">Course</param>
        /// <param name="OrganizationValue">This is OrganizationId of a user to register for course</param>
        /// <returns></returns>
        void SetCourseDetails(Course course, int OrganizationValue);
        /// <summary>
        /// List overload. The one organisation value applies to every course in the list.
        /// </summary>
        void SetCourseDetails(List<Course> courses, int OrganizationValue);
        /// <summary>
        /// Map Course To Organization
        /// </summary>
        /// <param name="list">course list</param>
        /// <param name="OrganizationValue">This is OrganizationId of a user to register for course</param>
        void SetCategoryCourseDetails(List<CategoryCourse> categoryCourseList, int OrganizationValue);
        /// <summary>
        /// To delete course in local Database. It does soft delete on server i.e not sending these courses
        /// for registering that user
        /// </summary>
        /// <param name="deleteList">List of course that is not registered now</param>
        /// <returns></returns>
        void DeleteCourses(List<Course> deleteList);

        /// <summary>
        /// To get course details by its primary key
        /// </summary>
        /// <param name="_courseId">course primary key</param>
        /// <returns></returns>
        Course GetCourseDetailsByPrimaryKey(int _courseId);

        /// <summary>
        /// To update certificate url for course
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="timestamp">Timestamp</param>
        void UpdateCourseToken(int courseId, string token, double timestamp);

        /// <summary>
        /// To update the course details when we re-register a canceled course again
        /// </summary>
        /// <param name="courseData"></param>
        /// <returns></returns>
        void UpdateCourseDetails(Course courseData);
        /// <summary>
        /// Update Course Certificate
        /// </summary>
        /// <param name="courseObj">course object</param>
        void UpdateCourseCertificate(Course courseObj);

        /// <summary>
        /// This method will get the next download no of days after which you should download the course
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
        /// To remove course from download queue once it's complete
        /// </summary>
        /// <param name="course"></param>
        /// <returns></returns>
        bool RemoveCourseEntryFromDownloadQueue(DownloadQueue course);
    }
}
