/*
 * Backs the course list screen: it asks the client configuration manager for the registered
 * courses, merges each result into CoursesData on the main thread, builds a sorted category list
 * with an "All Courses" entry pinned first, and exposes the courses of the selected category
 * through SelectedCategoryCourses. The constructor reads the main page size, sets grid rows,
 * paddings and tile sizes for phone or tablet orientation, requests the unread announcement and
 * notification states and starts a sync. ShowCourses registers the locator instance's
 * OnCoursesResult as the course callback, and OnViewDisappear unregisters that same handler. After
 * a result whose BroadcastCoursesPresent is set, a one-shot MessagingCenter message triggers a
 * fresh check of new announcements and notifications, whose callbacks swap the status icons and
 * may flag the notice board tab for reload. Clicking a course pushes a LessonsView, and clicking a
 * category refilters the cached courses without a new fetch.
 */
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.View;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ValdaRen.Manager.ClientManager;
using ValdaRen.View.ContentViews;
using ValdaRen.Manager.ErrorManager;
using System.Collections.ObjectModel;
using ValdaRen.Manager;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// Inherits IsLoading from ActivityIndicatorBase. Every bindable property below calls
    /// RaisePropertyChanged with its own name on each set, even when the value has not changed.
    /// </summary>
    internal class CoursesViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        #region Properties

        /// <summary>
        /// Course which opens on tablet view
        /// </summary>
        public static Course ClickedCourse { get; set; }

        private string userName;
        private bool errorMessageVisible;
        private bool isEmptyStateVisible;
        private string emptyStateWelcomeText;
        private string errorMessage;
        private string noCourseImgSrc = string.Empty;
        private bool isFindMoreCourseVisible;
        private string notificationsStatusIcon;
        private string announcementStatusIcon;

        private GridLength gridRow2Height;
        private GridLength gridRow3Height;
        private LayoutOptions activityIndicatorVerticalOptions;
        private LayoutOptions activityIndicatorHorizontalOptions;
        private LayoutOptions userNameVerticalOptions;
        private Thickness paddingScrollView;
        private Thickness paddingLeft;
        private double titleFontSize;
        private int activityIndicatorRow;
        private double tileSize;
        private int scrollViewColumn;
        private int scrollViewColumnSpan;
        private int scrollViewRowSpan;
        private int errorStackRow;
        private int scrollViewRow;
        /// <summary>
        /// Guard used only by the tablet branch of CourseClicked. It is true while a lesson view is
        /// being pushed and for 500 ms afterwards, and further taps are ignored during that time.
        /// </summary>
        private bool isEnableFlex;
        /// <summary>
        /// Category currently highlighted. OnCategoryClicked and OnCoursesResult write it, and the
        /// SelectedCategoryCourses setter reads it to derive SelectedCategoryName.
        /// </summary>
        private Category selectedCategory;
        /// <summary>
        /// Raised with true from OnCoursesResult when the course request ends with
        /// RefreshTokenFailure.
        /// </summary>
        public event ShowLoginView ShowLoginViewOnTokenFailure;
        /// <summary>
        /// Assigned from outside this class. OnCategoryClicked calls it with (0, 0, true) on
        /// tablets after refiltering, and skips the call when it is null.
        /// </summary>
        public Action<double, double, bool> ScrollTo;
        /// <summary>
        /// Holds every course from the successful results, merged by Id. Category filtering reads
        /// from this collection.
        /// </summary>
        private ObservableCollectionExtended<Course> coursesData;
        /// <summary>
        /// The subset of CoursesData that matches selectedCategory. It is rebuilt as a new
        /// collection on each category click and after each non-empty result.
        /// </summary>
        private ObservableCollectionExtended<Course> selectedCategoryCourses;

        private ObservableCollection<Category> registeredCategories;

        //A variable to assign name of each category of registeredCategories
        private string selectedCategoryName;

        /// <summary>
        /// True while a pull-to-refresh fetch is running. ShowCourses reads it so that the
        /// full-screen loading indicator stays hidden during a refresh.
        /// </summary>
        private bool isRefreshing;

        /// <summary>
        /// Order matters here. DeviceHeight and DeviceWidth must be read before SetGridParameters,
        /// which sizes tiles from them. ClientConfigurationManager must be assigned before the two
        /// unread-status requests use it. Application.Current.MainPage must already exist when this
        /// runs.
        /// </summary>
        public CoursesViewModel()
        {
            ErrorMessageVisible = false;
            IsEmptyStateVisible = false;
            IsFindMoreCourseVisible = false;
            // IsLoading starts true, and OnCoursesResult clears it once a result has been handled.
            IsLoading = true;
            EmptyStateWelcomeText = string.Format(AppResource.WelcomeTo, DeploymentConstants.AppTitle);
            DeviceHeight = Xamarin.Forms.Application.Current.MainPage.Height;
            DeviceWidth = Xamarin.Forms.Application.Current.MainPage.Width;
            CoursesData = new ObservableCollectionExtended<Course>();
            RegisteredCategories = new ObservableCollectionExtended<Category>();
            ItemClicked = new Command(CourseClicked);
            CategoryClicked = new Command(OnCategoryClicked);
            OnRefreshCommand = new Command(OnCourseListPullToRefresh);
#pragma warning disable CS0618 // Type or member is obsolete
            NoCourseImgSrc = "resource://ValdaRen.Images.empty_state.svg";
#pragma warning restore CS0618 // Type or member is obsolete

            SetGridParameters();
            ClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            // Written to the field, so no change notification is raised for this initial icon,
            // unlike NotificationsStatusIcon on the next line.
            announcementStatusIcon = "noticeboard_icon.png";
            NotificationsStatusIcon = "bell.png";

            // Both callbacks apply their changes through Device.BeginInvokeOnMainThread, so the
            // icons can change after the constructor has returned.
            ClientConfigurationManager.GetUnreadNotificationsStatus(OnUnreadNotificationsStatusResult);
            ClientConfigurationManager.GetUnreadAnnouncementsStatus(OnUnreadAnnouncementsStatusResult);

            // A sync is started through the DependencyService each time this view model is
            // constructed.
            DependencyService.Get<ISyncManager>().PerformSync();
        }

        /// <summary>
        /// Sets IsRefreshing before calling ShowCourses, so that ShowCourses leaves IsLoading
        /// false. OnCoursesResult clears IsRefreshing when the result arrives; the catch block
        /// clears it if the request throws.
        /// </summary>
        private async void OnCourseListPullToRefresh(object obj)
        {
           
            try
            {
             
                IsRefreshing = true;

              
                await ShowCourses();
            }
            catch (Exception ex)
            {     IsRefreshing = false;
                ExceptionHandler.HandleException("Error in CourseViewModel.OnCourseListPullToRefresh: ", ex);
            }
        }

        public ToolbarItem NotificationsItem { get; set; }

        /// <summary>
        /// Data to be displayed e.g. list of available courses, description, etc. 
        /// </summary>
        public ObservableCollectionExtended<Course> CoursesData
        {
            get
            {
                return coursesData;
            }

            set
            {
                coursesData = value;

                // Replacing the whole collection raises a change for CoursesData itself. Adds,
                // removes and replacements inside the collection are reported by the collection's
                // own change events.
                RaisePropertyChanged(nameof(CoursesData));
            }
        }

        public ObservableCollectionExtended<Course> SelectedCategoryCourses
        {
            get
            {
                return selectedCategoryCourses;
            }

            set
            {
                selectedCategoryCourses = value;

                RaisePropertyChanged(nameof(SelectedCategoryCourses));

                // The label comes from selectedCategory, so that field must be updated before this
                // setter runs. When no category is selected, the label falls back to the
                // AllCourses resource.
                SelectedCategoryName = selectedCategory != null ? selectedCategory.Name : AppResource.AllCourses;
            }
        }
        /// <summary>
        /// Typed as ObservableCollection. The constructor seeds it with an
        /// ObservableCollectionExtended, and OnCoursesResult replaces it with a plain
        /// ObservableCollection when it sorts the categories.
        /// </summary>
        public ObservableCollection<Category> RegisteredCategories
        {
            get
            {
                return registeredCategories;
            }

            set
            {
                registeredCategories = value;

                RaisePropertyChanged(nameof(RegisteredCategories));
            }
        }

        public string SelectedCategoryName
        {
            get
            {
                return selectedCategoryName;
            }

            set
            {
                selectedCategoryName = value;

                RaisePropertyChanged(nameof(SelectedCategoryName));
            }
        }

       
        
        /// <summary>
        /// A boolean value to check if list is refreshing
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                isRefreshing = value;

                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// This command gets invoked when user clicks on particular course(button)
        /// </summary>
        public ICommand ItemClicked { get; private set; }


        /// <summary>
        /// This command gets invoked when user clicks on particular category
        /// </summary>
        public ICommand CategoryClicked { get; private set; }

        /// <summary>
        /// This command gets invoked when user pulls list to refresh courses
        /// </summary>
        public ICommand OnRefreshCommand { get; private set; }

        /// <summary>
        /// Captured once from the main page in the constructor. SetGridParameters reads it but does
        /// not refresh it.
        /// </summary>
        public double DeviceWidth { get; set; }

        public double DeviceHeight { get; set; }

        /// <summary>
        /// Users First name is to be displayed according to user language preference
        /// </summary>
        public string UserName
        {
            get
            {
                return userName;
            }

            set
            {
                userName = value;

                RaisePropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Binding for Error message
        /// </summary>
        public bool ErrorMessageVisible
        {
            get
            {
                return errorMessageVisible;
            }

            set
            {
                errorMessageVisible = value;

                RaisePropertyChanged(nameof(ErrorMessageVisible));
            }
        }

        /// <summary>
        /// Binding for empty state visible
        /// </summary>
        public bool IsEmptyStateVisible
        {
            get
            {
                return isEmptyStateVisible;
            }

            set
            {
                isEmptyStateVisible = value;

                RaisePropertyChanged(nameof(IsEmptyStateVisible));
            }
        }

        public string EmptyStateWelcomeText
        {
            get
            {
                return emptyStateWelcomeText;
            }

            set
            {
                emptyStateWelcomeText = value;

                RaisePropertyChanged(nameof(EmptyStateWelcomeText));
            }
        }

        /// <summary>
        /// Binding for Error message
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }

            set
            {
                errorMessage = value;

                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Image source for picture displayed when no course is available to view
        /// </summary>
        public string NoCourseImgSrc
        {
            get
            {
                return noCourseImgSrc;
            }

            set
            {
                noCourseImgSrc = value;

                RaisePropertyChanged(nameof(NoCourseImgSrc));
            }
        }

        /// <summary>
        /// Display find more courses button
        /// </summary>
        public bool IsFindMoreCourseVisible
        {
            get
            {
                return isFindMoreCourseVisible;
            }

            set
            {
                isFindMoreCourseVisible = value;

                RaisePropertyChanged(nameof(IsFindMoreCourseVisible));
            }
        }

        public string NotificationsStatusIcon
        {
            get
            {
                return notificationsStatusIcon;
            }

            set
            {
                notificationsStatusIcon = value;

                RaisePropertyChanged(nameof(NotificationsStatusIcon));
            }
        }

        public string AnnouncementStatusIcon
        {
            get
            {
                return announcementStatusIcon;
            }

            set
            {
                announcementStatusIcon = value;

                RaisePropertyChanged(nameof(AnnouncementStatusIcon));
            }
        }

        /// <summary>
        /// Plain property with no change notification. SetGridParameters sets it to 2 on phones and
        /// 4 on tablets, and the phone tile size divides by it.
        /// </summary>
        public int FlexMaxColumns { get; set; }

        #region Grid Properties

        /// <summary>
        /// Gets or sets the Grid Row of ScrollView
        /// </summary>
        public int ScrollViewRow
        {
            get
            {
                return scrollViewRow;
            }
            set
            {
                this.scrollViewRow = value;
                this.RaisePropertyChanged(nameof(ScrollViewRow));
            }
        }

        /// <summary>
        /// Gets or sets the Tile size for courses in Flex view
        /// </summary>
        public double TileSize
        {
            get
            {
                return tileSize;
            }
            set
            {
                this.tileSize = value;
                this.RaisePropertyChanged(nameof(TileSize));
            }
        }

        /// <summary>
        /// Always the row directly below the scroll view; for example, ScrollViewRow 2 gives 3. It
        /// has no change notification of its own, so setting ScrollViewRow raises only
        /// ScrollViewRow.
        /// </summary>
        public int FindMoreCourseRow
        {
            get
            {
                return scrollViewRow + 1;
            }
        }

        /// <summary>
        /// Gets or sets the Grid Column of ScrollView
        /// </summary>
        public int ScrollViewColumn
        {
            get
            {
                return scrollViewColumn;
            }
            set
            {
                this.scrollViewColumn = value;
                this.RaisePropertyChanged(nameof(ScrollViewColumn));
            }
        }

        /// <summary>
        /// Gets or sets the GridColumnSpan of ScrollView
        /// </summary>
        public int ScrollViewColumnSpan
        {
            get
            {
                return scrollViewColumnSpan;
            }
            set
            {
                this.scrollViewColumnSpan = value;
                this.RaisePropertyChanged(nameof(ScrollViewColumnSpan));
            }

        }

        /// <summary>
        /// Gets or sets the GridRowSpan of ScrollView
        /// </summary>
        public int ScrollViewRowSpan
        {
            get
            {
                return scrollViewRowSpan;
            }
            set
            {
                this.scrollViewRowSpan = value;
                this.RaisePropertyChanged(nameof(ScrollViewRowSpan));
            }
        }

        /// <summary>
        /// Gets or sets the Grid Row of ErrorStackLayout
        /// </summary>
        public int ErrorStackRow
        {
            get
            {
                return errorStackRow;
            }
            set
            {
                this.errorStackRow = value;
                this.RaisePropertyChanged(nameof(ErrorStackRow));
            }

        }

        /// <summary>
        /// Gets or sets the Grid Row of activity indicator
        /// </summary>
        public int ActivityIndicatorRow
        {
            get
            {
                return activityIndicatorRow;
            }
            set
            {
                this.activityIndicatorRow = value;
                this.RaisePropertyChanged(nameof(ActivityIndicatorRow));
            }
        }

        /// <summary>
        /// Gets or sets title Font size
        /// </summary>
        public double TitleFontSize
        {
            get
            {
                return titleFontSize;
            }
            set
            {
                this.titleFontSize = value;
                this.RaisePropertyChanged(nameof(TitleFontSize));
            }
        }


        /// <summary>
        /// Gets or sets padding to left stack layout
        /// </summary>
        public Thickness PaddingLeft
        {
            get
            {
                return paddingLeft;
            }
            set
            {
                this.paddingLeft = value;
                this.RaisePropertyChanged(nameof(PaddingLeft));
            }
        }

        /// <summary>
        /// Gets or sets padding of ScrollView
        /// </summary>
        public Thickness PaddingScrollView
        {
            get
            {
                return paddingScrollView;
            }
            set
            {
                this.paddingScrollView = value;
                this.RaisePropertyChanged(nameof(PaddingScrollView));
            }
        }

        /// <summary>
        /// Gets or sets LayoutOptions of UserName
        /// </summary>
        public LayoutOptions UserNameVerticalOptions
        {
            get
            {
                return userNameVerticalOptions;
            }
            set
            {
                this.userNameVerticalOptions = value;
                this.RaisePropertyChanged(nameof(UserNameVerticalOptions));
            }
        }

        /// <summary>
        /// Gets or sets LayoutOptions of ActivityIndicatorHorizontalOptions
        /// </summary>
        public LayoutOptions ActivityIndicatorHorizontalOptions
        {
            get
            {
                return activityIndicatorHorizontalOptions;
            }
            set
            {
                this.activityIndicatorHorizontalOptions = value;
                this.RaisePropertyChanged(nameof(ActivityIndicatorHorizontalOptions));
            }
        }

        /// <summary>
        /// Gets or sets LayoutOptions of ActivityIndicatorVerticalOptions
        /// </summary>
        public LayoutOptions ActivityIndicatorVerticalOptions
        {
            get
            {
                return activityIndicatorVerticalOptions;
            }
            set
            {
                this.activityIndicatorVerticalOptions = value;
                this.RaisePropertyChanged(nameof(ActivityIndicatorVerticalOptions));
            }
        }
        /// <summary>
        /// Horizontal space subtracted from DeviceWidth before the tile size is computed: 132 on
        /// phones and 100 on tablets. The last branch of SetGridParameters leaves it unchanged.
        /// </summary>
        public int FlexviewPadding { get; set; }
        public GridLength GridRow2Height
        {
            get
            {
                return gridRow2Height;
            }
            set
            {
                gridRow2Height = value;
                RaisePropertyChanged(nameof(GridRow2Height));
            }
        }
        public GridLength GridRow3Height
        {
            get
            {
                return gridRow3Height;
            }
            set
            {
                gridRow3Height = value;
                RaisePropertyChanged(nameof(GridRow3Height));
            }
        }

        /// <summary>
        /// Default client taken from ClientAbstractionLayer. Every fetch, status query and listener
        /// unregistration in this class goes through it.
        /// </summary>
        private IClientConfigurationManager ClientConfigurationManager { get; set; }
        #endregion

        public delegate void ShowLoginView(object sender, bool showLoginView);

        /// <summary>
        /// This delegate will get called from main view depending on if courses availability changes
        /// to modify appearance of main view
        /// </summary>
        public delegate void IsCoursesAvailableUpdateListener(object sender, ViewEventArgs<string> eventArgs);

        #endregion

        #region Methods


        /// <summary>
        /// Raised by UpdateCourseAvailableStatus after each non-empty successful course result,
        /// with a Success status and no payload.
        /// </summary>
        public event IsCoursesAvailableUpdateListener IsCoursesAvailableUpdate;


        /// <summary>
        /// This method calls Client Manager function to get Registered Courses
        /// </summary>
        internal async Task<bool> ShowCourses()
        {
        
            // The full-screen indicator shows only for a normal load; during pull-to-refresh it
            // stays off. The subscription that follows removes itself on the first
            // fetchCoursesComplete message, so each call arms one follow-up status check. No
            // source is given, so it reacts to that message from any CoursesViewModel.
            IsLoading = !isRefreshing;
           
            // Subscribe a listener
            MessagingCenter.Subscribe<CoursesViewModel>(this, "fetchCoursesComplete", sender =>
            {
             
                // Unsubscribe the listener
                MessagingCenter.Unsubscribe<CoursesViewModel>(this, "fetchCoursesComplete");
                // Update notification status

                this.UpdateNotificationStatus();

            });
            // Results go to OnCoursesResult of the instance held by CoursesViewModelLocator, which
            // need not be this instance; OnViewDisappear unregisters that same delegate. The
            // returned bool comes straight from GetRegisteredCourses.
            return await ClientConfigurationManager.GetRegisteredCourses(CoursesViewModelLocator.CoursesViewModel.OnCoursesResult);
        }

        /// <summary>
        /// Asks for new announcements and notifications, reusing the callbacks of the constructor's
        /// unread-status requests, so both icons are updated the same way.
        /// </summary>
        public void UpdateNotificationStatus()
        {
            ClientConfigurationManager.GetNewAnnouncements(OnUnreadAnnouncementsStatusResult);
            ClientConfigurationManager.GetNewNotifications(OnUnreadNotificationsStatusResult);
        }
        /// <summary>
        /// When course is clicked it displays list of lesson available
        /// </summary>
        public async void CourseClicked(object course)
        {
            // On phones each tap pushes a LessonsView with no re-entry guard. If the navigation
            // root is not a MasterDetailsView, the tap does nothing. The parameter must be a
            // Course, because the direct cast accepts no other type.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                var masterDetailPage = App.NavRootpage as MasterDetailsView;
                if (masterDetailPage != null)
                {
                    var courseItem = (Course)course;
                    ClickedCourse = courseItem;
                    await masterDetailPage.Detail.Navigation.PushAsync(new LessonsView(courseItem,null));
                }
            }
            else
            {
                
                // isEnableFlex blocks further taps until the push has finished and 500 more
                // milliseconds have passed. ClickedCourse is static and shared by all instances,
                // and it is set before navigating.
                if (!isEnableFlex)
                {
                    IsLoading = false;
                    var courseItem = (Course)course;
                    ClickedCourse = courseItem;
                    isEnableFlex = true;
                    var masterDetailPage = App.NavRootpage as MasterDetailsView;
                    if (masterDetailPage != null && masterDetailPage.Detail != null && masterDetailPage.Detail.Navigation != null)
                    {
                        await masterDetailPage.Detail.Navigation.PushAsync(new LessonsView(courseItem,null));
                    }
                    // The delay runs on a thread pool task that is awaited, so the flag is cleared
                    // on that task once the 500 ms are up.
                    await Task.Run(async () =>
                    {
                        await Task.Delay(500);//prevents spam clicking(opens lessonview) loading issue
                        isEnableFlex = false;
                    });
                }
            }
        }


        /// <summary>
        /// When user clicks on a particular category...filter courses based upon selected category
        /// </summary>
        /// <param name="data">Data</param>
        public void OnCategoryClicked(object data)
        {
            try
            {
                // Any argument that is not a Category is ignored.
                if (data is Category)
                {
                    IsLoading = true;

                    selectedCategory = data as Category;

                    // All is used only to visit each item. The lambda always returns true, so the
                    // scan never stops early and every category is unselected before the clicked
                    // one is marked.
                    RegisteredCategories.All(c =>
                   {
                        c.IsSelected = false;
                        return true;
                   });
                    selectedCategory.IsSelected = true;


                    //Update SelectedCategoryCourses
                    var filteredCourses = selectedCategory.Name.Equals(AppResource.AllCourses) ?
                    CoursesData : CoursesData.Where(c => c.CategoryName.Equals(selectedCategory.Name));

                    // The filter compares the full Name, not the shortened DisplayName, with each
                    // course's CategoryName. Choosing the All Courses entry copies every cached
                    // course. selectedCategory is already set at this point, so the setter updates
                    // SelectedCategoryName to the clicked category's name. No new fetch is made.
                    SelectedCategoryCourses = new ObservableCollectionExtended<Course>(filteredCourses);
                    IsLoading = false;
                  

                    // Scrolls back to the top on tablets only, and only when ScrollTo has been
                    // assigned.
                    if (Device.Idiom == TargetIdiom.Tablet)
                        ScrollTo?.Invoke(0, 0, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in CoursesViewModel.OnCategoryClicked: ", ex);
            }
        }

        /// <summary>
        /// When view disappears
        /// </summary>
        public void OnViewDisappear()
        {
            // Passes the same locator-held OnCoursesResult delegate that ShowCourses registered,
            // so the unregistration matches it.
            this.ClientConfigurationManager.UnRegisterCourseListener(CoursesViewModelLocator.CoursesViewModel.OnCoursesResult);
        }


        /// <summary>
        /// Update user first name
        /// </summary>
        /// <param name="userName">User First Name</param>
        public void SetUserFirstName(string userName)
        {
            // A null or empty name is replaced with the BlankUsername resource, so the label shows
            // that text instead.
            if (!string.IsNullOrEmpty(userName))
            {
                UserName = userName;
            }
            else
            {
                UserName = AppResource.BlankUsername;
            }
        }

        /// <summary>
        /// Sets the grid parameters.
        /// </summary>
        public void SetGridParameters()
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // There are four layouts: phone, tablet taller than wide, tablet wider than tall, and
            // a last branch that only a non-phone device with equal width and height reaches. On
            // phones both orientations get row 2 with a span of 3.
            if (StringConstants.IsPhone)
            {
                if (DeviceWidth > DeviceHeight)
                {
                    this.ScrollViewRow = 2;
                    this.ScrollViewRowSpan = 3;
                }
                else
                {
                    this.ScrollViewRow = 2;
                    this.ScrollViewRowSpan = 3;
                }

                this.FlexMaxColumns = 2;
                this.PaddingScrollView = new Thickness(25, 0, 25, 0);
                this.ScrollViewColumnSpan = 2;
                this.ErrorStackRow = 1;
                this.PaddingLeft = new Thickness(25, 0, -1, 10);
                this.FlexviewPadding = 132;
                // All operands are ints, so the division truncates. A page 412.5 wide gives (412 -
                // 132) / 2 = 140, and a width of 413 gives 281 / 2 = 140 as well.
                this.TileSize = ((int)DeviceWidth - FlexviewPadding) / FlexMaxColumns;
                this.TitleFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                this.UserNameVerticalOptions = LayoutOptions.Start;
                this.ActivityIndicatorRow = 3;
                this.ActivityIndicatorHorizontalOptions = LayoutOptions.CenterAndExpand;
                this.ActivityIndicatorVerticalOptions = LayoutOptions.CenterAndExpand;
                this.GridRow2Height = new GridLength(1.8, GridUnitType.Star);
                this.GridRow3Height = new GridLength(6, GridUnitType.Star);
            }
            else if (!StringConstants.IsPhone && DeviceHeight > DeviceWidth)
            {
                // Portrait tablets give the scroll area 10 star units against 1 for the row above;
                // landscape tablets use 6 against 1.
                this.GridRow2Height = new GridLength(1, GridUnitType.Star);
                this.GridRow3Height = new GridLength(10, GridUnitType.Star);
                this.FlexMaxColumns = 4;
                this.ScrollViewRow = 2;
                this.ScrollViewRowSpan = 3;
                this.ScrollViewColumnSpan = 2;
                this.ErrorStackRow = 3;
                this.PaddingLeft = new Thickness(25, 0, 10, 10);
                this.PaddingScrollView = new Thickness(50, 25, 50, 0);
                this.FlexviewPadding = 100;

                // Dividing by the double 200.00 keeps the fraction: a width of 800 gives (800 -
                // 100) / 200.0 = 3.5.
                this.TileSize = ((int)DeviceWidth - FlexviewPadding) / 200.00;
                this.TitleFontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                this.UserNameVerticalOptions = LayoutOptions.CenterAndExpand;
                this.ActivityIndicatorRow = 3;
                this.ActivityIndicatorHorizontalOptions = LayoutOptions.FillAndExpand;
                this.ActivityIndicatorVerticalOptions = LayoutOptions.StartAndExpand;
            }
            else if (!StringConstants.IsPhone && DeviceWidth > DeviceHeight)
            {
                this.GridRow2Height = new GridLength(1, GridUnitType.Star);
                this.GridRow3Height = new GridLength(6, GridUnitType.Star);
                this.FlexMaxColumns = 4;
                this.ScrollViewRow = 2;
                this.ScrollViewRowSpan = 3;
                this.ScrollViewColumnSpan = 2;
                this.ErrorStackRow = 3;
                this.PaddingLeft = new Thickness(25, 0, 10, 10);
                this.PaddingScrollView = new Thickness(50, 25, 50, 0);
                this.FlexviewPadding = 100;

                this.TileSize = ((int)DeviceWidth - FlexviewPadding) / 200.00;
                this.TitleFontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                this.UserNameVerticalOptions = LayoutOptions.CenterAndExpand;
                this.ActivityIndicatorRow = 3;
                this.ActivityIndicatorHorizontalOptions = LayoutOptions.FillAndExpand;
                this.ActivityIndicatorVerticalOptions = LayoutOptions.StartAndExpand;
            }
            else
            {
                // This branch leaves TileSize and FlexviewPadding unchanged, which is 0 for both
                // on the first call from the constructor. It places the scroll view at row 0 with
                // a span of 4 rows.
                this.FlexMaxColumns = 2;
                this.ScrollViewRow = 0;
                this.ScrollViewRowSpan = 4;
                this.ScrollViewColumnSpan = 2;
                this.ErrorStackRow = 1;
                this.PaddingLeft = new Thickness(25, 0, 0, 10);
                this.PaddingScrollView = new Thickness(50, 25, 50, 0);
                this.TitleFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                this.UserNameVerticalOptions = LayoutOptions.Start;
                this.ActivityIndicatorRow = 3;
                this.ActivityIndicatorHorizontalOptions = LayoutOptions.CenterAndExpand;
                this.ActivityIndicatorVerticalOptions = LayoutOptions.CenterAndExpand;
                this.GridRow2Height = new GridLength(1.8, GridUnitType.Star);
                this.GridRow3Height = new GridLength(6, GridUnitType.Star);
            }
#pragma warning restore CS0618 // Type or member is obsolete
        }

        /// <summary>
        /// Called when view data is loaded
        /// </summary>
        /// <param name="viewEventArgs"></param>
        public void OnCoursesResult(object sender, ViewEventArgs<Course> viewEventArgs)
        {
            // All bound state is changed inside BeginInvokeOnMainThread, so this handler can be
            // called from any thread. IsRefreshing is cleared first, so the pull-to-refresh
            // indicator stops whatever the outcome.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    IsRefreshing = false;
                    // Set when a course is added or replaced, and it decides whether CoursesData
                    // is re-sorted by name at the end. Removals alone leave it false.
                    var addedToBackend = false;

                    if (viewEventArgs.Status == EnumHelper.Status.Success)
                    {
                        // A successful but empty result changes nothing when courses are already
                        // cached. The empty state is shown only when the cache is empty as well.
                        if (viewEventArgs.Result != null && viewEventArgs.Result.Count > 0)
                        {
                            // One category is built for each distinct CategoryName in the result.
                            // Names longer than 30 characters keep their full Name for filtering
                            // and get a shortened DisplayName.
                            RegisteredCategories.Clear();
                            //Update Registered courses
                            viewEventArgs.Result.Select(s => s.CategoryName).Distinct().ToList().ForEach(
                                categoryname =>
                                {
                                    var displayCategoryName = categoryname;
                                    if( displayCategoryName.Length > 30 )
                                    {
                                        // For example, a 35-character name becomes its first 30
                                        // characters plus "...", 33 characters in all.
                                        displayCategoryName = displayCategoryName.Substring(0,30) + "...";
                                    }

                                     RegisteredCategories.Add(new Category()
                                    {
                                        DisplayName = displayCategoryName, Name = categoryname
                                    });
                                }
                                );

                            //alphabetize the list of categories
                            RegisteredCategories = new ObservableCollection<Category>(RegisteredCategories.OrderBy(c => c.Name));

                            // The list has just been sorted by Name into a new collection. If a
                            // course category carries the same name as the AllCourses resource,
                            // that entry is reused and moved to index 0. Otherwise a new, selected
                            // All Courses entry is inserted there, so that entry always comes
                            // first.
                            var categoryAllCourses = RegisteredCategories.FirstOrDefault(c => c.Name.Equals(AppResource.AllCourses));
                            //Insert All Courses by default
                            if ((RegisteredCategories != null) && (categoryAllCourses == null))
                            {
                                categoryAllCourses = new Category()
                                {
                                    DisplayName = AppResource.AllCourses,
                                    Name = AppResource.AllCourses,
                                    IsSelected = true
                                };
                                RegisteredCategories.Insert(0, categoryAllCourses);
                            }
                            else
                            {
                                categoryAllCourses.IsSelected = true;
                                RegisteredCategories.Move(RegisteredCategories.IndexOf(categoryAllCourses), 0);
                            }

                            // The selection is reset to All Courses after every non-empty result,
                            // dropping any category picked earlier. The full list is assigned to
                            // SelectedCategoryCourses below to match.
                            selectedCategory = categoryAllCourses;
                            selectedCategory.IsSelected = true;

                            SelectedCategoryName = selectedCategory.Name;

                            //If results don't change from previous data display it as it is, Else bind updated data
                            if (CoursesData.Count > 0)
                            {
                                // The result is merged by Id instead of replacing the collection.
                                // Unknown Ids are appended, and an existing course is replaced in
                                // place when Compare reports a difference.
                                foreach (var course in viewEventArgs.Result)
                                {
                                    //if NEW course found, add it to our list
                                    if (!CoursesData.Any(p => p.Id == course.Id))
                                    {
                                        //new course - not found in our list
                                        CoursesData.Add(course);
                                        addedToBackend = true;

                                    }
                                    else if (!CoursesData.FirstOrDefault(p => p.Id == course.Id).Compare(course)) //if UPDATES found, update existing record
                                    {
                                        // Compare is called on the cached copy with the incoming
                                        // course. A false return swaps the cached entry for the
                                        // new object at the same index, so the position is kept
                                        // until any re-sort.
                                        var courseIndex = CoursesData.IndexOf(CoursesData.First(p => p.Id == course.Id));
                                        
                                            //compare courses for updates
                                            CoursesData[courseIndex] = course;
                                            addedToBackend = true;
                                        
                                    }
                                }
                                // The loop iterates over a ToList snapshot because items are
                                // removed from CoursesData inside it. Any cached Id that is
                                // missing from the new result is dropped.
                                foreach (var course in CoursesData.ToList())
                                {
                                    //if courses in our list are not found in updated data, remove it from our list
                                    if (!viewEventArgs.Result.Any(p => p.Id == course.Id))
                                    {
                                        CoursesData.Remove(course);
                                    }
                                }
                            }
                            else
                            {
                                // On the first load the whole result is copied in and marked for
                                // sorting.
                                CoursesData.AddRange(viewEventArgs.Result);
                                addedToBackend = true;
                            }

                            // Exceptions thrown while notifying IsCoursesAvailableUpdate listeners
                            // are logged here, so they do not stop the rest of the update.
                            try
                            {
                                //Before showing course, update the course availability
                                UpdateCourseAvailableStatus();
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.HandleException("Error on CoursesViewModel.UpdateCourseAvailableStatus: ", ex);
                            }

                            //if found courses, invis empty state
                            IsEmptyStateVisible = false;
                            ErrorMessageVisible = false;


                            //notify change
                            if (addedToBackend)
                            {
                                // Re-sorting builds a new collection, so CoursesData raises its
                                // property change and bindings see the new order. With no
                                // additions or replacements, the existing order is kept.
                                CoursesData = new  ObservableCollectionExtended<Course>(CoursesData.OrderBy(c => c.Name));
                            }
                            // SelectedCategoryCourses always restarts as a copy of every cached
                            // course, which matches the All Courses selection made above.
                            SelectedCategoryCourses = new  ObservableCollectionExtended<Course>(CoursesData);
                        }
                        else if (CoursesData.Count == 0)
                        {
                            //if no courses, display empty state
                            IsEmptyStateVisible = true;
                            // Reached only on success with no courses in the result and an empty
                            // cache. ApiConstants.BaseUrl is formatted into the CoursesNotFound
                            // resource, and ErrorMessageVisible is left as it was.
                            ErrorMessage = string.Format(AppResource.CoursesNotFound, ApiConstants.BaseUrl);
                        }
                    }
                    else if (viewEventArgs.Status == EnumHelper.Status.RefreshTokenFailure)
                    {
                        // Listeners are told to show the login view. The error area becomes
                        // visible with an empty message.
                        if (ShowLoginViewOnTokenFailure != null)
                        {
                            ShowLoginViewOnTokenFailure(this, true);
                        }

                        ErrorMessageVisible = true;
                        ErrorMessage = String.Empty;
                    }
                    else
                    {
                        // Any other status shows the error text from the result, and the empty
                        // state follows the result's NoConent flag.
                        ErrorMessageVisible = true;
                        IsEmptyStateVisible = viewEventArgs.NoConent;
                        ErrorMessage = viewEventArgs.ErrorText;
                    }

                    // These two lines run only when nothing above has thrown. An exception skips
                    // them and is logged instead.
                    IsLoading = false;
                    IsFindMoreCourseVisible = true;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException("Error in CoursesViewModel.OnCoursesResult: ", ex);
                }
                // Placed outside the try block, so the message is sent even after an exception
                // when the result asks for it. The one-shot subscriber armed by ShowCourses reacts
                // by refreshing the notification status.
                if (viewEventArgs.BroadcastCoursesPresent)
                {
                    // Send a message to the subscriber
                    MessagingCenter.Send(this, "fetchCoursesComplete");

                }
            });
        }

        private void UpdateCourseAvailableStatus()
        {
            if (IsCoursesAvailableUpdate != null)
            {
                // The arguments carry only a Success status and no result.
                var eventArgs = new ViewEventArgs<string>()
                {
                    Status = EnumHelper.Status.Success
                };
                IsCoursesAvailableUpdate?.Invoke(this, eventArgs);
            }

        }

        private void OnUnreadAnnouncementsStatusResult(object sender, ViewStatusArgs statusArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // CurrentStatus picks the icon name: true gives the unread noticeboard icon, false
                // gives the plain one.
                AnnouncementStatusIcon = statusArgs.CurrentStatus ? "noticeboard_unread.png" : "noticeboard_icon.png";
                // Walks from the MasterDetailsView to its Detail NavigationPage and then to that
                // page's root TabbedView. If any step is missing or of another type, only
                // AnnouncementStatusIcon is updated.
                var rootMasterDetails = App.NavRootpage as MasterDetailsView;
                var nav = rootMasterDetails?.Detail as NavigationPage;
                var tabbedView = nav?.RootPage as TabbedView;
                if (tabbedView != null)
                {
                    tabbedView.NoticeBoardICon = AnnouncementStatusIcon;
                    //only refresh the notice board when there are unread announcements.
                    if ((tabbedView.Children?.Count > 1) && statusArgs.CurrentStatus)
                    {
                        // The notice board is found among the tabs, whether or not the Jobs tab
                        // sits before it.
                        if (tabbedView.Children.OfType<NoticeBoardView>().FirstOrDefault() is NoticeBoardView newNoticeBoardPage)
                        {
                            // Setting RefreshData on the first NoticeBoardView child marks it for
                            // reload. Tabbed views with a single child, or with no notice board
                            // child, are left alone.
                            newNoticeBoardPage.RefreshData = true;
                        }
                    }

                }
            });
        }

        private void OnUnreadNotificationsStatusResult(object sender, ViewStatusArgs statusArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
               
                // Changed on the main thread because the icon is bound. A true status gives the
                // unread bell icon.
                NotificationsStatusIcon = (statusArgs.CurrentStatus) ? "bell_unread.png" : "bell.png";
              

            });

        }

        #endregion
    }
}
