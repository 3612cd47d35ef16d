using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaRen.Model;
using ValdaRen.Helpers;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Course discovery and registration.
    /// </summary>
    public interface  IServiceCourseRegistrationManager
    {
        /// <summary>
        /// Gets all unregistered courses.
        /// </summary>
        /// <returns>The unregistered courses.</returns>
        Task<List<Category>> GetAllUnRegisteredCourses();

        /// <summary>
        /// Registers the specified course.
        /// </summary>
        /// <returns>The course.</returns>
        Task<EnumHelper.Status> RegisterCourse(Course courseData);
    }
}
