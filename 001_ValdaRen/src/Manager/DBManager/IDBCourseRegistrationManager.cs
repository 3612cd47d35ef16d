using ValdaRen.Helpers;
using ValdaRen.Model;
using System.Collections.Generic;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Local storage behind course registration: it reads categories by registration status and
    /// marks courses as registered.
    /// </summary>
    public interface IDBCourseRegistrationManager
    {
        /// <summary>
        /// To get unregistered category list
        /// </summary>
        /// <param name="registrationStatus">course registration status</param>
        /// <returns>Category collection</returns>
        List<Category> GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus registrationStatus);

        /// <summary>
        /// To make an association between category and their unregistered courses.
        /// </summary>
        /// <remarks>Refer to API IC_UnregisteredCoursesData.cs</remarks>
        void SetAllUnRegisteredCategories();

        /// <summary>
        /// To update course registration status
        /// </summary>
        /// <param name="courseData">course details</param>
        void RegisterCourse(Course courseData);
    }
}
