/*
 * Loads the job list through the default client, merges the results into grouped rows for an
 * expandable list, and applies to a job while showing progress and the outcome. GetAllJobs starts
 * the request without waiting and raises the loading indicator. OnJobResult runs on the main
 * thread, reconciles JobsData with the fetched jobs, clears IsLoading, and notifies
 * IsJobAvailableUpdate subscribers after a non-empty success. Applying marks the job as Applying,
 * awaits the client, then rebuilds the job's group with the final status and shows a toast.
 * OnViewDisappear empties JobsData and unregisters the result listener.
 */
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// Jobs view model.
    /// </summary>
    internal class JobsViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        /// <summary>
        /// Raised only after a successful, non-empty fetch has been merged; its arguments carry
        /// Status Success and nothing else.
        /// </summary>
        public event IsJobAvailableUpdateListener IsJobAvailableUpdate;
        bool errorMessageVisible;
        string errorMessage;

        public ICommand JobsHeaderCommand { get; set; }
        public ObservableCollection<JobGroup> JobsData { get; set; }
        /// <summary>
        /// Set to the default client in the constructor and used for fetching, applying and
        /// unregistering the result listener.
        /// </summary>
        internal IClientConfigurationManager iClientConfigurationManager { get; set; }
        /// <summary>
        /// Both values depend on StringConstants.IsPhone: phones get black text at NamedSize.Small,
        /// other devices get ColorConstants.JobCompanyColor at NamedSize.Micro.
        /// UpdateExpandableHeader copies both values into each JobItem it builds.
        /// </summary>
        public Color JobDescriptionTextColor => StringConstants.IsPhone ? Color.Black : ColorConstants.JobCompanyColor;
        public double JobDescriptionFontSize => Device.GetNamedSize(StringConstants.IsPhone ? NamedSize.Small : NamedSize.Micro, typeof(Label));

        /// <summary>
        /// Gets or sets a value indicating whether this instance is no jobs message visible.
        /// </summary>
        /// <value><c>true</c> if error message visible; otherwise, <c>false</c>.</value>
        public bool ErrorMessageVisible
        {
            get => errorMessageVisible;
            set
            {
                errorMessageVisible = value;
                RaisePropertyChanged(nameof(ErrorMessageVisible));
            }
        }
        /// <summary>
        /// Gets or sets the no jobs message.
        /// </summary>
        /// <value>The no jobs message.</value>
        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        public JobsViewModel()
        {
            iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            ErrorMessageVisible = false;
            JobsHeaderCommand = new Command(JobsHeaderAction);
            JobsData = new ObservableCollection<JobGroup>();
        }


        /// <summary>
        /// GetAllJobs does not wait for this task; results arrive through OnJobResult, which also
        /// clears IsLoading.
        /// </summary>
        async void GetJobsAsync()
        {
            await iClientConfigurationManager.GetAllJobs(StringConstants.StartPositionForJobs, StringConstants.NumberOfJobsToFetch, OnJobResult);
        }


        /// <summary>
        /// Gets the job list.
        /// </summary>
        public void GetAllJobs()
        {
            // Starts the fetch, then sets IsLoading and hides any earlier error until OnJobResult
            // reports.
            GetJobsAsync();
            ShowActiveBarIndicator();
        }

        /// <summary>
        /// On Apply job button pressed on the UI, does correspoding UI updated and submits job request to service
        /// </summary>
        /// <param name="selectedJob">Selected job.</param>
        public async void UpdateViewAndApplyJob(Job selectedJob)
        {
            // The row switches to Applying and a toast appears before the service call, so
            // progress is visible while the await is pending.
            UpdateJobsPageView(selectedJob, EnumHelper.JobApplyStatus.Applying, AppResource.ApplyingJobMessage);
            try
            {
                var applyResult = await iClientConfigurationManager.ApplyJob(selectedJob);
                {
                    // Only Applied and NotApplied update the row again; any other returned status
                    // leaves the row showing Applying.
                    if (applyResult == EnumHelper.JobApplyStatus.Applied)
                    {
                        UpdateJobsPageView(selectedJob, EnumHelper.JobApplyStatus.Applied, AppResource.JobApplyStatusUpdateSuccess);
                    }
                    else if (applyResult == EnumHelper.JobApplyStatus.NotApplied)
                    {
                        UpdateJobsPageView(selectedJob, EnumHelper.JobApplyStatus.NotApplied, ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.None, ErrorHelper.StatusCodes.Data_Fetch_Error));
                    }
                }
            }
            catch (ServiceManagerError e)
            {
                // The error info tuple from the service error is mapped to a user message, and the
                // job is marked NotApplied.
                var errorInfo = e.GetErrorInfo();
                UpdateJobsPageView(selectedJob, EnumHelper.JobApplyStatus.NotApplied, ErrorHelper.GetErrorMessage(errorInfo.Item1, errorInfo.Item2));
            }
        }

        void UpdateJobsPageView(Job selectedJob, EnumHelper.JobApplyStatus status, string message)
        {
            UpdateExpandableHeader(selectedJob, status);
            DependencyService.Get<IToastImpl>().ShowToast(message, false);
        }

        /// <summary>
        /// Rebuilds the job's group so the expanded row picks up the new status. If the job is
        /// no longer in JobsData, nothing is changed.
        /// </summary>
        public void UpdateExpandableHeader(Job selectedJob, EnumHelper.JobApplyStatus status)
        {
            JobGroup existingJob = JobsData.FirstOrDefault(p => p.job.Id == selectedJob.Id);
            if (existingJob == null)
                return;
            int index = JobsData.IndexOf(existingJob);
            // A new group is assigned first, then filled and assigned to the same index again; the
            // second assignment raises another replace notification after the JobItem has been
            // added.
            JobGroup updatedJob = new JobGroup
            {
                job = selectedJob
            };
            JobsData[index] = updatedJob;
            // The status enum is stored on the Job as its int value, and the JobItem copies it, so
            // the row and the job carry the same status.
            selectedJob.ApplyStatus = ConversionHelper.ConvertValue<int>(status);
            updatedJob.Add(new JobItem { jobDescription = selectedJob.JobDescription, jobLink = selectedJob.JobLink, jobDescriptionTextColor = JobDescriptionTextColor, jobDescriptionFontSize = JobDescriptionFontSize, applyStatus = selectedJob.ApplyStatus, jobData = selectedJob });
            JobsData[index] = updatedJob;
        }

        /// <summary>
        /// Merges a fetch into JobsData: new Ids are appended as header-only groups, changed jobs
        /// (where Compare returns false) are replaced at their index, and groups whose Id is
        /// missing from the result are removed. For example, [1,2] with the result [2 changed, 3]
        /// becomes [1,2,3], then [1,2 changed,3], and finally [2 changed,3].
        /// </summary>
        public void OnJobResult(object sender, ViewEventArgs<Job> viewEventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (viewEventArgs.Status == Helpers.EnumHelper.Status.Success)
                {
                    if (viewEventArgs.Result != null && viewEventArgs.Result.Count > 0)
                    {
                        foreach (Job jobObj in viewEventArgs.Result)
                        {
                            if (!JobsData.Any(p => p.job.Id == jobObj.Id))
                            {
                                JobsData.Add(new JobGroup { job = jobObj });
                            }
                            else //Case if updated Job needs to be updated on UI 
                                 //(when portal side has updated content and on 
                                 //Fetch is triggered again because of the latest updated timestamp.
                            {
                                JobGroup tempJob = JobsData.FirstOrDefault(p => p.job.Id == jobObj.Id);

                                if (!tempJob.job.Compare(jobObj))
                                {
                                    int index = JobsData.IndexOf(JobsData.First(p => p.job.Id == jobObj.Id));
                                    // The replacement keeps the local _id of the job it replaces,
                                    // so only the fetched content changes.
                                    jobObj._id = tempJob.job._id;
                                    JobsData[index] = new JobGroup { job = jobObj };
                                }
                            }
                        }
                        //handle the Jobs removed from db (deleted on Protal side) which are no longer part of the fetched result, remove them from the local .
                        foreach (var jobObj in JobsData.ToList())
                        {
                            if (!viewEventArgs.Result.Any(p => p.Id == jobObj.job.Id))
                            {
                                JobsData.Remove(JobsData.First(p => p.job.Id == jobObj.job.Id));
                            }
                        }
                        ErrorMessageVisible = false;
                        UpdateJobAvailableStatus();

                    }
                    else
                    {
                        // An empty success shows JobsNotFound but leaves previously loaded groups
                        // in place.
                        ErrorMessageVisible = true;
                        ErrorMessage = AppResource.JobsNotFound;
                    }
                }
                else
                {
                    ErrorMessageVisible = true;
                    ErrorMessage = viewEventArgs.ErrorText;
                }
                // IsLoading is cleared for every status.
                IsLoading = false;
            });
        }

        void UpdateJobAvailableStatus()
        {
            // The arguments are built only when at least one handler is attached.
            if (IsJobAvailableUpdate != null)
            {
                ViewEventArgs<string> viewEventArgs = new ViewEventArgs<string>
                {
                    Status = Helpers.EnumHelper.Status.Success
                };
                IsJobAvailableUpdate?.Invoke(this, viewEventArgs);
            }
        }

        /// <summary>
        /// Shows the activity indicator
        /// </summary>
        public void ShowActiveBarIndicator()
        {
            // Hides an earlier error, so only the loading indicator shows while the fetch runs.
            IsLoading = true;
            ErrorMessageVisible = false;
        }

        internal void JobsHeaderAction(object job)
        {

        }

        /// <summary>
        /// Signature of IsJobAvailableUpdate; the arguments carry only a Status.
        /// </summary>
        public delegate void IsJobAvailableUpdateListener(object sender, ViewEventArgs<string> eventArgs);
        public void OnViewDisappear()
        {
            // After clearing, the next fetch rebuilds every group through the add path in
            // OnJobResult.
            JobsData.Clear();
            iClientConfigurationManager.UnregisterJobResponseListener(OnJobResult);
        }
    }
}
