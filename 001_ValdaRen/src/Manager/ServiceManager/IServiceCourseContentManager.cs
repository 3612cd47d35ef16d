/*
 * Declares an async fetch of a course's full content from its Course object.
 */
using System.Threading.Tasks;
using ValdaRen.Model;

namespace ValdaRen.Manager.ServiceManager
{
    public interface IServiceCourseContentManager
    {
        Task<CourseContent> GetAllCourseContent(Course courseObj);
    }
}
