/*
 * Lazily created singleton that fetches lesson data from the shared REST service. This covers a
 * refreshed blob URL for one lesson, the lessons of a course with valid blob URLs, and the items
 * of a course. List results are copied into new lists before being returned.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using Newtonsoft.Json;
using Refit;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace ValdaRen.Manager.ServiceManager
{
    class ServiceLessonManager : IServiceLessonManager
    {
        IRestService irest;

        private static readonly Lazy<ServiceLessonManager>
            ServiceLesson = new Lazy<ServiceLessonManager>(() =>
            {
                return new ServiceLessonManager();
            });

        private ServiceLessonManager()
        {
        }

        public static ServiceLessonManager Instance
        {
            get
            {
                return ServiceLesson.Value;
            }
        }

        public void DownloadLesson(int Id)
        {
        }

        public List<Lesson> GetAllDownloadedLessons()
        {
            throw new NotImplementedException();
        }

        public async Task<List<CourseItem>> GetAllCourseItems(Course courseObj)
        {
            // The copy gives the caller its own list. A null content result throws
            // NullReferenceException, and a null CourseItems makes AddRange throw
            // ArgumentNullException; both are rethrown.
            List<CourseItem> Result = new List<CourseItem>();
            try
            {
                irest = IRestService.Instance;
                Result.AddRange((await irest.GetCourseContent(courseObj)).CourseItems);
            }
            catch (Exception)
            {
                throw;
            }

            return Result;
        }

        public List<Lesson> GetLessonDetails(int Id)
        {
            throw new NotImplementedException();
        }

        public void SetLessonComplete()
        {
            throw new NotImplementedException();
        }

        public async Task<string> GetValidBlobUrl(string lessonBlobUrl, int lessonId)
        {
            // The empty starting value is never returned: either the REST call assigns the URL, or
            // its exception is rethrown first.
            string refreshedUrl = string.Empty;

            try
            {
                irest = IRestService.Instance;
                refreshedUrl = await irest.GetValidBlobUrl(lessonBlobUrl, lessonId);
            }
            catch (Exception)
            {
                throw;
            }

            return refreshedUrl;
        }

        public async Task<List<Lesson>> GetAllLessonValidBlobUrl(int courseId)
        {
            List<Lesson> Result = new List<Lesson>();
            try
            {
                irest = IRestService.Instance;
                // Copies the REST result into this method's list. A null result makes AddRange
                // throw ArgumentNullException, which is rethrown.
                Result.AddRange(await irest.GetAllLessonValidBlobUrl(courseId));

            }
            catch (Exception)
            {
                throw;
            }

            return Result;
        }
    }


}
