using ValdaRen.Helpers;
using ValdaRen.Model;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Lists and registers courses the user has not yet joined.
    /// </summary>
    public interface IClientCourseRegistrationManager
    {
        /// <summary>
        /// Raised with the category and course data requested by GetUnregisteredCategoriesData.
        /// </summary>
        event ClientConstants.UnregisteredCourseDataResponseListener ViewUnregisteredCourseDataListener;

        /// <summary>
        /// Gets Courses data based on category.
        /// </summary>
        /// <returns></returns>
        void GetUnregisteredCategoriesData();

        /// <summary>
        /// Course registration service call for unregistered course
        /// </summary>
        /// <remarks>It will register same course against no of 'belogstotrack' users.</remarks>
        /// <param name="courseId">Course data for registartion.</param>
        Task<EnumHelper.Status> RegisterCourse(Course courseData);

        /// <summary>
        /// Supplies the login manager used for the registration service call.
        /// </summary>
        void SetLoginObjectType(IClientLoginManager loginObject);

    }
}
