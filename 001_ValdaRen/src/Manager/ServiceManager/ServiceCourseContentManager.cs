/*
 * Lazily created singleton that fetches the full content of a course object from the shared REST
 * service and returns it unchanged.
 */
using ValdaRen.Model;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace ValdaRen.Manager.ServiceManager
{
    public class ServiceCourseContentManager : IServiceCourseContentManager
    {
        /// <summary>
        /// Built on the first read of Instance. The private constructor keeps this the only
        /// instance.
        /// </summary>
        private static readonly Lazy<ServiceCourseContentManager> ServiceCourseContent =
            new Lazy<ServiceCourseContentManager>(() =>
        {
            return new ServiceCourseContentManager();
        });

        IRestService irest;

        private ServiceCourseContentManager()
        {
        }
        public async Task<CourseContent> GetAllCourseContent(Course courseObj)
        {
            // Stays null only if the REST service itself returns null. A failure rethrows before
            // the return is reached.
            CourseContent Result = null;
            try
            {
                irest = IRestService.Instance;
                Result = await irest.GetCourseContent(courseObj);
            }
            catch (Exception)
            {
                throw;
            }

            return Result;
        }


        public static ServiceCourseContentManager Instance
        {
            get
            {
                return ServiceCourseContent.Value;
            }
        }


    }
}
