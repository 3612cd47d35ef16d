/*
 * Shows the user's registered courses from a shared CoursesViewModel, using a list with swappable
 * portrait and landscape cells on phones and a rebuilt grid on tablets. The constructor subscribes
 * to the view model's events and starts two background loads: one for courses, and one for profile
 * fields that updates the greeting and may open a popup for mandatory fields. OnSizeAllocated
 * reacts to real size changes by switching phone templates or rebuilding the tablet grid, then
 * passes the dimensions to the view model. OnAppearing loads courses again once enough time has
 * passed since the last successful load recorded by UpdateCourseAvailableStatus, or loads local
 * courses when the static IsRefreshCourseList flag is set. The view model subscriptions are
 * removed once the view loses its parent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace ValdaRen.View
{
	public partial class CourseView : BaseContentView, IViewUpdateListener
	{
		/// <summary>
		/// Set in the constructor and replaced in CheckForNewMandatoryFields; ShowLocalCourses uses
		/// whichever instance is current.
		/// </summary>
		private IClientConfigurationManager clientConfigurationManager;
		/// <summary>
		/// Last size handled by OnSizeAllocated; it starts at 0, so the first positive allocation
		/// always counts as a change.
		/// </summary>
		private double width;
        private double height;
		/// <summary>
		/// Created only on phones; on tablets both templates stay null, and only the phone branch
		/// of OnSizeAllocated reads them.
		/// </summary>
		private DataTemplate portraitTemplate ;
		private DataTemplate landscapeTemplate;

		/// <summary>
		/// Static, so any code can request a reload; OnAppearing clears it before loading, so one
		/// set causes one local reload.
		/// </summary>
		public static bool IsRefreshCourseList = false;

		public CourseView()
		{
			InitializeComponent();

            // Add template selection for pull to refresh to work for each cell
			if(Device.Idiom == TargetIdiom.Phone)
			{
				portraitTemplate = new DataTemplate(typeof(CourseViewCell));
				landscapeTemplate = new DataTemplate(typeof(CourseViewCellLandscape));
				CourseListView.ItemTemplate = portraitTemplate;
				// Only phones handle ItemTapped here; on tablets selection goes through the
				// CollectionView handler attached in OnSizeAllocated.
				CourseListView.ItemTapped += CourseListView_ItemTapped;
			}

            clientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            // Both handlers are removed in OnParentSet when the view is detached, so the shared
            // view model stops calling this page.
            CoursesViewModelLocator.CoursesViewModel.IsCoursesAvailableUpdate += UpdateCourseAvailableStatus;
			CoursesViewModelLocator.CoursesViewModel.ShowLoginViewOnTokenFailure += ShowLoginView;

			// Both tasks run on the thread pool without being awaited, so the constructor returns
			// before either finishes, and the two run with no set order.
			Task.Run(async () => await CoursesViewModelLocator.CoursesViewModel.ShowCourses());
			Task.Run(async () => {
				await CheckForNewMandatoryFields();
            });

			//Scroll to top for the Coures List.
			if(Device.Idiom == TargetIdiom.Tablet)
			{
				// Only tablets hand the view model a scroll delegate, so on phones ScrollTo is
				// never assigned.
				CoursesViewModelLocator.CoursesViewModel.ScrollTo = ScrollTo;
			}
        }

        void CourseListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e.Item == null)
                {
                    return;
                }

                var courseList = sender as ListView;

                if(courseList != null)
				{
                
					// The view model receives the list's SelectedItem rather than e.Item; clearing
					// the selection afterwards removes the row highlight.
					CoursesViewModelLocator.CoursesViewModel.CourseClicked(courseList.SelectedItem);
					Task.Delay(500);
                
					courseList.SelectedItem = null;
				}
            }
            catch (Exception exception)
            {
                Manager.ErrorManager.ExceptionHandler.HandleException("Error on CourseView.CourseListView_ItemTapped ", exception);
            }
        }


        public async void LaunchFindMoreCourse(object s, EventArgs e)
        {
            if(Device.Idiom == TargetIdiom.Phone)
			{
				await Navigation.PushAsync(new UnRegisteredCoursesView(this));
			}
			else
			{
				await Navigation.PushAsync(new UnRegisteredTabletCoursesView(this));
			}
        }


        /// <summary>
        /// Registers this page as the listener so that, after login, NavigateViewHandling reloads
        /// courses; the showLoginView argument is not read.
        /// </summary>
        public async void ShowLoginView(object sender, bool showLoginView)
        {
            SetViewUpdateListener(this);
            SubscribeForAuthToken();
            
			await Navigation.PushModalAsync(new WelcomeView(this));
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the view was removed from the tree, which is the point to drop
            // the view model subscriptions.
            if (Parent == null)
            {
                CoursesViewModelLocator.CoursesViewModel.IsCoursesAvailableUpdate -= UpdateCourseAvailableStatus;
				CoursesViewModelLocator.CoursesViewModel.ShowLoginViewOnTokenFailure -= ShowLoginView;
			}
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CoursesViewModelLocator.CoursesViewModel.OnViewDisappear();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Offline jobs are scheduled again each time the page appears.
            DependencyService.Get<IOfflineScheduler>().OfflineJobScheduler();

			// A refetch needs callTime, which only a successful load sets, and a DiffTime above
			// ApiWaitingDuration.
			if (DiffTime > StringConstants.ApiWaitingDuration && callTime != null)
			{
				await CoursesViewModelLocator.CoursesViewModel.ShowCourses();
			}

			if (IsRefreshCourseList)
			{
				IsRefreshCourseList = false;
				await ShowLocalCourses();
			}
        }

        private async Task CheckForNewMandatoryFields()
        {
            // When offline the whole check is skipped, so neither the greeting nor the popup is
            // updated.
            if (CrossConnectivity.Current.IsConnected)
            {
				clientConfigurationManager = (ClientConfigurationManager)ClientAbstractionLayer.Instance().GetDefaultClient();
                var currentUserFieldsDetails = await clientConfigurationManager.GetUserProfileDetailsFromService();
                // Item1 holds the profile field list; a null or empty list leaves the greeting and
                // popup untouched.
                if (currentUserFieldsDetails.Item1 != null && currentUserFieldsDetails.Item1.Any())
                {
					// This method runs from Task.Run, so UI changes are marshalled onto the main
					// thread.
					Device.BeginInvokeOnMainThread(() => UpdateUserFirstName(currentUserFieldsDetails.Item1));
                    // A field is kept only if it is Mandatory and ProfileFieldTypeHelper accepts
                    // it; the popup still receives the full field list.
                    var mandatoryFields = currentUserFieldsDetails.Item1.Where(x => x.Mandatory && UtilityHelper.ProfileFieldTypeHelper(x)).ToList();
                    
                    //Checking if all mandatory fields are filled
					if (mandatoryFields != null && mandatoryFields.Any())
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							Navigation.PushPopupAsync(new MandatoryProfileFieldsPopupView(currentUserFieldsDetails.Item1));
						});
					}
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            try
            {
                // Zero sizes occur before layout and are ignored, and repeated calls with an
                // unchanged size skip the rebuild below.
                if (width > 0 && height > 0)
                {
                    if (width != this.width || height != this.height)
                    {
                        this.width = width;
                        this.height = height;

                        // The progress width comes from the main page's width, not this view's,
                        // less 40.
                        Course.ProgressStackWidth = Application.Current.MainPage.Width - 40;

                        if (Device.Idiom == TargetIdiom.Phone)
                        {
                            // For example, 800 x 400 selects the landscape template and 400 x 800
                            // selects the portrait one.
                            CourseListView.ItemTemplate = width > height ? landscapeTemplate : portraitTemplate;
                        }
                        else
                        {
                            //code to recreate grid
                            var collectionView = new CollectionView
                            {
                                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                                ItemTemplate = new DataTemplate(typeof(ContentViews.CourseItemTablet)),
                                SelectionMode = SelectionMode.Single,
                                BackgroundColor = Color.Transparent
                            };
                            collectionView.SelectionChanged += CourseCollectionView_SelectionChanged;
                            // The binding is by name, so SelectedCategoryCourses resolves against
                            // the BindingContext this grid inherits once added.
                            collectionView.SetBinding(CollectionView.ItemsSourceProperty, new Binding("SelectedCategoryCourses"));

                            // The span is 75% of the width divided into 200-unit cells and
                            // truncated: a width of 1024 gives 768, then 3.84, so 3 columns.
                            var halfWindowSize = width * 0.75;
                            var noOfGridCells = (int)(halfWindowSize / 200);

                            collectionView.ItemsLayout = new GridItemsLayout(noOfGridCells, ItemsLayoutOrientation.Vertical);

                            // Clearing first keeps only one grid in the stack after each resize.
                            CoursesStack.Children.Clear();
                            CoursesStack.Children.Add(collectionView);
                        }

                        if (CoursesViewModelLocator.CoursesViewModel != null)
                        {
                            CoursesViewModelLocator.CoursesViewModel.DeviceWidth = width;
                            CoursesViewModelLocator.CoursesViewModel.DeviceHeight = height;

                            // DeviceWidth and DeviceHeight are set before SetGridParameters is
                            // called so that it can use the new size.
                            CoursesViewModelLocator.CoursesViewModel.SetGridParameters();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Manager.ErrorManager.ExceptionHandler.HandleException("Error in CourseView.OnSizeAllocated(): ", ex);
            }

        }

        void CourseCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var courseCollection = sender as CollectionView;
            // Setting SelectedItem to null raises SelectionChanged again, and this null check
            // makes that second call do nothing.
            if (courseCollection.SelectedItem != null)
            {
                CoursesViewModelLocator.CoursesViewModel.CourseClicked(courseCollection.SelectedItem);
                courseCollection.SelectedItem = null;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void FindCoursesItem_Activated(object sender, EventArgs e)
        {
            LaunchFindMoreCourse(sender, e);
        }

        async void NotificationsItem_Activated(object sender, EventArgs e)
        {
            // The bell icon is reset before the notifications page opens.
            CoursesViewModelLocator.CoursesViewModel.NotificationsStatusIcon = "bell.png";
            await Navigation.PushAsync(new NotificationsView());
        }

        async Task<bool> ShowLocalCourses()
        {
            // The loading flags are set on the main thread, while the local fetch runs on the
            // caller's thread and reports through OnCoursesResult.
            Device.BeginInvokeOnMainThread(() =>
            {
                CoursesViewModelLocator.CoursesViewModel.IsLoading = true;
                CoursesViewModelLocator.CoursesViewModel.IsFindMoreCourseVisible = false;
            });
            return await clientConfigurationManager.GetRegisteredLocalCourses(CoursesViewModelLocator.CoursesViewModel.OnCoursesResult);
        }

        public void Category_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var categoryList = (ListView)sender;
            // Clearing at once keeps category rows from staying highlighted.
            categoryList.SelectedItem = null;
        }

        void IViewUpdateListener.NavigateViewHandling(string token)
        {
            // Called after login completes, reloading courses in the background.
            Task.Run(async () => await CoursesViewModelLocator.CoursesViewModel.ShowCourses());
        }

		void UpdateCourseAvailableStatus(object sender, ViewEventArgs<string> eventArgs)
		{
			if (eventArgs.Status == EnumHelper.Status.Success)
			{
				// Only a Success status records the load time that OnAppearing uses to decide whether
				// to refetch.
				callTime = DateTime.Now;
			}
		}

		private void UpdateUserFirstName(List<UserProfileItem> updatedProfileFields)
		{
			// The field with MappingId ProfileFields.FirstName supplies the first name. The
			// greeting becomes "Hi <name>!" using the localized "Hi".
			string firstName = updatedProfileFields.Where(x => x.MappingId == (int)EnumHelper.ProfileFields.FirstName)?.FirstOrDefault()?.Value?.ToString();
			// An empty or missing first name leaves the greeting, the message and the master pane
			// unchanged.
			if (!string.IsNullOrEmpty(firstName))
			{
                string userGreetName = string.Format(CultureInfo.InvariantCulture, "{0} {1}!", AppResource.Hi, firstName);

				CoursesViewModelLocator.CoursesViewModel.SetUserFirstName(userGreetName);
                // Other subscribers receive the greeting under the "messageAuthToken" key.
                MessagingCenter.Send(this, "messageAuthToken", userGreetName);

				// This reads the master pane of the app's MasterDetailsView main page so its
				// profile data and name match the new greeting.
				var masterView = (MasterView)((MasterDetailsView)Application.Current.MainPage).Master;
				if (masterView != null)
				{
					masterView.SetProfileData();
					masterView.UpdateUserName(userGreetName);
				}
			}
		}

        void ScrollTo(double x, double y, bool animate = true)
        {
            // Assigned to the view model only on tablets; the scroll is started without being
            // awaited.
            CourseScrollView.ScrollToAsync(x, y, animate);
        }

	}
}
