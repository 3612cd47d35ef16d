using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.Model;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Job service calls. Jobs are listed by page, using a start offset and a count.
    /// </summary>
    public interface IServiceJobManager
    {
        /// <summary>
        /// Gets all Jobs to deployment
        /// </summary>
        /// <returns>The all Jobs to deployment.</returns>
        Task<List<Job>> GetAllJobs(int start, int count);

        /// <summary>
        /// Gets the Job details of specified Id.
        /// </summary>
        /// <returns>The Job details.</returns>
        /// <param name="Id">Identifier.</param>
        List<Lesson> GetJobDetails(int Id);

        /// <summary>
        /// Sets the Job details to the database.
        /// </summary>
        /// <param name="Job">Job.</param>
        /// <param name="CourseValue">Course Value.</param>
        void SetJobDetails(Job Job, int CourseValue);

        /// <summary>
        /// Sets the Job details to the database.
        /// </summary>
        /// <param name="Job">Job.</param>
        /// <param name="CourseValue">Course Value.</param>
        void SetJobDetails(List<Job> Job, int CourseValue);

        /// <summary>
        /// The result is an enum status rather than an exception.
        /// </summary>
        Task<EnumHelper.JobApplyStatus> ApplyJob(Job selectedJob);
    }
}
