/*
 * A jobs page that builds its layout in code, binds it to a JobsViewModel and shows each job as a
 * group in a ListView. Tapping a group header toggles a single detail item inside that group, and
 * at most one group is kept open at a time. The Apply button passes the job to the view model only
 * when it is not yet applied and the device is online. Loading is skipped until callTime or
 * DiffTime allow it, and callTime is set from the view model's first successful
 * IsJobAvailableUpdate event.
 */
using ValdaRen.Model;
using ValdaRen.ViewModel;
using System;
using System.Linq;
using ValdaRen.LocResources;
using Xamarin.Forms;
using ValdaRen.Manager;
using ValdaRen.Helpers;
using ValdaRen.View.Converters;

namespace ValdaRen.View
{
    public partial class JobsView : BaseContentView
    {

        /// <summary>
        /// The group whose detail item is currently shown, or null when every group is collapsed.
        /// </summary>
        internal JobGroup jobGroup { get; set; }
        internal JobsViewModel jobsViewModel { get; set; }
        internal string jobNameAndID;
        private Image linkedInIconImage;
        private ListView jobsListView;
        private ActivityIndicator Loader;

        public JobsView()
        {
            InitializeComponent();
            jobsViewModel = new JobsViewModel();
            BindingContext = jobsViewModel;
            jobsListView.ItemTapped += (sender, e) =>
            {
                // Clears the selection on every tap so a tapped row does not stay highlighted.
                jobsListView.SelectedItem = null;
            };

            jobsViewModel.IsJobAvailableUpdate += UpdateJobAvailableStatus;

        }

        public void JobsHeader_Clicked(object sender, EventArgs e)
        {
            TappedEventArgs tappedEventArgs = (TappedEventArgs)e;

            JobGroup selectedJob = (JobGroup)tappedEventArgs.Parameter;
            jobNameAndID = "Name- " + selectedJob.job.JobName + ",ID- " + selectedJob.job.Id;

            // Example: with A open, tapping B collapses A first and then opens B. Tapping A again
            // skips this branch, and the call below collapses A and leaves jobGroup null.
            if (jobGroup != null && jobGroup != selectedJob)
            {
                expandList(jobGroup);
            }
            jobGroup = selectedJob;
            expandList(jobGroup);
            jobsListView.ItemsSource = jobsViewModel.JobsData;
        }

        private void expandList(JobGroup selectedJob)
        {
            if (selectedJob != null)
            {
                // Found by the job's Id: applying replaces the job's group in JobsData, so the
                // group held here may be an earlier one.
                int index = jobsViewModel.JobsData.IndexOf(jobsViewModel.JobsData.First(p => p.job.Id == selectedJob.job.Id));
                // Toggles the detail item. A group holding its one item loses it and stops being
                // tracked as open. An empty group gains a JobItem built from its job and the view
                // model's text styling.
                if (selectedJob.Count > 0)
                {
                    selectedJob.RemoveAt(0);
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
                // Writes the group back at the index found by Id.
                jobsViewModel.JobsData[index] = selectedJob;
            }
        }

        private void Apply_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            Job job = (Job)button.CommandParameter;
            // ApplyStatus is an int, so the enum is converted before comparing.
            if (job.ApplyStatus == ConversionHelper.ConvertValue<int>(EnumHelper.JobApplyStatus.NotApplied))
            {
                // The offline check returns before the view model is called, so nothing changes
                // while there is no connection.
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
            // Throws if CommandParameter is null or its text is not an absolute URI.
            Device.OpenUri(new Uri(button.CommandParameter.ToString()));
        }

        public void GetAllJobs()
        {
            // Loads only when no successful load time is recorded or DiffTime exceeds
            // ApiWaitingDuration.
            if (callTime == null || DiffTime > StringConstants.ApiWaitingDuration)
            {
                jobsViewModel.GetAllJobs();
            }
        }

        void UpdateJobAvailableStatus(object sender, ViewEventArgs<String> viewEventArgs)
        {
            if (viewEventArgs.Status == EnumHelper.Status.Success)
            {
                callTime = DateTime.Now;
                // Unsubscribed after the first Success result, so callTime is set at most once
                // by this handler.
                jobsViewModel.IsJobAvailableUpdate -= UpdateJobAvailableStatus;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // GetAllJobs applies its own time check again before loading.
            if (callTime != null || DiffTime > StringConstants.ApiWaitingDuration)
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
                // Detaching from the parent removes the handler, so the view model's event no
                // longer references this view.
                jobsViewModel.IsJobAvailableUpdate -= UpdateJobAvailableStatus;
            }
        }

        /// <summary>
        /// Throws if the key is missing or its value is not a Color.
        /// </summary>
        private static Color GetResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the visual tree in code. Converters go into Resources before any control looks
        /// them up, as listContainer does with "inverse". The header background takes the top 30%
        /// of the page, the content fills the whole page, and the loading overlay and error label
        /// sit centered above it, driven by the IsLoading and ErrorMessageVisible bindings.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "stringtoboolean", new StringToBooleanConverter() },
                { "inversestringtoboolean", new InverseStringToBooleanConverter() },
                { "inverse", new InverseBooleanConverter() },
                { "jobapplytoboolean", new JobApplyToBooleanConverter() },
                { "addingellipsizetodesc", new AddingEllipsisToStringConverter() },
                { "jobappliedbtnvisibilityConverter", new JobAppliedBtnVisibilityBooleanConverter() },
                { "jobappliedmessagevisibilityConverter", new JobAppliedMessageVisibilityBooleanConverter() },
                { "jobapplyingbtnvisibilityConverter", new JobApplyingBtnVisibilityBooleanConverter() }
            };
            Title = AppResource.JobsTabTitle;

            var rootLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetResourceColor("AppBackgroundColor")
            };

            // Header background
            var headerFrame = new Frame
            {
                HasShadow = true,
                BorderColor = ColorConstants.AppHeaderColor,
                BackgroundColor = ColorConstants.AppHeaderColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var headerBackground = new StackLayout();
            AbsoluteLayout.SetLayoutFlags(headerBackground, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(headerBackground, new Rectangle(0, 0, 1, 0.3));
            headerBackground.Children.Add(headerFrame);
            rootLayout.Children.Add(headerBackground);

            // Page content
            var contentStack = new StackLayout
            {
                Padding = new Thickness(25, 30, 25, 0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            AbsoluteLayout.SetLayoutFlags(contentStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(contentStack, new Rectangle(0, 0, 1, 1));

            var headerRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            var titleStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            var recommendedJobsLabel = new Label
            {
                Text = AppResource.RecommendedJobs,
                TextColor = GetResourceColor("AppHeaderTextColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            titleStack.Children.Add(recommendedJobsLabel);
            var underline = new BoxView
            {
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 50,
                HeightRequest = 2,
                BackgroundColor = GetResourceColor("UnderLineColor")
            };
            titleStack.Children.Add(underline);
            headerRow.Children.Add(titleStack);

            var poweredByLabel = new Label
            {
                Text = AppResource.PoweredBy,
                HorizontalOptions = LayoutOptions.End,
                TextColor = ColorConstants.PoweredByColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            headerRow.Children.Add(poweredByLabel);

            linkedInIconImage = new Image
            {
                Source = "linkedin.png",
                VerticalOptions = LayoutOptions.Start
            };
            headerRow.Children.Add(linkedInIconImage);
            contentStack.Children.Add(headerRow);

            // Jobs list
            var listContainer = new StackLayout
            {
                Padding = new Thickness(0, 25, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            listContainer.SetBinding(VisualElement.IsVisibleProperty, "ErrorMessageVisible", converter: (IValueConverter)Resources["inverse"]);

            var listFrame = new Frame
            {
                HasShadow = true,
                BorderColor = Color.Transparent,
                BackgroundColor = GetResourceColor("AppHeaderTextColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };

            jobsListView = new ListView(ListViewCachingStrategy.RecycleElement);
            jobsListView.SetBinding(ListView.ItemsSourceProperty, "JobsData");
            jobsListView.IsGroupingEnabled = true;
            jobsListView.HasUnevenRows = true;
            jobsListView.AutomationId = "JobsList";
            jobsListView.SeparatorVisibility = SeparatorVisibility.Default;
            jobsListView.SeparatorColor = ColorConstants.MenuSeparatorColor;
            jobsListView.GroupHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate);
            jobsListView.ItemTemplate = new DataTemplate(LoadJobItemTemplate);

            listFrame.Content = jobsListView;
            listContainer.Children.Add(listFrame);
            contentStack.Children.Add(listContainer);
            rootLayout.Children.Add(contentStack);

            // Loading overlay
            var loadingOverlay = new StackLayout
            {
                BackgroundColor = GetResourceColor("ActivityProgressBgColor"),
                Opacity = 0.4,
                Padding = new Thickness(12)
            };
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            Loader = new ActivityIndicator
            {
                Color = Color.FromHex("#EBC936")
            };
            Loader.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            Loader.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            loadingOverlay.Children.Add(Loader);

            var loadingLabel = new Label
            {
                Text = AppResource.LoadingJobsData,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            loadingLabel.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            loadingOverlay.Children.Add(loadingLabel);

            var overlayErrorLabel = new Label
            {
                AutomationId = "JobsErrorMessage",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            overlayErrorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
            overlayErrorLabel.SetBinding(VisualElement.IsVisibleProperty, "ErrorMessageVisible");
            loadingOverlay.Children.Add(overlayErrorLabel);
            rootLayout.Children.Add(loadingOverlay);

            // Error message
            var errorStack = new StackLayout
            {
                Padding = new Thickness(12)
            };
            AbsoluteLayout.SetLayoutFlags(errorStack, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(errorStack, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            var errorLabel = new Label
            {
                AutomationId = "JobsErrorMessage",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            errorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, "ErrorMessageVisible");
            errorStack.Children.Add(errorLabel);
            rootLayout.Children.Add(errorStack);

            Content = rootLayout;
        }
    }
}
