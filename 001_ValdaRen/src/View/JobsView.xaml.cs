using ValdaRen.Model;
using ValdaRen.ViewModel;
using System;
using ValdaRen.LocResources;
using Xamarin.Forms;
using ValdaRen.Manager;
using ValdaRen.Helpers;

namespace ValdaRen.View
{
    public partial class JobsView : BaseContentView
    {

        internal JobGroup jobGroup { get; set; }
        internal JobsViewModel jobsViewModel { get; set; }
        internal string jobNameAndID;

        public JobsView()
        {
            InitializeComponent();
            jobsViewModel = new JobsViewModel();
            BindingContext = jobsViewModel;
            jobsListView.ItemTapped += (sender, e) =>
            {
                jobsListView.SelectedItem = null;
            };

            jobsViewModel.IsJobAvailableUpdate += UpdateJobAvailableStatus;

        }

        public void JobsHeader_Clicked(object sender, EventArgs e)
        {
            TappedEventArgs tappedEventArgs = (TappedEventArgs)e;

            JobGroup selectedJob = (JobGroup)tappedEventArgs.Parameter;
            jobNameAndID = "Name- " + selectedJob.job.JobName + ",ID- " + selectedJob.job.Id;

            // Accordion behaviour: a different group still expanded is collapsed first, so at most
            // one description is open at a time.
            if (jobGroup != null && jobGroup != selectedJob)
            {
                expandList(jobGroup);
            }
            jobGroup = selectedJob;
            // If the tapped group was already open, this call collapses it and clears jobGroup, so
            // a second tap on the same header closes it.
            expandList(jobGroup);
            jobsListView.ItemsSource = jobsViewModel.JobsData;
        }

        private void expandList(JobGroup selectedJob)
        {
            if (selectedJob != null)
            {
                int index = jobsViewModel.JobsData.IndexOf(selectedJob);
                // A group holds at most one item, its description row, so a non-empty group counts
                // as expanded.
                if (selectedJob.Count > 0)
                {
                    selectedJob.RemoveAt(0);
                    // Cleared on collapse so the next header tap does not try to collapse this
                    // group again.
                    jobGroup = null;
                }
                else
                {
                    selectedJob.Add(new JobItem()
                    {
                        jobDescription = selectedJob.job.JobDescription,
                        jobLink = selectedJob.job.JobLink,
                        jobDescriptionTextColor = jobsViewModel.JobDescriptionTextColor,
                        jobDescriptionFontSize = jobsViewModel.JobDescriptionFontSize,
                        applyStatus = selectedJob.job.ApplyStatus,
                        jobData = selectedJob.job
                    });
                }
                jobsViewModel.JobsData[index] = selectedJob;
            }
        }

        private void Apply_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            Job job = (Job)button.CommandParameter;
            // Only the NotApplied status allows applying; any other status shows the
            // already-applied toast.
            if (job.ApplyStatus == ConversionHelper.ConvertValue<int>(EnumHelper.JobApplyStatus.NotApplied))
            {
                // Without a connection the toast is shown and the view model is never called.
                if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    DependencyService.Get<IToastImpl>().ShowToast(ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.None, ErrorHelper.StatusCodes.No_Internet_Connectivity), false);
                    return;
                }

                jobsViewModel.UpdateViewAndApplyJob(job);
            }
            else
            {
                DependencyService.Get<IToastImpl>().ShowToast(AppResource.JobAlreadyApplied, false);
            }
        }

        private void KnowMore_Clicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            Device.OpenUri(new Uri(button.CommandParameter.ToString()));
        }

        public void GetAllJobs()
        {
            // Loads only when no successful load time is recorded or DiffTime exceeds 30.
            if (callTime == null || DiffTime > 30)
            {
                jobsViewModel.GetAllJobs();
            }
        }

        void UpdateJobAvailableStatus(object sender, ViewEventArgs<String> viewEventArgs)
        {
            if (viewEventArgs.Status == JobsViewModel.JobAvailabilityStatus.AVAILABLE)
            {
                callTime = DateTime.Now;
                // Unsubscribed after the first AVAILABLE result, so callTime is set at most once
                // by this handler.
                jobsViewModel.IsJobAvailableUpdate -= UpdateJobAvailableStatus;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (callTime != null || DiffTime > 30)
            {
                GetAllJobs();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
            {
                // Unsubscribed when the view is detached so the view model no longer holds this
                // handler.
                jobsViewModel.IsJobAvailableUpdate -= UpdateJobAvailableStatus;
            }
        }
    }
}
