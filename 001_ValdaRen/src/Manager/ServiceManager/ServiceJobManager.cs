/*
 * Lazily created singleton for job features. Listing jobs reads a page from the LinkedIn service,
 * and applying sends the chosen job to the shared REST service.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace ValdaRen.Manager.ServiceManager
{
    class ServiceJobManager : IServiceJobManager
    {
        IRestService irest;

        private static readonly Lazy<ServiceJobManager>
            ServiceJob = new Lazy<ServiceJobManager>(() =>
            {
                return new ServiceJobManager();
            });

        private ServiceJobManager()
        {
        }

        public static ServiceJobManager Instance
        {
            get
            {
                return ServiceJob.Value;
            }
        }

        public async Task<List<Job>> GetAllJobs(int start, int count)
        {
            List<Job> jobs = null;

            try
            {
                // Unlike the other managers, job listings come from ILinkedInService.Instance;
                // start and count are handed over unchanged.
                jobs = await ILinkedInService.Instance.GetAllJobs(start, count);
            }
            catch (Exception) { throw; }

            return jobs;
        }

        public List<Lesson> GetJobDetails(int Id)
        {
            throw new NotImplementedException();
        }

        public void SetJobDetails(Job Job, int CourseValue)
        {
            throw new NotImplementedException();
        }

        public void SetJobDetails(List<Job> Job, int CourseValue)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Explicit interface implementation, so it is callable only through an IServiceJobManager
        /// reference. The status from the REST service is passed back unchanged.
        /// </summary>
        async Task<EnumHelper.JobApplyStatus> IServiceJobManager.ApplyJob(Job selectedJob)
        {
            try
            {
                irest = IRestService.Instance;
                return await irest.ApplyJob(selectedJob);
            }
            catch (Exception)
            {  throw; }
        }
    }
}
