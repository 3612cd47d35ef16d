using System.Collections.Generic;

namespace ValdaRen.Model.T
{
    /// <summary>
    /// Lesson statuses to send to the server.
    /// </summary>
    public class ModulesList
    {
        public List<CourseModule> courseModuleStatus { get; set; }
    }

    /// <summary>
    /// The status of one course item: id is its server id, type "lesson", status "completed" or
    /// "notCompleted".
    /// </summary>
    public class CourseModule
    {
        public int id { get; set; }
        public string type { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// The server's answer to sent statuses, one entry per course item.
    /// </summary>
    public class CourseModuleResponseList
    {
        public List<CourseModuleResponse> courseModuleResponseList { get; set; } = new List<CourseModuleResponse>();
    }

    /// <summary>
    /// The server's answer for one course item: status "Success" when the status was stored.
    /// </summary>
    public class CourseModuleResponse
    {
        public CourseModuleResponse()
        {
        }

        public CourseModuleResponse(int id, string status)
        {
            this.id = id;
            this.status = status;
        }

        public int id { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// The server's answer to sent statuses with the course's completion percentage.
    /// </summary>
    public class CourseCompletionPercentageResponse
    {
        public CourseModuleResponseList courseResponse { get; set; }
        public double coursePercentage { get; set; }
    }
}
