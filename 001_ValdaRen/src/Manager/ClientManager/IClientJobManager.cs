using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.Model;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Job postings: paged fetch, single lookup and apply.
    /// </summary>
    public interface IClientJobManager
    {
        /// <summary>
        /// Raised with the jobs fetched by GetAllJobs. The Task that GetAllJobs returns carries no
        /// data.
        /// </summary>
        event ClientConstants.JobResponseListener ViewJobListener;

        /// <summary>
        /// Get all jobs based on start position and count
        /// </summary>
        /// <param name="start">starting position</param>
        /// <param name="count">count of jobs to be requested</param>
        Task GetAllJobs(int start, int count);

        /// <summary>
        /// Get details of a job based on its id
        /// </summary>
        /// <param name="id">Job ID</param>
        /// <returns>List of jobs</returns>
        /// <remarks>Single/Zero element in the list</remarks>
        List<Job> GetJobDetails(int id);

        /// <summary>
        /// Sends a job apply API call, pushes to offline queue if API call fails
        /// </summary>
        /// <param name="selectedJob">Job to be applied</param>
        /// <returns>Status Enum</returns>
        Task<EnumHelper.JobApplyStatus> ApplyJob(Job selectedJob);
    }

}
