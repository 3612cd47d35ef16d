/*
 * Lazily created singleton that carries course requests to the shared REST service. These cover
 * the user's courses, registered categories, module status updates, course metadata, the video
 * lesson token and CKB search. Each method fetches IRestService.Instance into the irest field,
 * awaits one call and returns its result. Exceptions are rethrown with their original type and
 * stack trace.
 */
using System;
using System.Collections.Generic;
using ValdaRen.Model;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Web;
using static ValdaRen.Helpers.EnumHelper;
using ValdaRen.Model.T;
using ValdaRen.Model.CKBModels;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace ValdaRen.Manager.ServiceManager
{
    class ServiceCourseManager : IServiceCourseManager
    {
        /// <summary>
        /// Set to IRestService.Instance at the start of every call and read only within that call.
        /// </summary>
        IRestService irest;

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode creates the instance once, even if the
        /// first reads of Instance race.
        /// </summary>
        private static readonly Lazy<ServiceCourseManager>
            ServiceCourse = new Lazy<ServiceCourseManager>(() =>
        {
            return new ServiceCourseManager();
        });

        private ServiceCourseManager()
        {
        }

        public static ServiceCourseManager Instance
        {
            get
            {
                return ServiceCourse.Value;
            }
        }

        /// <summary>
        /// Explicit interface member, so it can be called only through an IServiceCourseManager
        /// reference, as the configuration manager does.
        /// </summary>
        void IServiceCourseManager.DownloadCourse()
        {
        }

        public async Task<List<Course>> GetAllCourses()
        {
            // Stays null only if the REST service returns null. A failure rethrows before the
            // return.
            List<Course> AllCourses = null;
            try
            {
                irest = IRestService.Instance;
                AllCourses = await irest.GetUserCourses();
            }
            catch (Exception) { throw; }
            return AllCourses;
        }

        public void GetCourseDetails()
        {
            throw new System.NotImplementedException();
        }

        public void SetCourseComplete()
        {
            throw new System.NotImplementedException();
        }

        public async Task<CourseModuleResponseList> UpdateCourseModuleStatus(ModulesList list)
        {
            CourseModuleResponseList moduleUpdateResponse;

            try
            {
                irest = IRestService.Instance;

                moduleUpdateResponse = await irest.UpdateCourseModuleStatus(list);

                return moduleUpdateResponse;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The token string is returned exactly as the REST service's
        /// GetCourseVideoLessonSecureToken gives it.
        /// </summary>
        public async Task<string> GetVideoLessonCourseToken(int courseId)
        {
            string tokenValue;
            try
            {
                irest = IRestService.Instance;

                tokenValue = await irest.GetCourseVideoLessonSecureToken(courseId);

                return tokenValue;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<Category>> GetRegisteredCategoriesData()
        {
            try
            {
                irest = IRestService.Instance;
                return await irest.GetRegisteredCategoriesData();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reached from the configuration manager's GetCourseMetaContent; fetches the metadata for
        /// one course id.
        /// </summary>
        public async Task<CourseMetaContent> GetCourseMetaDataAsync(int courseId)
        {
         
            CourseMetaContent courseMetaData;
            try
            {
                irest = IRestService.Instance;

                courseMetaData = await irest.GetCourseMetaContent(courseId);

                return courseMetaData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The search string is passed on with no trimming or empty check, so an empty or null
        /// value reaches the REST service as is.
        /// </summary>
        public async Task<CKBSearchResponse> GetCKBSearchResults(string searchString)
        {
            try
            {
                irest = IRestService.Instance;

                var foundResults = await irest.GetCKBSearchResults(searchString);

                return foundResults;
            }
            catch (Exception)
            {
                throw;
            }
        }
    } 
}
