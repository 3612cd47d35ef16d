/*
 * Backs a screen that lists courses the user has not registered for, grouped by category, with
 * search, pull-to-refresh and registration. Category data arrives asynchronously through
 * OnUnRegCoursesResult, which the client configuration manager calls back after ShowCourses,
 * GetUnregisteredCategoriesDataFromService or a registration request. That handler merges server
 * data into UnRegisteredCourses and UnRegisteredCategories on the main thread and points
 * SelectedCategoryCourses at the full list. Category taps and searches then replace
 * SelectedCategoryCourses with filtered copies. Tapping a course goes through RegisterCourse,
 * which either opens the lessons page or shows a details popup that holds a reference back to this
 * model. OnRegisterButtonClick then registers the course stored in SelectedCourse.
 */
using ValdaRen.LocResources;
using ValdaRen.Manager.ClientManager;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static ValdaRen.Helpers.EnumHelper;
using Device = Xamarin.Forms.Device;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// View model for the unregistered-courses list. IsLoading comes from ActivityIndicatorBase,
    /// and every bindable property here raises RaisePropertyChanged so that bound views refresh.
    /// </summary>
    internal class UnRegisteredCoursesModel : Helpers.ActivityIndicatorBase, IBaseViewModel
    {
        #region declarations
        /// <summary>
        /// Signature of the login-prompt notification; the bool is true when the login view should
        /// be shown.
        /// </summary>
        public delegate void ShowLoginView(object sender, bool showLoginView);

        /// <summary>
        /// Raised with true from OnUnRegCoursesResult when the manager reports
        /// Status.RefreshTokenFailure; it is skipped when no handler is attached.
        /// </summary>
        public event ShowLoginView showLoginViewOnTokenFailure;
        /// <summary>
        /// Client manager obtained in the constructor; it fetches categories, searches, reads
        /// cached courses and registers courses.
        /// </summary>
        private IClientConfigurationManager iClientConfigurationManager;
        private ObservableCollection<Model.Category> unRegisteredCategories;
        private bool unRegisterBannerVisible;
        private ObservableCollection<Model.Course> selectedCategoryCourses;
        private ObservableCollection<Model.Lesson> searchLessonsList;
        private ObservableCollection<Model.Course> searchCoursesList;
        private bool errorMessageVisible;
        private string errorMessage;
        /// <summary>
        /// Category whose name feeds SelectedCategoryName whenever SelectedCategoryCourses is set,
        /// so it must be assigned before that property.
        /// </summary>
        private Model.Category selectedCategory;
        /// <summary>
        /// Last server-side search response, filled only by the API branch of
        /// OnCourseSearchCommand.
        /// </summary>
        private Model.CKBModels.CKBSearchResponse searchResult;
        private string searchText;
        private string searchResultsTitle;
        private string searchIconSource;
        private string searchIconHelpText;
        private bool showSelectedCategoryLabel;
        private string selectedCategoryName;
        private bool isRefreshing;
        /// <summary>
        /// Course chosen through RegisterCourse; OnRegisterButtonClick registers it and the alerts
        /// use its name as their title.
        /// </summary>
        private Model.Course SelectedCourse;
        /// <summary>
        /// Result of the latest registration attempt, shared by OnRegisterButtonClick and
        /// RegisterCourse; each of them resets it to Failure before it acts.
        /// </summary>
        private Status status;
        private string coursesText;
        private string lessonsText;
        /// <summary>
        /// Starts true so the category column is shown before any data arrives.
        /// </summary>
        private bool categorySectionVisible = true;

        /// <summary>
        /// Null when the navigation root is not a MasterDetailsView; OnRegisterButtonClick checks
        /// for that before it pushes the lessons page.
        /// </summary>
        private readonly View.MasterDetailsView masterDetailsView = App.NavRootpage as View.MasterDetailsView;

        public View.CourseView listenerView;
        /// <summary>
        /// Span 1 with column 1 is the layout used when categories show; CategorySectionVisible
        /// switches it to span 2 with column 0.
        /// </summary>
        private int courseGridColSpan = 1;
        /// <summary>
        /// Kept so that CloseRegisterationPopup can close the most recent details popup.
        /// </summary>
        private View.CourseDetailsPopupView courseDetailsPopupView;
        private int courseGridColumn = 1;
        #endregion
        /// <summary>
        /// The collections are created before ShowCourses because its callback merges into them.
        /// The callback is posted to the main thread, so it runs after the commands below exist.
        /// </summary>
        public UnRegisteredCoursesModel(View.CourseView parentView)
        {
            listenerView = parentView;
            SearchIconSource = "resource://ValdaRen.Images.search_white.svg";
            SearchIconHelpText = "search image";
            UnRegisteredCategories = new ObservableCollection<Model.Category>();
            UnRegisteredCourses = new ObservableCollection<Model.Course>();
            // The default client from the abstraction layer is used for every service and database
            // call in this model.
            iClientConfigurationManager = Manager.ClientAbstractionLayer.Instance().GetDefaultClient();
            ShowCourses();

            ItemClicked = new Command(CategoryClicked);
            CourseClickedCommand = new Command(CourseClicked);
            SearchCommand = new Command<object>(OnCourseSearchCommand);
            OnRefreshCommand = new Command(OnCourseListPullToRefresh);
            ClearSearchTextCommand = new Command(OnClearSearchTextCommand);
            // Forces the loading state even when ShowCourses left it false during a refresh;
            // OnUnRegCoursesResult clears it.
            IsLoading = true;
        }

        #region Command methods
        /// <summary>
        /// Clears the bound search box. Any filtering that follows comes from the view's own
        /// text-changed binding, not from this method.
        /// </summary>
        private void OnClearSearchTextCommand(object obj)
        {
            SearchText = string.Empty;
        }
        /// <summary>
        /// Handling of Run now,Register button click
        /// </summary>
        public async void OnRegisterButtonClick()
        {
            // Starts at Failure so that the offline path keeps a non-success status.
            status = Status.Failure;
            if (CrossConnectivity.Current.IsConnected)
            {
                IsLoading = true;
                // OnUnRegCoursesResult is passed in so the manager can report refreshed category
                // data after registering.
                status = await iClientConfigurationManager.RegisterCourse(SelectedCourse,
                                                                                       OnUnRegCoursesResult);
                IsLoading = false;
                // Without a selected course nothing is updated or alerted, whatever status came
                // back.
                if (SelectedCourse != null)
                {
                    if (status == Status.Success)
                    {
                        // The cached list entry and SelectedCourse may be different objects, so
                        // both are marked registered to keep the list and the lessons page
                        // consistent.
                        Model.Course course = UnRegisteredCourses.FirstOrDefault(c => c.Id == SelectedCourse.Id);
                        if (course != null)
                        {
                            course.RegistrationStatus = true;
                        }
                        SelectedCourse.RegistrationStatus = true;

                        if (masterDetailsView != null)
                        {
                            // Static flag read by CourseView, telling it to reload its course list
                            // when it shows again.
                            View.CourseView.IsRefreshCourseList = true;
                            await masterDetailsView.Detail.Navigation.PushAsync(new View.LessonsView(SelectedCourse));


                        }

                    }
                    else if (status == Status.InternetConnection_Failure)
                    {
                        // A network failure reported by the service gets the retry message instead
                        // of the generic failure text.
                        await Application.Current.MainPage.DisplayAlert(SelectedCourse.Name,
                            AppResource.ServiceNetworkFailureRetry, AppResource.OKTitle);
                    }
                    else if (status != Status.RefreshTokenFailure)
                    {
                        // RefreshTokenFailure is left out of this alert; every other non-success
                        // status shows the registration failure message.
                        await Application.Current.MainPage.DisplayAlert(SelectedCourse.Name,
                            AppResource.CourseRegisterFailure, AppResource.OKTitle);

                    }
                }
            }
            else
            {
                // Offline before any call is made: the loading indicator is cleared and the retry
                // message is shown.
                IsLoading = false;
                await Application.Current.MainPage.DisplayAlert(SelectedCourse.Name,
                                                               AppResource.ServiceNetworkFailureRetry, AppResource.OKTitle);
            }
        }

        /// <summary>
        /// Pull-to-refresh handler: clears the search, sets IsRefreshing so ShowCourses leaves
        /// IsLoading false, and reloads categories. OnUnRegCoursesResult clears IsRefreshing when
        /// data arrives; only the catch block here clears it on failure.
        /// </summary>
        private void OnCourseListPullToRefresh(object obj)
        {
            try
            {
                SearchText = string.Empty;
                IsRefreshing = true;
                ShowCourses();
                // Restores the category column, which the search branch may have hidden.
                CategorySectionVisible = true;
            }
            catch (Exception exception)
            {
                IsRefreshing = false;
                Manager.ErrorManager.ExceptionHandler.HandleException("Error in UnRegisteredCoursesModel.OnCourseListPullToRefresh: ", exception);
            }
        }

        /// <summary>
        /// Requests category data; the result arrives later in OnUnRegCoursesResult. During
        /// pull-to-refresh, IsRefreshing is already true, so IsLoading stays false and only one
        /// spinner shows.
        /// </summary>
        internal void ShowCourses()
        {
            IsLoading = !isRefreshing;
            iClientConfigurationManager.GetUnregisteredCategoriesData(OnUnRegCoursesResult);
        }
        public ICommand ItemClicked { get; private set; }
        public ICommand CourseClickedCommand { get; private set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ClearSearchTextCommand { get; set; }

        /// <summary>
        /// Handles two kinds of input. TextChangedEventArgs from typing triggers a local filter of
        /// UnRegisteredCourses. Any other non-null object is turned into text with ToString and
        /// sent to the server search. A null input leaves searchText empty, which resets the list
        /// to the first category.
        /// </summary>
        private async void OnCourseSearchCommand(object searchObject)
        {
            try
            {
                string searchText = string.Empty;
                bool getCourseFromAPI = false;
                string announcement = string.Empty;
                // The highlighted category is cleared because search results are not tied to a
                // category; the field itself is kept, so SelectedCategoryName still reflects it.
                if (selectedCategory != null)
                {
                    selectedCategory.IsSelected = false;
                }
                if (searchObject != null)
                {
                    TextChangedEventArgs args = searchObject as TextChangedEventArgs;
                    if (args != null)
                    {
                        searchText = args.NewTextValue;
                        // The icon swaps to a clear button while text is present. A
                        // whitespace-only entry such as "  " still shows the clear icon, but the
                        // check below treats it as an empty search.
                        if (string.IsNullOrEmpty(searchText))
                        {
                            SearchIconSource = "resource://ValdaRen.Images.search_white.svg";
                            SearchIconHelpText = "search image";
                        }
                        else
                        {
                            SearchIconSource = "resource://ValdaRen.Images.close_icon_white.svg";
                            SearchIconHelpText = "clear search text button, double tap to clear search text";
                        }
                    }
                    else
                    {
                        // Non-text-change input, such as a submitted query, always takes the
                        // server search path.
                        searchText = searchObject?.ToString();
                        getCourseFromAPI = true;
                    }


                }
                // Search results title needs to be displayed in this way because for missing resource in different languages the app crashes.
                SearchResultsTitle = string.Format(AppResource.SearchResults, searchText, CultureInfo.CurrentCulture);
                // A non-blank query hides the category column, which also widens the course grid
                // to span 2 through CategorySectionVisible.
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    CategorySectionVisible = false;
                    ShowSelectedCategoryLabel = false;
                    if (!getCourseFromAPI)
                    {
                        // Case-insensitive substring match on course names, with registered
                        // courses listed first because OrderByDescending puts true before false.
                        // For example, "bio" matches "Biology Basics".
                        List<Model.Course> resultList = UnRegisteredCourses.Where(c => c.Name.ToLower()
                                                            .Contains(searchText.ToLower())).ToList();
                        resultList = UnRegisteredCourses.Where(c => c.Name.ToLower()
                                                            .Contains(searchText.ToLower())).ToList().OrderByDescending(c => c.RegistrationStatus).ToList();
                        SelectedCategoryCourses = new ObservableCollection<Model.Course>(resultList);
                    }
                    else
                    {
                        // Server-side search; lessons and courses are matched separately below.
                        searchResult = await iClientConfigurationManager.GetCKBSearchResults(searchText);
                        IsLoading = false;
                        searchCoursesList = new ObservableCollection<Model.Course>();
                        searchLessonsList = new ObservableCollection<Model.Lesson>();
                        // Converts lesson hits into Lesson objects. int.Parse throws on a
                        // non-numeric id, and the catch block at the end handles that.
                        foreach (Model.CKBModels.CKBSearchResult item in searchResult.LessonSearchResults.Results)
                        {
                            searchLessonsList.Add(new Model.Lesson
                            {
                                ServerCourseId = int.Parse(item.CourseId),
                                CourseItemId = int.Parse(item.CourseItemId),
                                Description = item.CourseDescription,
                                FileType = item.FileType,
                                Id = item.LessonId,
                                LessonName = item.Title,
                                ThumbUrl = item.LessonThumbnailUrl
                            });
                        }

                        // Search hits are resolved against courses already stored locally; a hit
                        // whose id has no stored course is dropped.
                        var availableCoursesInDB = iClientConfigurationManager.GetAllCoursesFromDB();

                        // A course found by a direct course hit is removed from the local pool, so
                        // it cannot be matched again, or have its LastLessonId set, by the lesson
                        // pass below.
                        foreach (var item in searchResult.CourseSearchResults.Results)
                        {
                            var course = availableCoursesInDB.FirstOrDefault(c => c.Id == int.Parse(item.CourseId));
                            if (course != null)
                            {
                                searchCoursesList.Add(course);
                                availableCoursesInDB.Remove(course);
                            }
                        }
                        foreach (var item in searchResult.LessonSearchResults.Results)
                        {
                            // Not removed after a match, but a course with several matching
                            // lessons is added only once. LastLessonId ends on the last matching
                            // lesson.
                            var course = availableCoursesInDB.FirstOrDefault(c => c.Id == int.Parse(item.CourseId));
                            if (course != null)
                            {
                                course.LastLessonId = item.LessonId;
                                if (!searchCoursesList.Contains(course))
                                {
                                    searchCoursesList.Add(course);
                                }
                            }
                        }

                        // Registered courses come first; the ordered copy becomes the displayed
                        // list.
                        searchCoursesList = new View.ContentViews.ObservableCollectionExtended<Model.Course>(searchCoursesList.OrderByDescending(c => c.RegistrationStatus));
                        SelectedCategoryCourses = searchCoursesList;
                    }
                    // No matches shows the invalid-search message. ShowSelectedCategoryLabel is
                    // set true after ErrorMessageVisible, whose setter had just forced it to
                    // false.
                    if (SelectedCategoryCourses?.Count == 0)
                    {
                        announcement = ErrorMessage = AppResource.FindMoreCoursesInvalidSearchMsg;
                        ErrorMessageVisible = true;
                        ShowSelectedCategoryLabel = true;
                    }
                    else
                    {
                        ErrorMessageVisible = false;
                        // The announcement carries the result count, for example the formatted
                        // toast text with 3 for three matches.
                        announcement = string.Format(CultureInfo.CurrentCulture, AccessibilityResource.UpdatedResultsToastText, SelectedCategoryCourses?.Count);
                    }

                }
                else if (UnRegisteredCategories != null && UnRegisteredCategories.Any())
                {
                    ErrorMessageVisible = false;
                    CategorySectionVisible = true;
                    ShowSelectedCategoryLabel = true;
                    // selectedCategory is assigned before SelectedCategoryCourses, because that
                    // setter reads it for SelectedCategoryName.
                    selectedCategory = UnRegisteredCategories[0];
                    selectedCategory.IsSelected = true;
                    SelectedCategoryCourses = UnRegisteredCourses;
                    announcement = string.Format(CultureInfo.CurrentCulture, AccessibilityResource.UpdatedResultsToastText, SelectedCategoryCourses?.Count);
                }
                else
                {
                    // Empty search with no categories loaded leaves nothing to go back to, so both
                    // category areas are hidden.
                    CategorySectionVisible = false;
                    ShowSelectedCategoryLabel = false;
                }
                // The count or error text is spoken as a toast only when the platform reports
                // accessibility enabled, and only if an announcement was built.
                if (DependencyService.Get<Helpers.ICheckAccessibility>().IsAccessibilityEnabled() && !string.IsNullOrWhiteSpace(announcement))
                {
                    DependencyService.Get<Manager.IToastImpl>().ShowToast(announcement, false);
                }
            }
            catch (Exception exception)
            {
                // On any failure the spinner is stopped and the category layout restored before
                // the error is handled.
                IsLoading = false;
                CategorySectionVisible = true;
                ShowSelectedCategoryLabel = true;
                Manager.ErrorManager.ExceptionHandler.HandleException("Error in UnRegisteredCoursesModel.OnCourseSearchCommand: ", exception);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Same request as ShowCourses, but IsLoading is set after the request is started rather
        /// than before.
        /// </summary>
        public void GetUnregisteredCategoriesDataFromService()
        {
            iClientConfigurationManager.GetUnregisteredCategoriesData(OnUnRegCoursesResult);
            IsLoading = !isRefreshing;
        }

        /// <summary>
        /// Updates selected category and gets courses for the category .
        /// </summary>
        public void CategoryClicked(object data)
        {
            try
            {
                if (data is Model.Category)
                {
                    IsLoading = !isRefreshing;
                    if (!string.IsNullOrEmpty(SearchText))
                    {
                        SearchText = string.Empty;
                    }
                    selectedCategory = data as Model.Category;
                    // All is used as a loop: the lambda always returns true, so every category is
                    // visited and deselected.
                    UnRegisteredCategories.All(c =>
                    {
                        c.IsSelected = false;
                        return true;
                    });
                    selectedCategory.IsSelected = true;

                    // The All-courses entry is recognised by its localized name and shows the
                    // whole list. Other categories match courses whose CategoryName equals the
                    // category name exactly, including case.
                    var selectedCategoryCourses = !selectedCategory.Name.Equals(AppResource.AllCourses) ?
                    UnRegisteredCourses.Where(c => c.CategoryName.Equals(selectedCategory.Name)) :
                    UnRegisteredCourses;
                    SelectedCategoryCourses = new ObservableCollection<Model.Course>(selectedCategoryCourses);

                    IsLoading = false;
                    ShowSelectedCategoryLabel = true;
                }
            }
            catch (Exception exception)
            {
                Manager.ErrorManager.ExceptionHandler.HandleException("Error in UnRegisteredCoursesModel.CategoryClicked: ", exception);
            }
        }
        /// <summary>
        /// Shows the loading state while RegisterCourse runs. The refresh flag is set only when
        /// RegisterCourse returns Success, which happens when an already registered course opens
        /// its lessons.
        /// </summary>
        public async void CourseClicked(object data)
        {
            IsLoading = true;
            var courseRegistrationStatus = await RegisterCourse((Model.Course)data);
            if (courseRegistrationStatus == Status.Success)
            {
                View.CourseView.IsRefreshCourseList = true;
            }
            IsLoading = false;
        }
        /// <summary>
        /// Callback from the manager. The work is posted to the main thread because it changes
        /// collections bound to the UI. On success it merges server data into the existing
        /// collections by Id, sorts them, and puts a selected All-courses entry first. On failure
        /// it shows an error state instead.
        /// </summary>
        public void OnUnRegCoursesResult(object sender, Model.ViewEventArgs<Model.Category> viewEventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Ends any pull-to-refresh spinner whatever the outcome.
                    IsRefreshing = false;
                    if (viewEventArgs.Status == Status.Success)
                    {
                        if (viewEventArgs.Result != null && viewEventArgs.Result.Count > 0)
                        {
                            // Every course id the server returned, used after the merge to remove
                            // local courses that are gone.
                            List<Model.Course> updatedFromServerCourses = new List<Model.Course>();
                            foreach (var category in viewEventArgs.Result)
                            {
                                if (category.categoryCourses != null)
                                {
                                    foreach (var categoryCourse in category.categoryCourses)
                                    {
                                        var unRegisteredCourse = categoryCourse.Course;
                                        updatedFromServerCourses.Add(unRegisteredCourse);
                                        // The course is tagged with the category it came from;
                                        // filtering in CategoryClicked depends on this name.
                                        unRegisteredCourse.CategoryName = category.Name;
                                        //add course if it doesnt exist in list.else update it.
                                        if (!UnRegisteredCourses.Any(p => p.Id == unRegisteredCourse.Id))
                                        {
                                            UnRegisteredCourses.Add(unRegisteredCourse);
                                        }
                                        else
                                        {
                                            //update only if its different.
                                            var course = UnRegisteredCourses.FirstOrDefault(p => p.Id == unRegisteredCourse.Id);
                                            // An existing course is replaced when Compare returns
                                            // false or its category name differs ignoring case. A
                                            // course listed under two categories therefore ends up
                                            // tagged with the later category, for example "Math"
                                            // then "Science" leaves "Science".
                                            if (!course.Compare(unRegisteredCourse) || !string.Equals(
                                                    course.CategoryName,
                                                    unRegisteredCourse.CategoryName,
                                                    StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                var index = UnRegisteredCourses.IndexOf(UnRegisteredCourses.First(p => p.Id == unRegisteredCourse.Id));
                                                UnRegisteredCourses[index] = unRegisteredCourse;
                                            }
                                        }
                                    }

                                }
                                //add category if it doesnt exist in list.else update it
                                if (!UnRegisteredCategories.Any(p => p.Id == category.Id))
                                {
                                    category.DisplayName = category.Name;
                                    UnRegisteredCategories.Add(category);
                                }
                                else if (!UnRegisteredCategories.FirstOrDefault(p => p.Id == category.Id).Compare(
                                    category))
                                {
                                    var index = UnRegisteredCategories.IndexOf(UnRegisteredCategories.First(p => p.Id == category.Id));
                                    UnRegisteredCategories[index] = category;
                                }
                            }
                            //remove courses that dont exist on the server
                            foreach (var course in UnRegisteredCourses.ToList())
                            {
                                if (!updatedFromServerCourses.Any(p => p.Id == course.Id))
                                {
                                    UnRegisteredCourses.Remove(course);
                                }
                            }
                            //remove categories that dont exist on the server
                            foreach (var item in UnRegisteredCategories.ToList())
                            {
                                if (!viewEventArgs.Result.Any(p => p.Id == item.Id))
                                {
                                    UnRegisteredCategories.Remove(item);
                                }
                            }

                            IsLoading = false;
                            ErrorMessageVisible = false;
                            // Both collections are rebuilt sorted by name, so the All-courses
                            // entry is placed after the sort and not among the sorted names.
                            UnRegisteredCourses = new View.ContentViews.ObservableCollectionExtended<Model.Course>(UnRegisteredCourses.OrderBy(c => c.Name));
                            UnRegisteredCategories = new View.ContentViews.ObservableCollectionExtended<Model.Category>(UnRegisteredCategories.OrderBy(c => c.Name));
                            // All acts as a loop here as well, clearing every selection before
                            // All-courses is selected.
                            UnRegisteredCategories.All(c =>
                            {
                                c.IsSelected = false;
                                return true;
                            });
                            // All-courses is found by its localized name, not by Id.
                            Model.Category allCoursesCategory = UnRegisteredCategories.FirstOrDefault(c => c.Name.Equals(AppResource.AllCourses));
                            //add "AllCourses" category at the front of the sorted category list
                            // if this category doesnt exist
                            if (UnRegisteredCategories != null && allCoursesCategory == null)
                            {
                                allCoursesCategory = new Model.Category
                                {
                                    Name = AppResource.AllCourses,
                                    DisplayName = AppResource.AllCourses,
                                    IsSelected = true
                                };
                                // A new All-courses entry has no server courses; CategoryClicked
                                // shows the full list for it by name.
                                UnRegisteredCategories.Insert(0, allCoursesCategory);
                            }
                            //if this category already exist then update it and move to the front.
                            else
                            {
                                allCoursesCategory.IsSelected = true;
                                // An existing All-courses entry is selected and moved back to
                                // index 0 after the sort.
                                UnRegisteredCategories.Move(UnRegisteredCategories.IndexOf(allCoursesCategory), 0);
                            }
                            //truncate display name to 30 characters if more than 30 characters.
                            UnRegisteredCategories.Where(ar => ar.Name.Length > 30).ToList().ForEach(by =>
                            {
                                by.DisplayName = string.Format("{0}{1}", by.DisplayName.Substring(0, 30), "...");
                            });
                            // Set before SelectedCategoryCourses so that the label reads the
                            // All-courses name.
                            selectedCategory = allCoursesCategory;
                            SelectedCategoryCourses = UnRegisteredCourses;
                            ShowSelectedCategoryLabel = true;
                            CategorySectionVisible = true;
                        }
                        else
                        {
                            ErrorMessageVisible = true;
                            ShowSelectedCategoryLabel = false;
                            CategorySectionVisible = false;
                            // An empty result is not an error status but still shows a message,
                            // formatted with the service base URL.
                            ErrorMessage = string.Format(AppResource.NoUnRegCoursesFound, Helpers.ApiConstants.BaseUrl);
                        }
                    }
                    else if (viewEventArgs.Status == Status.RefreshTokenFailure)
                    {
                        // A token failure asks listeners to show login and shows the error state
                        // with an empty message.
                        if (showLoginViewOnTokenFailure != null)
                        {
                            showLoginViewOnTokenFailure(this, true);
                        }
                        ErrorMessageVisible = true;
                        ShowSelectedCategoryLabel = false;
                        CategorySectionVisible = false;
                        ErrorMessage = string.Empty;
                    }
                    else
                    {
                        // Any other status shows the error text supplied by the manager.
                        ErrorMessageVisible = true;
                        ShowSelectedCategoryLabel = false;
                        CategorySectionVisible = false;
                        ErrorMessage = viewEventArgs.ErrorText;
                    }
                    IsLoading = false;
                }
                catch (Exception exception)
                {
                    Manager.ErrorManager.ExceptionHandler.HandleException("Error in OnUnRegCoursesResult: ", exception);
                }
            });
        }

        /// <summary>
        /// Hands the same handler given in earlier requests to UnregisterCategoriesListener.
        /// </summary>
        public void OnViewDisappear()
        {

            iClientConfigurationManager.UnregisterCategoriesListener(OnUnRegCoursesResult);
        }

        /// <summary>
        /// Stores the course as SelectedCourse for later registration. An unregistered course
        /// starts the metadata and popup flow without awaiting it, so the result is Failure right
        /// away. An already registered course opens its lessons page and returns Success.
        /// </summary>
        public async Task<Status> RegisterCourse(Model.Course course)
        {
            status = Status.Failure;
            SelectedCourse = course;
            if (!course.RegistrationStatus)
            {
                FetchCourseMetaDataAsync(course);
            }
            else
            {
                status = Status.Success;
                // Uses masterDetailsView directly, which relies on the navigation root being a
                // MasterDetailsView.
                await masterDetailsView.Detail.Navigation.PushAsync(new View.LessonsView(course));
            }
            return status;
        }

        /// <summary>
        /// Does nothing when no popup has been opened yet.
        /// </summary>
        public void CloseRegisterationPopup()
        {
            if (courseDetailsPopupView != null)
            {
                courseDetailsPopupView.ClosePopup();
            }
        }

        /// <summary>
        /// Fetches course metadata and shows it in a details popup that holds a reference to this
        /// model. Being offline or getting no metadata shows an alert titled with SelectedCourse,
        /// which RegisterCourse sets before calling this.
        /// </summary>
        public async void FetchCourseMetaDataAsync(Model.Course course)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Without a client manager nothing is shown at all.
                if (iClientConfigurationManager != null)
                {
                    IsLoading = true;
                    Model.CourseMetaContent metaContent = await iClientConfigurationManager.GetCourseMetaContent(course.Id);
                    IsLoading = false;
                    if (metaContent != null)
                    {
                        courseDetailsPopupView = new View.CourseDetailsPopupView(metaContent)
                        {
                            UnRegisteredCoursesModelRef = this
                        };
                        await Application.Current.MainPage.Navigation.PushPopupAsync(courseDetailsPopupView);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(SelectedCourse.Name,
                                     AppResource.CourseRegisterFailure, AppResource.OKTitle);
                    }
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(SelectedCourse.Name,
                                                                AppResource.ServiceNetworkFailureRetry, AppResource.OKTitle);
            }
        }

        /// <summary>
        /// The banner shows only when there is no error and nothing is loading. In this model it is
        /// recomputed only from the ErrorMessageVisible setter.
        /// </summary>
        private void HandleUnRegisterBannerVisibility()
        {
            UnRegisterBannerVisible = !(errorMessageVisible || IsLoading);
        }
        #endregion

        #region Properties
        public ObservableCollection<Model.Category> UnRegisteredCategories
        {
            get
            {
                return unRegisteredCategories;
            }
            set
            {
                unRegisteredCategories = value;
                RaisePropertyChanged(nameof(UnRegisteredCategories));
            }
        }
        /// <summary>
        /// Plain auto-property: assigning it raises no change notification. The UI sees these
        /// courses through SelectedCategoryCourses.
        /// </summary>
        public ObservableCollection<Model.Course> UnRegisteredCourses { get; set; }
        public bool UnRegisterBannerVisible
        {
            get
            {
                return unRegisterBannerVisible;
            }
            set
            {
                unRegisterBannerVisible = value;
                RaisePropertyChanged(nameof(UnRegisterBannerVisible));
            }
        }
        /// <summary>
        /// Setting this also refreshes SelectedCategoryName from selectedCategory, or falls back to
        /// the All-courses name when no category is selected.
        /// </summary>
        public ObservableCollection<Model.Course> SelectedCategoryCourses
        {
            get
            {
                return selectedCategoryCourses;
            }
            set
            {
                selectedCategoryCourses = value;
                RaisePropertyChanged(nameof(SelectedCategoryCourses));
                SelectedCategoryName = selectedCategory != null ? selectedCategory.Name : AppResource.AllCourses;
            }
        }

        /// <summary>
        /// Setting this to true also hides the category section and label. Setting it to false
        /// restores neither, so callers set those flags themselves afterwards.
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
                if (value)
                {
                    CategorySectionVisible = false;
                    ShowSelectedCategoryLabel = false;
                }
                RaisePropertyChanged(nameof(ErrorMessageVisible));
                HandleUnRegisterBannerVisibility();
            }
        }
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

        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                searchText = value;
                RaisePropertyChanged(nameof(SearchText));
            }
        }
        public string SearchResultsTitle
        {
            get
            {
                return searchResultsTitle;
            }
            set
            {
                searchResultsTitle = value;
                RaisePropertyChanged(nameof(SearchResultsTitle));
            }
        }
        public string SearchIconSource
        {
            get { return searchIconSource; }
            set
            {
                searchIconSource = value;
                RaisePropertyChanged(nameof(SearchIconSource));
            }
        }
        public string SearchIconHelpText
        {
            get { return searchIconHelpText; }
            set
            {
                searchIconHelpText = value;
                RaisePropertyChanged(nameof(SearchIconHelpText));
            }
        }

        /// <summary>
        /// Gets or sets Category Section Visiblity
        /// </summary>
        public bool CategorySectionVisible
        {
            get { return categorySectionVisible; }
            set
            {
                categorySectionVisible = value;
                CourseGridColSpan = categorySectionVisible ? 1 : 2;
                RaisePropertyChanged(nameof(CategorySectionVisible));
            }
        }

        /// <summary>
        /// Gets or sets ShowSelectedCategory Visibility
        /// </summary>
        public bool ShowSelectedCategoryLabel
        {
            get { return showSelectedCategoryLabel; }
            set
            {
                showSelectedCategoryLabel = value;
                RaisePropertyChanged(nameof(ShowSelectedCategoryLabel));
            }
        }

        public string SelectedCategoryName
        {
            get { return selectedCategoryName; }
            set
            {
                selectedCategoryName = value;
                RaisePropertyChanged(nameof(SelectedCategoryName));
            }
        }

        /// <summary>
        /// Gets or sets pull to refresh IsRefreshing 
        /// </summary>
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        public ICommand OnRefreshCommand { get; private set; }

        /// <summary>
        /// course listview grid col span
        /// </summary>
        public int CourseGridColSpan
        {
            get
            {
                return courseGridColSpan;
            }
            set
            {
                courseGridColSpan = value;
                CourseGridColumn = courseGridColSpan == 1 ? 1 : 0;
                RaisePropertyChanged(nameof(CourseGridColSpan));
            }
        }

        /// <summary>
        /// Course Grid Column value
        /// </summary>
        public int CourseGridColumn
        {
            get
            {
                return courseGridColumn;
            }
            set
            {
                courseGridColumn = value;
                RaisePropertyChanged(nameof(CourseGridColumn));
            }
        }

        public string CoursesText
        {
            get
            {
                return coursesText;
            }
            set
            {
                coursesText = value;
                RaisePropertyChanged(nameof(CoursesText));
            }
        }
        public string LessonsText
        {
            get
            {
                return lessonsText;
            }
            set
            {
                lessonsText = value;
                RaisePropertyChanged(nameof(LessonsText));
            }
        }
        #endregion
    }
}
