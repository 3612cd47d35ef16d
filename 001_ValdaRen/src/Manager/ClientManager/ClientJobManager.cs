using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using static ValdaRen.Helpers.ErrorHelper;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Client Job Manager.
    /// </summary>
    class ClientJobManager : IClientJobManager
    {
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ClientJobManager Instance
        {
            get
            {
                return CJobManager.Value;
            }
        }

        /// <summary>
        /// Gets the C job manager.
        /// </summary>
        /// <value>The C job manager.</value>
        private static readonly Lazy<ClientJobManager> CJobManager = new Lazy<ClientJobManager>(() =>
        {
            return new ClientJobManager();
        });

        /// <summary>
        /// Event for view
        /// </summary>
        public event ClientConstants.JobResponseListener ViewJobListener;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ValdaRen.Manager.ClientManager.ClientJobManager"/> class.
        /// </summary>
        private ClientJobManager()
        {
        }

        #region IJobManager implementation

        /// <summary>
        /// Apply job for selected job item.
        /// </summary>
        /// <returns>The job.</returns>
        /// <param name="selectedJob">Selected job.</param>
        async Task<EnumHelper.JobApplyStatus> IClientJobManager.ApplyJob(Job selectedJob)
        {
            EnumHelper.JobApplyStatus jobApplyStatus = EnumHelper.JobApplyStatus.NotApplied;
            // A null job is never sent and yields NotApplied.
            if (null != selectedJob)
            {
                // The lambda's return value is discarded. The outcome reaches the caller only
                // through the captured jobApplyStatus variable.
                await Task.Run<EnumHelper.JobApplyStatus>(async () =>
                {
                    try
                    {
                        jobApplyStatus = await ServiceAbstractionLayer.Instance().GetDefaultService().ApplyJob(selectedJob);
                        if (jobApplyStatus == EnumHelper.JobApplyStatus.Applied)
                        {
                            // The status enum is stored on the job as its Int32 value before being
                            // persisted locally.
                            selectedJob.ApplyStatus = ConversionHelper.ConvertValue<Int32>(jobApplyStatus);
                            SetJobDetails(selectedJob);
                        }
                    }
                    catch (ServiceManagerError)
                    {
                        // Service errors propagate to the caller of ApplyJob. Other failures end
                        // in a status result.
                        throw;
                    }
                    catch (DBManagerError)
                    {

                        // A store failure after a successful apply still returns Applied, because
                        // the server call already succeeded.
                        return jobApplyStatus;
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions are logged only, and the status keeps its last assigned
                        // value.
                        ExceptionHandler.HandleException("Error in ClientJobManage.ApplyJob: ", ex);
                    }
                    return jobApplyStatus;
                });
            }

            return jobApplyStatus;
        }

        /// <summary>
        /// Get all jobs available.
        /// </summary>
        /// <returns>The all jobs.</returns>
        /// <param name="start">Start.</param>
        /// <param name="count">Count.</param>
        public async Task GetAllJobs(int start, int count)
        {
            await Task.Run(async () =>
            {

                List<Job> savedJobsList = null;
                try
                {
                    // This holds back the first event by half a second on every call.
                    await Task.Delay(500);
                    // The cached list is sent first so the view fills quickly. The server result
                    // below then replaces it with a second Success event.
                    savedJobsList = DBAbstractionLayer.Instance().GetDefaultDB().GetAllJobs();
                    if (null != savedJobsList && savedJobsList.Count > 0)
                    {
                        this.UpdateJobsView(savedJobsList, EnumHelper.Status.Success, string.Empty);
                    }
                }
                catch (DBManagerError)
                {
                }

                List<Job> serverJobsList = null;
                try
                {
                    serverJobsList = await ServiceAbstractionLayer.Instance().GetDefaultService().GetAllJobs(start, count);

                    // The comparison must run before the server jobs are saved. It deletes every
                    // stored job whose Id is missing from this server list and rewrites stored
                    // jobs whose contents differ, so a local job absent from the returned page is
                    // removed.
                    if (null != savedJobsList) { this.CompareJobsList(serverJobsList, savedJobsList); }
                    // Set job details on server call success
                    foreach (var job in serverJobsList)
                    {
                        this.SetJobDetails(job);
                    }

                    this.UpdateJobsView(serverJobsList, EnumHelper.Status.Success, string.Empty);
                }
                catch (ServiceManagerError sme)
                {
                    // When local jobs were already shown, a server failure is dropped silently so
                    // the view keeps the cached list instead of receiving an error.
                    if (null != savedJobsList && savedJobsList.Count > 0) { return; }

                    // Item1 and Item2 select the REST call and the status code used to build the
                    // user message.
                    var error = sme.GetErrorInfo();
                    this.UpdateJobsView(serverJobsList, EnumHelper.Status.Failure, ErrorHelper.GetErrorMessage(error.Item1, error.Item2));
                }
                catch (DBManagerError)
                {
                    // Same rule for a store failure during sync: the error is reported only if
                    // nothing from the local store reached the view.
                    if (null != savedJobsList && savedJobsList.Count > 0) { return; }

                    // Store failures have no REST call, so None is paired with Data_Fetch_Error.
                    Tuple<EnumRestApi, StatusCodes> error = new Tuple<EnumRestApi, StatusCodes>(EnumRestApi.None, StatusCodes.Data_Fetch_Error);
                    this.UpdateJobsView(serverJobsList, EnumHelper.Status.Failure, ErrorHelper.GetErrorMessage(error.Item1, error.Item2));

                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Get job details of the job selected.
        /// </summary>
        /// <returns>The job details.</returns>
        /// <param name="Id">Identifier.</param>
        public List<Job> GetJobDetails(Int32 Id)
        {
            List<Job> JobList = null;
            try
            {
                JobList = DBAbstractionLayer.Instance().GetDefaultDB().GetJobDetails(Id);
            }
            catch (DBManagerError)
            {
                throw;
            }
            return JobList;
        }

        /// <summary>
        /// Sets the job details.
        /// </summary>
        /// <param name="job">The Job.</param>
        public void SetJobDetails(Job job)
        {
            // A single job is wrapped so all writes go through the list overload.
            List<Job> JobList = new List<Job>() { job };
            this.SetJobDetails(JobList);
        }

        /// <summary>
        /// Sets the job details.
        /// </summary>
        /// <param name="JobList">Job list.</param>
        public void SetJobDetails(List<Job> JobList)
        {
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().SetJobDetails(JobList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks for the new and updated jobs comparing local saved and server jobs.
        /// </summary>
        /// <param name="serverList">Server list.</param>
        /// <param name="localList">Local list.</param>
        void CompareJobsList(List<Job> serverList, List<Job> localList)
        {
            List<Job> deleteList = new List<Job>();
            List<Job> updateList = new List<Job>();

            foreach (var localJob in localList)
            {
                // Check for locally stored job that is not available on server, add it to Delete list
                if (!serverList.Any(p => p.Id == localJob.Id))
                {
                    deleteList.Add(localJob);
                }
            }

            // The store is called only when there is something to delete or update.
            if (deleteList.Count > 0)
            {
                DBAbstractionLayer.Instance().GetDefaultDB().DeleteJobs(deleteList);
            }

            foreach (var serverJob in serverList)
            {
                // Check for server job that is locally stored and need update, add it to update list
                if (localList.Any(p => p.Id == serverJob.Id)
                    && !localList.FirstOrDefault(p => p.Id == serverJob.Id).Compare(serverJob))
                {
                    updateList.Add(serverJob);
                }
            }

            if (updateList.Count > 0)
            {
                DBAbstractionLayer.Instance().GetDefaultDB().UpdateJobs(updateList);
            }
        }

        #endregion

        #region IClientJobManager implementation


        /// <summary>
        /// Updates the jobs view.
        /// </summary>
        /// <param name="jobsList">Jobs list.</param>
        /// <param name="status">Status.</param>
        /// <param name="errorText">Error text.</param>
        internal void UpdateJobsView(List<Job> jobsList, EnumHelper.Status status, string errorText)
        {
            // Result stays null when no list is given, which is the case for failure events raised
            // before any server data arrived.
            ViewEventArgs<Job> response = new ViewEventArgs<Job>() { Result = null };
            if (null != jobsList)
            {
                response.Result = new ObservableCollection<Job>(jobsList);
            }
            // Job events always carry ParentId 0.
            response.ParentId = 0;
			response.Status = status;
			response.ErrorText = errorText;
            // With no subscriber the result is dropped without error.
            ViewJobListener?.Invoke(this, response);
        }
        #endregion
    }
}
