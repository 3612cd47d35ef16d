/*
 * Lazily created singleton for course registration, with both calls going through the shared REST
 * service. One lists the categories of courses the user has not registered for; the other
 * registers a given course.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace ValdaRen.Manager.ServiceManager
{
    public class ServiceCourseRegistrationManager: IServiceCourseRegistrationManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode guarantees a single instance even when
        /// first accesses race.
        /// </summary>
        private static readonly Lazy<ServiceCourseRegistrationManager>
            ServiceCourseRegistration = new Lazy<ServiceCourseRegistrationManager>(() =>
            {
                return new ServiceCourseRegistrationManager();
            });

        IRestService irest;
        private ServiceCourseRegistrationManager()
        {
        }
        public static ServiceCourseRegistrationManager Instance
        {
            get
            {
                return ServiceCourseRegistration.Value;
            }
        }

        public async Task<List<Category>> GetAllUnRegisteredCourses()
        {
            // Stays null only if the REST service returns null. A failure rethrows before the
            // return.
            List<Category> allUnregisteredCourses = null;
            try
            {
                irest = IRestService.Instance;
                allUnregisteredCourses = await irest.GetUnRegisteredCourses();
            }
            catch (Exception) { throw; }

            return allUnregisteredCourses;

        }

        public async Task<EnumHelper.Status> RegisterCourse(Course courseData)
        {
            try
            {
                irest = IRestService.Instance;
                // The Status from the REST service is returned unchanged, and this layer adds no
                // check of the course data.
                return await irest.RegisterCourse(courseData);
            }
            catch (Exception)
            {
                throw;
            }
        }


    }
}
