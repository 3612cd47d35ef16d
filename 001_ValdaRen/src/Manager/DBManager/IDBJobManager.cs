using System.Collections.Generic;
using System.Linq;
using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Local store for jobs. Reads return lists, including the lookup by a single id.
    /// </summary>
    public interface IDBJobManager
    {
        /// <summary>
        /// Gets all Jobs to database
        /// </summary>
        /// <returns>The all Jobs to database.</returns>
        List<Job> GetAllJobs();

        /// <summary>
        /// Gets the Job details of specified Id.
        /// </summary>
        /// <returns>The Job details.</returns>
        /// <param name="Id">Identifier.</param>
        List<Job> GetJobDetails(int Id);

        /// <summary>
        /// Gets the All Downloaded Jobs
        /// </summary>
        /// <returns>The all downlaoded Jobss.</returns>
        List<Job> GetAllDownloadedJobs();

        /// <summary>
        /// Sets the Job details to the database.
        /// </summary>
        /// <param name="Job">Job.</param>
        /// <param name="CourseValue">Course Value.</param>
        void SetJobDetails(Job Job, int CourseValue);

        /// <summary>
        /// Sets Multiple Job details to the database.
        /// </summary>
        /// <param name="JobList">Job list.</param>
        void SetJobDetails(List<Job> JobList);

        /// <summary>
        ///Delete the Jobs from database.
        /// </summary>
        void DeleteJobs(List<Job> JobsList);

        /// <summary>
        /// Update the Jobs from database.
        /// </summary>
        void UpdateJobs(List<Job> JobsList);
    }
}
