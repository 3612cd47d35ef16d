/*
 * Drives the tablet course screen by loading a course's items, or the downloaded items, into
 * `combinedItems` and rebuilding the side menu (`courseLessons`) from them. It then places one
 * detail view (lesson, practice quiz or exam) into the page's "CourseContentLayout" stack. Data
 * arrives through `OnCourseContentResult`, which runs on the main thread, updates error and
 * loading flags, and then calls `UpdateLessonDetailsView` and `UpdateCertificateStatus`. The exam
 * path checks that every lesson and practice quiz is finished, the attempt count and connectivity,
 * then shows the exam intro, optional picture instructions and the quiz view in turn. Bindable
 * row, column and span properties move the regions between landscape and portrait grids.
 */
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ServiceManager;
using ValdaRen.Model;
using ValdaRen.Model.T;
using ValdaRen.View;
using ValdaRen.View.ContentViews;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static ValdaRen.Helpers.EnumHelper;
using static ValdaRen.Helpers.ErrorHelper;
using static ValdaRen.Helpers.StringConstants;
using static ValdaRen.Manager.ClientManager.ClientConstants;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// View model for the tablet course page. `courseLessons` (menu entries) and `combinedItems`
    /// (course items) are filled from the same source, and deletion and selection expect them to
    /// hold the same items at the same indexes.
    /// </summary>
    class CourseContentModelTablet : ActivityIndicatorBase, BaseViewModel
    {
        /// <summary>
        /// Client manager used for every service and storage call; both constructors assign it
        /// before any other member uses it.
        /// </summary>
        IClientConfigurationManager iClientConfigurationManager;
        
        #region public variables

        /// <summary>
        /// Signature for the notice raised when a content result reports a refresh-token failure.
        /// </summary>
        public delegate void ShowLoginView(object sender, bool showLoginView);
        public event ShowLoginView showLoginViewOnTokenFailure;

        /// <summary>
        /// Signature for the notice raised each time the detail view is rebuilt; its flag is false
        /// on the first raise and true afterwards.
        /// </summary>
        public delegate void LessonDataOnLoad(object sender, bool isLessonDataLoaded);
        public event LessonDataOnLoad lessonViewDataListener;

        public ObservableCollection<Lesson> lessonsList { get; set; }
        
        /// <summary>
        /// Compared with `deviceHeight` in `setLayoutParameters`; width greater than height selects
        /// the landscape grid. Both start at 0, so the first layout pass picks portrait.
        /// </summary>
        public double deviceWidth;
        
        public double deviceHeight;
        
        private Course _currentCourse;

        public ObservableCollection<CourseModule> CombinedData { get; set; }

        /// <summary>
        /// Course items as last merged by `ModelUtil.PrepareCourseItemList`; the menu entries in
        /// `courseLessons` are built from this collection.
        /// </summary>
        public ObservableCollectionExtended<CourseItem> combinedItems { get; set; }

        #endregion
        
        #region private variables

        /// <summary>
        /// Index into `courseLessons` of the entry the exam flow opens in `ShowQuizDetailsView`.
        /// </summary>
        private int selectedItemIndex = 0;

        /// <summary>
        /// Starts false, so the first `lessonViewDataListener` call reports false and every later
        /// call reports true.
        /// </summary>
        private bool isLessonDataLoaded = false;
        
        /// <summary>
        /// Page hosting "CourseContentLayout"; every method that swaps the detail view looks the
        /// layout up through it, so `AttachCourseContentView` must run before those methods.
        /// </summary>
        private View.CourseContentTablet courseContentTablet;
        
        /// <summary>
        /// Set while a video token request is awaited, so a second call to `GetVideoSecureToken` in
        /// the meantime does not send another request.
        /// </summary>
        private bool secureTokenRequestSent;

        /// <summary>
        /// Item to open first when the page is built from a specific course item; null means the
        /// first menu entry is used.
        /// </summary>
        private CourseItem currentCourseItem { get; set; }

        #endregion

        #region public properties

        /// <summary>
        /// Setting the course raises the change notice and recomputes certificate and completion
        /// flags.
        /// </summary>
        public Course currentCourse
        {
            get
            {
                return _currentCourse;
            }
            set
            {
                _currentCourse = value;
                RaisePropertyChanged("currentCourse");
                UpdateCertificateStatus();
            }
        }
        
        /// <summary>
        /// Side-menu entries rebuilt by `GetLessonItems`; that method clears and refills this same
        /// instance and returns it, so bound views keep their reference.
        /// </summary>
        public ObservableCollection<MasterDetailMenuItem> courseLessons=new ObservableCollection<MasterDetailMenuItem>();

        /// <summary>
        /// Bound delete action for downloaded lessons; only the parameterless (downloads)
        /// constructor assigns it.
        /// </summary>
        public ICommand DeleteCommand { get; set; }

        /// <summary>
        /// Result of the last merge in `OnCourseContentResult`; when the detail view is not
        /// rebuilt, it decides whether menu percentages are refreshed in place.
        /// </summary>
        private bool updateCourseLessons { get; set; } = false;       
        
        internal void AttachCourseContentView(View.CourseContentTablet courseContentTablet)
        {
            this.courseContentTablet = courseContentTablet;
        }
        #endregion

        /// <summary>
        /// Last lesson view placed in the content area; `GetVideoSecureToken` hands it the
        /// refreshed token.
        /// </summary>
        private LessonDetailsView lessonDetailsView { get; set; }

        #region contructor

        /// <summary>
        /// Online course mode. The `currentCourse` setter runs before `combinedItems` exists, so
        /// its `UpdateCertificateStatus` call finds a null collection and returns without changing
        /// anything.
        /// </summary>
        public CourseContentModelTablet(Course course,CourseItem courseItem =null)
        {
            currentCourse = course;
            currentCourseItem = courseItem;

            lessonsList = new ObservableCollection<Lesson>();
            CombinedData = new ObservableCollection<CourseModule>();
            combinedItems = new ObservableCollectionExtended<CourseItem>();            
            IsLoading = true;
            IntializeCoursecontent(course);

        }

        /// <summary>
        /// Loads course details by Id when the passed course has no name. It then requests content
        /// with `OnCourseContentResult` as the callback, starts the video token request and sets
        /// the non-download layout. The token task is started here without being awaited.
        /// </summary>
        public Course IntializeCoursecontent(Course course)
        {
            // Assigned here so that both this method and the public overload below have a client
            // to call.
            iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();

            if (string.IsNullOrEmpty(course.Name))
            {
                currentCourse = iClientConfigurationManager.GetCourseDetails(course.Id);
            }

            iClientConfigurationManager.GetCourseContentFromService(currentCourse, OnCourseContentResult);
            GetVideoSecureToken(currentCourse);
            downloadView = false;
            EmptyDownloadedCourseItems = false;
            // Runs with `deviceWidth` and `deviceHeight` still 0, so the portrait values are
            // applied until a caller sets real sizes and calls it again.
            setLayoutParameters();
            return currentCourse;
        }

        /// <summary>
        /// Re-requests content for the current course; the loading indicator is shown only while
        /// nothing has been loaded yet.
        /// </summary>
        public void GetCourseContentFromService()
        {
            iClientConfigurationManager.GetCourseContentFromService(currentCourse, OnCourseContentResult);
            if(combinedItems.Count == 0)
            {
                IsLoading = true;
            }
        }

        /// <summary>
        /// Downloads mode: asks the client for every downloaded course item, with
        /// `OnCourseContentResult` as the callback, and enables the delete command. No course is
        /// set, so `currentCourse` stays null.
        /// </summary>
        public CourseContentModelTablet()
        {
            lessonsList = new ObservableCollection<Lesson>();
            CombinedData = new ObservableCollection<CourseModule>();
            combinedItems = new ObservableCollectionExtended<CourseItem>();            
            IsLoading = true;
            iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            iClientConfigurationManager.GetAllDownloadedCourseItems(OnCourseContentResult);
            downloadView = true;
            EmptyDownloadedCourseItems = false;
            setLayoutParameters();
            DeleteCommand = new Command(DeleteLessonClicked);
        }

        /// <summary>
        /// Requests a fresh video token only when `UtilityHelper.IsValidCourseVideoLessonToken`
        /// accepts `TokenValidTime` and no request is already pending. After that, whenever a token
        /// exists, the open lesson view is refreshed with it, even if no new request was made.
        /// </summary>
        public async Task GetVideoSecureToken(Course course)
        {
            if (iClientConfigurationManager != null && course != null)
            {
                if (!secureTokenRequestSent && UtilityHelper.IsValidCourseVideoLessonToken(course.TokenValidTime))
                {
                    secureTokenRequestSent = true;
                    await iClientConfigurationManager.GetVideoLessonCourseToken(course);
                    secureTokenRequestSent = false;
                }
                if(lessonDetailsView != null && course.VideoLessonToken != null)
                {
                    lessonDetailsView.refreshCourseVideoToken(course);
                }
            }
        }

        /// <summary>
        /// Command handler: asks the user to confirm on the main thread and deletes only on a yes
        /// answer.
        /// </summary>
        private void DeleteLessonClicked(object sender)
        {
            MasterDetailMenuItem menuItem = (MasterDetailMenuItem)sender;
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool answer = await App.Current.MainPage.DisplayAlert(menuItem.Title, AppResource.DeleteDownloadLessonAlertMessage, AppResource.YesTitle, AppResource.NoTitle);

                if (answer)
                {
                    DeleteDownloadedLesson(menuItem);
                }
            });
        }

        /// <summary>
        /// Copies the menu entry's Id onto its lesson data before the delete call. On success it
        /// removes the same index from `courseLessons` and `combinedItems`, which keeps them
        /// aligned. It then rebuilds the detail view, or shows the empty-downloads state when the
        /// last entry is gone. On failure the service's error text is shown in an alert.
        /// </summary>
        public void DeleteDownloadedLesson(MasterDetailMenuItem menuItem)
        {
            menuItem.CourseMenuItem.LessonData.Id = menuItem.Id;
            iClientConfigurationManager.DeleteDownloadedLesson(menuItem.CourseMenuItem.LessonData, (( object sender, ViewEventArgs<string> e) =>
            {
                Device.BeginInvokeOnMainThread(async () => {
                    if (e.Status == EnumHelper.Status.Success)
                    {
                        int index = courseLessons.IndexOf(menuItem);
                        courseLessons.RemoveAt(index);
                        combinedItems.RemoveAt(index);

                        if (courseLessons.Count > 0)
                        {
                            UpdateLessonDetailsView();
                        }
                        else
                        {
                            ErrorMessageVisible = true;
                            EmptyDownloadedCourseItems = true;
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert(menuItem.Title, e.ErrorText, AppResource.OKTitle);
                    }
                });
            } ));
        }

        /// <summary>
        /// Fetches content straight from the default service and feeds it through
        /// `OnCourseContentResult` as a success. A null item list still reports success, with a
        /// null result, which lands in the "lessons not found" branch.
        /// </summary>
        public async void getCourseItem(Course courseObj)
        {
            List<CourseItem> c = (await ServiceAbstractionLayer.Instance().GetDefaultService().GetAllCourseContent(courseObj))?.CourseItems;

            ViewEventArgs<CourseItem> response = new ViewEventArgs<CourseItem>();


            if (c != null)
            {
                response.Result = new ObservableCollection<CourseItem>(c);
            }
            else
            {
                response.Result = null;
            }
            response.ParentId = 0;
            response.Status = EnumHelper.Status.Success;
            response.ErrorText = "";
            OnCourseContentResult(this, response);

        }

        /// <summary>
        /// Removes `OnCourseContentResult` from both client listener lists so callbacks stop
        /// reaching this view model once the page is gone.
        /// </summary>
        public void OnViewDisappear()
        {
            iClientConfigurationManager.UnRegisterCourseItemListener(OnCourseContentResult);
            iClientConfigurationManager.UnRegisterDownloadLessonResponseListener(OnCourseContentResult);
        }

        #endregion

        #region Public Methods and Event Handlers

        /// <summary>
        /// Opens the exam entry screen. An incomplete lesson or practice quiz (CompletionPercentage
        /// below 100) blocks it with the unlock message. Otherwise the attempt count and
        /// connectivity are checked before `ExamQuizView` replaces the content. The index is saved
        /// first, because the later `ShowQuizDetailsView` step opens
        /// `courseLessons[selectedItemIndex]`.
        /// </summary>
        public void ShowExaminationView(Quiz examQuiz, string courseName, int selectedItemIndex = 0)
        {
            this.selectedItemIndex = selectedItemIndex;
            if (courseLessons != null && combinedItems != null)
            {
                //Locking start exam
                var lessonsList = courseLessons.Where(ci => (ci.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson)
                                                    || (ci.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz)
                                                        && (ci.CourseMenuItem.QuizData.QuizType) == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Practice)))
                                                    && ci.CompletionPercentage < 100);


                // Any incomplete entry, for example one lesson at 80 percent, keeps the exam
                // locked.
                if (lessonsList.Count() > 0)
                {
                    ShowExamQuizErrorMessage(AppResource.UnlockQuizMessage);
                }
                else
                {
                    // Example: with 3 attempts allowed and 3 used, 3 <= 3 holds, so the reattempt
                    // message is shown and the exam view is not opened.
                    if (examQuiz.NumOfAllowedAttempts <= examQuiz.NumOfUserAttempts)
                    {
                        ShowExamQuizErrorMessage(string.Format(AppResource.ExamQuizReattempt,examQuiz.NumOfAllowedAttempts));
                        return;
                    }
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        string errorMessage = ErrorHelper.GetErrorMessage(EnumRestApi.None, StatusCodes.No_Internet_Connectivity);
                        ShowExamQuizErrorMessage(errorMessage);
                    }
                    else
                    {
                        if(EnableExamAudit)
                        {
                            //Delete all temp user images
                            DeleteTempUserImagesForExam();
                        }
                        // Start button on the intro view leads to `StartExamQuiz`, which adds the
                        // optional picture step before the quiz itself.
                        ExamQuizView examQuizView = new ExamQuizView(examQuiz, courseName, CertificateAvailable);

                        examQuizView.InovkeStartExamQuiz = () =>
                        {
                            StartExamQuiz();
                        };

                        // Clears the current content child before adding the new view, so the
                        // layout shows only the exam intro.
                        StackLayout contentView = courseContentTablet.FindByName("CourseContentLayout") as StackLayout;
                        RemoveChildLayout();
                        contentView.Children.Add(examQuizView);
                    }
                }
            }
        }

        /// <summary>
        /// With exam audit on, picture instructions are shown first and their start action opens
        /// the quiz; otherwise the quiz opens at once.
        /// </summary>
        private void StartExamQuiz()
        {
            if(EnableExamAudit)
            {
                ExamPicInstructionsView picInstructionsView = new ExamPicInstructionsView();
                picInstructionsView.InovkeStartExamQuiz = () =>
                {
                    ShowQuizDetailsView();
                };

                StackLayout contentView = courseContentTablet.FindByName("CourseContentLayout") as StackLayout;
                RemoveChildLayout();
                contentView.Children.Add(picInstructionsView);
            }
            else
            {
                ShowQuizDetailsView();
            }
        }

        /// <summary>
        /// Builds the quiz view by simulating a selection of `courseLessons[selectedItemIndex]` and
        /// casting the result to `TabletQuizDetailsView`. The saved index must therefore point at a
        /// quiz entry. The `index` parameter is not read.
        /// </summary>
        private void ShowQuizDetailsView(int index = 0)
        {
            if(courseLessons != null)
            {
                if(courseLessons.Count > 0)
                {
                    SelectedItemChangedEventArgs selectedItemChangedEvent = new SelectedItemChangedEventArgs(courseLessons[selectedItemIndex]);
                    TabletQuizDetailsView quizDetailsView = (TabletQuizDetailsView)CourseItemsListView_ItemSelected(null, selectedItemChangedEvent);
                    StackLayout contentView = courseContentTablet.FindByName("CourseContentLayout") as StackLayout;
                    RemoveChildLayout();
                    contentView.Children.Add(quizDetailsView);
                }
            }
        }

        /// <summary>
        /// Reports one lesson's status to the server as a single-entry module list; quiz entries
        /// are skipped. The type string is the lowercased enum name and the status depends on
        /// whether the entry reached 100 percent.
        /// </summary>
        public void UpdateLastLessonStatus(int lessonId)
        {
            MasterDetailMenuItem courseMenuItem = courseLessons.FirstOrDefault(p => p.Id == lessonId);

            if (courseMenuItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz))
            {
                return;
            }
            // Example: 99 gives "notCompleted" and 100 gives "completed".
            string lessonStatus = courseMenuItem.CompletionPercentage < 100 ? "notCompleted" : "completed";

            ValdaRen.Model.T.CourseModule course = new ValdaRen.Model.T.CourseModule()
            {
                id = lessonId,
                type = nameof(CourseItemType.Lesson).ToLower(),
                status = lessonStatus
            };
            
            ValdaRen.Model.T.ModulesList modulesList = new ValdaRen.Model.T.ModulesList()
            {
                courseModuleStatus = new List<ValdaRen.Model.T.CourseModule>()
                {
                    course
                }
            };

            iClientConfigurationManager.UpdateCourseModuleStatus(modulesList);
        }
        #endregion

        #region layout parameters for rotation

        /// <summary>
        /// Sets bindable grid positions. Landscape is two columns: the menu in column 0 on rows 1-4
        /// and the content in column 1 on rows 0-4. Portrait stacks the content on rows 1-2 above
        /// the menu on rows 3-4, both spanning two columns. Called again whenever
        /// `EmptyDownloadedCourseItems` changes.
        /// </summary>
        internal void setLayoutParameters()
        {
            if (deviceWidth > deviceHeight)
            {
                //Landscape

                if(EmptyDownloadedCourseItems)
                {
                    // With no downloads in landscape, the header and the no-download stack span
                    // both columns over rows 1-4.
                    SideBarHeaderColumnSpan = 2;
                    NoDownloadStackRow = 1;
                    NoDownloadStackRowSpan = 4;
                    NoDownloadStackColumn = 0;
                    NoDownloadStackColumnSpan = 2;

                }
                else
                {
                    SideBarHeaderColumnSpan = 1;
                    NoDownloadStackRow = 0;
                    NoDownloadStackRowSpan = 5;
                    NoDownloadStackColumn = 1;
                    NoDownloadStackColumnSpan = 1;
                }
                ErrorMsgColumn = 1;
                ErrorMsgColumnSpan = 1;

                ContentViewColumn = 1;
                ContentViewRow = 0;
                ContentViewRowSpan = 5;
                ContentViewColumnSpan = 1;

                ListViewColumn = 0;
                ListViewRow = 1;
                ListViewRowSpan = 4;
                ListViewColumnSpan = 1;
            }
            else
            {
                //Portrait

                ErrorMsgColumn = 0;
                ErrorMsgColumnSpan = 2;

                SideBarHeaderColumnSpan = 2;

                ContentViewColumn = 0;
                ContentViewRow = 1;
                ContentViewRowSpan = 2;
                ContentViewColumnSpan = 2;

                ListViewColumn = 0;
                ListViewRow = 3;
                ListViewRowSpan = 2;
                ListViewColumnSpan = 2;

                NoDownloadStackColumn = 0;
                NoDownloadStackColumnSpan = 2;

                NoDownloadStackRow = 1;
                NoDownloadStackRowSpan = 2;
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Updates course items so that we get latest completion percentage and display order
        /// </summary>
        private void UpdateCompletionPercentageOnCourse()
        {
            // Iterates a snapshot, because assigning `courseLessons[index]` while enumerating the
            // live collection would throw. The indexed assignment also raises a replace notice, so
            // the bound list redraws the changed entry.
            foreach (var courseLesson in courseLessons.ToList())
            {
                var courseItem = combinedItems.FirstOrDefault(p => p.Id == courseLesson.Id);

                // Updates only entries whose course item differs from the menu copy by `Compare`;
                // entries with no match in `combinedItems` are left as they are.
                if (courseItem != null && courseLesson.CourseMenuItem != null && !courseItem.Compare(courseLesson.CourseMenuItem))
                {
                    // The position is taken from `combinedItems` and used on `courseLessons`, so
                    // both must keep the same order.
                    int index = combinedItems.IndexOf(courseItem);
                    courseLesson.CourseMenuItem.DisplayOrder = courseItem.DisplayOrder;

                    courseLesson.CompletionPercentage = courseItem.CompletionPercentage;
                    courseLessons[index] = courseLesson;
                }
            }
        }

        /// <summary>
        /// Computes `CourseCompleted` and certificate display. Without an exam, the course is
        /// complete once no lesson or practice quiz is below 100 percent. With an exam, the exam
        /// score must also reach its pass percentage. Example: all entries at 100, score 70 and
        /// pass 60 gives true; score 50 gives false. Exceptions are swallowed.
        /// </summary>
        public void UpdateCertificateStatus()
        {
            try
            {
                if (currentCourse != null && combinedItems != null)
                {
                    var examQuiz = combinedItems.FirstOrDefault(ci => ci.QuizData?.QuizType == ConversionHelper.ConvertValue<int>(QuizType.Exam));
                    var lessonsList = courseLessons.Where(ci => (ci.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson)
                                                        || (ci.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz)
                                                            && (ci.CourseMenuItem.QuizData.QuizType) == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Practice)))
                                                        && ci.CompletionPercentage < 100);

                    // Resets to false first, so an earlier true does not survive a failing
                    // recheck.
                    if (examQuiz != null)
                    {
                        CourseCompleted = false;
                        if (lessonsList.Count() == 0 && examQuiz.QuizData.Score >= examQuiz.QuizData.PassPercentage)
                        {
                            CourseCompleted = true;
                        }
                    }
                    else
                    {
                        CourseCompleted = lessonsList.Count() == 0;
                    }

                    CertificateAvailable = currentCourse.CertificateAvailable != (int)EnumHelper.CertificateStatus.NotApplicable;
                    // Tile is 80 units tall when a certificate applies and collapsed to 0
                    // otherwise.
                    CertificateTileHeight = CertificateAvailable ? 80 : 0;
                }

            }
            catch (Exception ex)
            {
            }
        }
        private string errorMessage;

        public bool ErrorMessageVisible
        {
            get { return errorMessageVisible; }
            set
            {
                errorMessageVisible = value;
                RaisePropertyChanged();
            }
        }
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                RaisePropertyChanged();
            }
        }
        private bool errorMessageVisible;

        private bool downloadView;

        private bool emptydownloadedCourseItems;

        /// <summary>
        /// Changing this also re-runs `setLayoutParameters`, since the landscape no-download
        /// placement depends on it.
        /// </summary>
        public bool EmptyDownloadedCourseItems
        {
            get { return emptydownloadedCourseItems; }
            set
            {
                emptydownloadedCourseItems = value;
                RaisePropertyChanged();
                setLayoutParameters();
            }
        }

        /// <summary>
        /// Called by a finished practice quiz; it re-enters the exam flow with the saved menu
        /// index.
        /// </summary>
        private void QuizCompletedAction(Quiz quiz)
        {
            ShowExaminationView(quiz, currentCourse.Name, selectedItemIndex);
        }

        /// <summary>
        /// Clears the content view so that only the error message is visible.
        /// </summary>
        private void ShowExamQuizErrorMessage(string errorMsg)
        {
            RemoveChildLayout();

            ErrorMessageVisible = true;
            ErrorMessage = errorMsg;
        }

        private bool _CertificateAvailable;
        public bool CertificateAvailable
        {
            get { return _CertificateAvailable; }
            set
            {
                _CertificateAvailable = value;
                RaisePropertyChanged();
            }
        }

        private int _CertificateTileHeight;
        public int CertificateTileHeight
        {
            get { return _CertificateTileHeight; }
            set
            {
                _CertificateTileHeight = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Removes only the first child of the content layout. Each show step calls it before
        /// adding, so the layout holds one view as long as it held at most one before.
        /// </summary>
        private void RemoveChildLayout()
        {
            StackLayout contentView = courseContentTablet.FindByName("CourseContentLayout") as StackLayout;
            if (contentView.Children.Count > 0)
            {
                contentView.Children.RemoveAt(0);
            }
        }

        /// <summary>
        /// Clears temporary user images through the client before an audited exam; failures are
        /// swallowed.
        /// </summary>
        internal void DeleteTempUserImagesForExam()
        {
            try
            {
                iClientConfigurationManager.DeleteTempUserImagesForExam();
            }
            catch (Exception error)
            {
            }
        }

        public bool CourseCompleted
        {
            get { return _CourseCompleted; }
            set
            {
                _CourseCompleted = value;
                RaisePropertyChanged();
            }
        }
        private bool _CourseCompleted;

        /// <summary>
        /// Single callback for online, downloaded and direct-service results, marshalled to the
        /// main thread. Success with items merges them into `combinedItems`. Success with no items,
        /// or any other failure, shows an error and marks downloads as empty in download mode. A
        /// refresh-token failure raises the login event with an empty message. Every path ends by
        /// rebuilding the detail view and the certificate status.
        /// </summary>
        public void OnCourseContentResult(object sender, ViewEventArgs<CourseItem> viewEventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;
                updateCourseLessons = false;
                if (viewEventArgs.Status == EnumHelper.Status.Success)
                {
                    if (viewEventArgs.Result != null && viewEventArgs.Result.Count > 0)
                    {
                        // The merge's return value is kept so that `UpdateLessonDetailsView` can
                        // refresh percentages when it does not rebuild the view.
                        updateCourseLessons = ModelUtil.PrepareCourseItemList(combinedItems, viewEventArgs.Result);
                        ErrorMessageVisible = false;
                    }
                    else
                    {
                        if(downloadView)
                        {
                            EmptyDownloadedCourseItems = true;
                        }

                        ErrorMessageVisible = true;
                        ErrorMessage = AppResource.LessonsNotFound;
                    }
                }
                else if (viewEventArgs.Status == EnumHelper.Status.RefreshTokenFailure)
                {
                    if(showLoginViewOnTokenFailure != null)
                    {
                        showLoginViewOnTokenFailure(this, true);
                    }
                    ErrorMessageVisible = true;
                    ErrorMessage = string.Empty;
                }
                else
                {
                    if(downloadView)
                    {
                        EmptyDownloadedCourseItems = true;
                    }
                    ErrorMessageVisible = true;
                    ErrorMessage = viewEventArgs.ErrorText;
                }

                UpdateLessonDetailsView();
                UpdateCertificateStatus();
            });
        }

        /// <summary>
        /// When the page is attached and items exist, this rebuilds the menu, picks the entry to
        /// open and places its view. The entry is the requested course item when it is present,
        /// otherwise the first entry. Lessons get `LessonDetailsView`, practice quizzes
        /// `TabletQuizDetailsView`, and exams go through `ShowExaminationView`. Otherwise, if the
        /// last merge changed items, only menu percentages are refreshed.
        /// </summary>
        private void UpdateLessonDetailsView()
        {
            //In case when the view is on Tablets
            if (courseContentTablet != null  && combinedItems.Count > 0)
            {
                // The returned collection is `courseLessons` itself, so highlighting through
                // `courseItemLessonsTablet` marks the same objects that `courseLessons` holds.
                ObservableCollection<MasterDetailMenuItem> courseItemLessonsTablet = GetLessonItems(combinedItems);
                MasterDetailsView masterDetailsView = App.NavRootpage as MasterDetailsView;
                // Resets the page's selection to 0, which is the fallback entry when no requested
                // item matches.
                courseContentTablet.SelectedItemIndex = 0;

                if(lessonViewDataListener != null)
                {

                    lessonViewDataListener(this, isLessonDataLoaded);
                    isLessonDataLoaded = true;
                }
                MasterDetailMenuItem selectedItem = null;
                CourseItem itemForSelection = null;
                
                if(currentCourseItem != null)
                {
                    selectedItem = courseLessons.Where(m => m.CourseMenuItem.Id == currentCourseItem.Id).FirstOrDefault();
                    if(selectedItem != null)
                    {
                        var itemToHighlight = courseItemLessonsTablet.Where(m => m.CourseMenuItem.Id == currentCourseItem.Id).FirstOrDefault();
                        if(itemToHighlight != null)
                        {
                            itemToHighlight.IsHighlightSelectedItem = true;
                        }
                        itemForSelection = selectedItem.CourseMenuItem;
                    }
                }
                
                if (selectedItem == null)
                {
                    courseItemLessonsTablet[courseContentTablet.SelectedItemIndex].IsHighlightSelectedItem = true;
                    selectedItem = courseLessons[courseContentTablet.SelectedItemIndex];
                    itemForSelection = selectedItem.CourseMenuItem;
                }

                var selectedCourseTitle = currentCourse == null ? selectedItem.Title : currentCourse.Name;

                // Views are only created when the app's root page is a `MasterDetailsView`;
                // otherwise the menu is rebuilt but the content is left as it was.
                if (masterDetailsView != null)
                {
                    IsLoading = false;

                    this.courseContentTablet.CourseId = itemForSelection.ServerCourseId;
                    this.courseContentTablet.courseItemId = itemForSelection.Id;
                    if (itemForSelection.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                    {
                        lessonDetailsView = new LessonDetailsView(itemForSelection, null, courseLessons, currentCourse, false);
                        StackLayout contentView = courseContentTablet.FindByName("CourseContentLayout") as StackLayout;
                        RemoveChildLayout();
                        contentView.Children.Add(lessonDetailsView);
                        // In download mode the new lesson view is told it has appeared, since the
                        // page's own appearing event has already passed.
                        if (downloadView)
                        {
                            lessonDetailsView.OnViewAppearing();
                        }
                        courseContentTablet.pageEventName = StringConstants.LessonPageViewEvent;
                        courseContentTablet.TrackPageVisit();
                    }
                    else if (itemForSelection.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz))
                    {
                        if ((itemForSelection.QuizData.QuizType) == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Practice))
                        {
                            TabletQuizDetailsView selectedQuiz = new TabletQuizDetailsView(itemForSelection, null, courseLessons, currentCourse) { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                            selectedQuiz.UpdateQuizCompletedAction = (quiz) =>
                            {
                                QuizCompletedAction(quiz);
                            };
                            StackLayout contentView = courseContentTablet.FindByName("CourseContentLayout") as StackLayout;
                            RemoveChildLayout();
                            contentView.Children.Add(selectedQuiz);
                            courseContentTablet.pageEventName = StringConstants.QuizPageViewEvent;
                            courseContentTablet.TrackPageVisit();
                        }
                        else
                        {
                            // Exam entries go through the lock, attempt and connectivity checks,
                            // with the entry's menu position saved for the later quiz step.
                            ShowExaminationView(itemForSelection.QuizData, currentCourse.Name, courseLessons.IndexOf(selectedItem));
                        }
                    }
                }
            }
            else if (updateCourseLessons)
            {
                UpdateCompletionPercentageOnCourse();
            }
        }

        /// <summary>
        /// Clears and refills `courseLessons` from a list copy of the items. Only lessons with
        /// lesson data and quizzes with quiz data become entries; other items are skipped. An empty
        /// input yields one placeholder entry with Id 1 and the empty-list text.
        /// </summary>
        private ObservableCollection<MasterDetailMenuItem> GetLessonItems(ObservableCollection<CourseItem> CombinedData)
        {
            //ObservableCollection is not updated at times, hence using List instead of ObservableCollection. ObservableCollection is then copied onto the one returned by this function 
            List<CourseItem> combinedCourseItems = new List<CourseItem>(CombinedData);

            courseLessons.Clear();

            if (combinedCourseItems == null || combinedCourseItems.Count == 0)
            {
                MasterDetailMenuItem courseItem = new MasterDetailMenuItem();
                courseItem.Id = 1;
                courseItem.CourseMenuItem = new CourseItem();
                courseItem.CompletionPercentage = 0;
                courseItem.BgColor = UtilityHelper.GetColorFromKey("LessonsListSelectedColor");
                
                courseItem.Title = AppResource.EmptyLessonsListText;
                courseItem.IconSource = "Assets/Fallback_Image.png";
                courseItem.ItemType = ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson);
                courseItem.TargetType = typeof(LessonDetailsView);
                courseLessons.Add(courseItem);

                return courseLessons;
            }
            // The highlighted colour goes to entries whose item Id equals the first item's lesson
            // or quiz data Id; that Id stays 0 when the data is missing.
            var lesson = combinedCourseItems[0];
            var lessonId = 0;

            if (combinedCourseItems[0].ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
            {
                var l = lesson.LessonData;
                if (l != null)
                {
                    lessonId = l.Id;
                }
            }
            else
            {
                var q = lesson.QuizData;
                if (q != null)
                {
                    lessonId = q.Id;
                }
            }

            for (int i = 0; i < combinedCourseItems.Count; i++)
            {
                if (combinedCourseItems[i].LessonData != null && combinedCourseItems[i].ItemType == ConversionHelper.ConvertValue<int>(CourseItemType.Lesson))
                {
                    MasterDetailMenuItem courseItem = new MasterDetailMenuItem();
                    courseItem.Id = combinedCourseItems[i].Id;
                    courseItem.CourseMenuItem = combinedCourseItems[i];
                    courseItem.CompletionPercentage = combinedCourseItems[i].CompletionPercentage;
                    courseItem.Title = combinedCourseItems[i].Title;
                    courseItem.BgColor = combinedCourseItems[i].Id == lessonId ? UtilityHelper.GetColorFromKey("LessonsListSelectedColor") : UtilityHelper.GetColorFromKey("LessonsListBackgroundColor");
                    courseItem.IconSource = string.IsNullOrEmpty(combinedCourseItems[i].ThumbUrl) ? combinedCourseItems[i].LessonData.ThumbUrl : combinedCourseItems[i].ThumbUrl;
                    courseItem.ItemType = ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson);
                    courseItem.TargetType = typeof(LessonDetailsView);
                    courseLessons.Add(courseItem);
                }
                else if (combinedCourseItems[i].QuizData != null && combinedCourseItems[i].ItemType == ConversionHelper.ConvertValue<int>(CourseModuleType.Quiz))
                {
                    MasterDetailMenuItem quizItem = new MasterDetailMenuItem();
                    quizItem.Id = combinedCourseItems[i].Id;
                    quizItem.CourseMenuItem = combinedCourseItems[i];
                    quizItem.CompletionPercentage = combinedCourseItems[i].CompletionPercentage;
                    quizItem.Title = combinedCourseItems[i].Title;
                    quizItem.ItemType = ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz);
                    quizItem.BgColor = combinedCourseItems[i].Id == lessonId ? UtilityHelper.GetColorFromKey("LessonsListSelectedColor") : UtilityHelper.GetColorFromKey("LessonsListBackgroundColor");
                    quizItem.IconSource = "resource://ValdaRen.Images.quizThumbnail.svg";
                    quizItem.TargetType = typeof(LessonDetailsView);
                    courseLessons.Add(quizItem);
                }
            }
            return courseLessons;
        }

        /// <summary>
        /// Handles a menu selection and returns the view to show, or null when the entry has no
        /// course item or lacks the matching lesson or quiz data. Before building the view it
        /// clears the error, refreshes the video token outside download mode, and recolours every
        /// menu entry so that only the selected one is highlighted.
        /// </summary>
        public ContentView CourseItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Added to dismiss the original selection
            ErrorMessage = string.Empty;
            ErrorMessageVisible = false;

            var milestoneItem = e.SelectedItem as MasterDetailMenuItem;
            if (!downloadView)
            {
                GetVideoSecureToken(currentCourse);
            }

            string selectedCourseTitle = currentCourse == null ? string.Empty : currentCourse.Name;

            if (milestoneItem != null && milestoneItem.CourseMenuItem != null)
            {
                if (milestoneItem.CourseMenuItem.ItemType == ConversionHelper.ConvertValue<int>(CourseModuleType.Lesson))
                {
                    if (milestoneItem.CourseMenuItem.LessonData != null)
                    {
                        for (int i = 0; i < courseLessons.Count; i++)
                        {
                            if (courseLessons[i].Id == milestoneItem.Id)
                            {
                                courseLessons[i].BgColor = UtilityHelper.GetColorFromKey("LessonsListSelectedColor");
                            }
                            else
                            {
                                courseLessons[i].BgColor = UtilityHelper.GetColorFromKey("LessonsListBackgroundColor");
                            }
                        }
                        // The view gets the matching item from `combinedItems` by Id, so it uses
                        // the latest merged data rather than the menu entry's copy.
                        var courseItem = combinedItems.Where(obj => obj.Id == milestoneItem.CourseMenuItem.Id).FirstOrDefault();
                        return new LessonDetailsView(courseItem, null, courseLessons, currentCourse, true);
                    }
                }
                else if (milestoneItem.CourseMenuItem.ItemType == ConversionHelper.ConvertValue<int>(CourseModuleType.Quiz) &&
                    milestoneItem.CourseMenuItem.QuizData != null)
                {
                    for (int i = 0; i < courseLessons.Count; i++)
                    {
                        if (courseLessons[i].Id == milestoneItem.Id)
                        {
                            courseLessons[i].BgColor = UtilityHelper.GetColorFromKey("LessonsListSelectedColor");
                        }
                        else
                        {
                            courseLessons[i].BgColor = UtilityHelper.GetColorFromKey("LessonsListBackgroundColor");
                        }
                    }
                    var courseItem = combinedItems.Where(obj => obj.Id == milestoneItem.CourseMenuItem.Id).FirstOrDefault();
                    // The quiz view's completion action goes back to the exam flow through
                    // `QuizCompletedAction`.
                    return new TabletQuizDetailsView(courseItem, null,courseLessons, currentCourse)
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        UpdateQuizCompletedAction = (quiz) => {
                            QuizCompletedAction(quiz);
                        }
                    };
                }
            }
            return null;
        }
        #endregion

        #region Layout Properties

        /// <summary>
        /// Backing fields for the grid positions written by `setLayoutParameters`; each public
        /// setter raises a change notice so the bound grid moves its regions.
        /// </summary>
        private int contentViewRow;
        private int contentViewColumn;
        private int contentViewColumnSpan;
        private int contentViewRowSpan;
        private int listViewRow;
        private int listViewColumn;
        private int listViewColumnSpan;
        private int noDownloadStackColumn;
        private int noDownloadStackColumnSpan;
        private int noDownloadStackRow;
        private int noDownloadStackRowSpan;
        private int listViewRowSpan;
        private int sideBarHeaderColumnSpan;
        private int errorMsgColumn;
        private int errorMsgColumnSpan;

        public int ContentViewRow
        {
            get
            {
                return contentViewRow;
            }
            set
            {
                contentViewRow = value;
                RaisePropertyChanged();
            }
        }

        public int ContentViewColumn
        {
            get
            {
                return contentViewColumn;
            }
            set
            {
                contentViewColumn = value;
                RaisePropertyChanged();
            }
        }

        public int ContentViewColumnSpan
        {
            get { return contentViewColumnSpan; }
            set { contentViewColumnSpan = value; RaisePropertyChanged(); }
        }

        public int ContentViewRowSpan
        {
            get { return contentViewRowSpan; }
            set { contentViewRowSpan = value; RaisePropertyChanged(); }
        }

        public int ListViewRow
        {
            get
            {
                return listViewRow;
            }
            set
            {
                listViewRow = value;
                RaisePropertyChanged();
            }
        }

        public int ListViewColumn
        {
            get { return listViewColumn; }
            set { listViewColumn = value; RaisePropertyChanged(); }
        }

        public int ListViewColumnSpan
        {
            get { return listViewColumnSpan; }
            set { listViewColumnSpan = value; RaisePropertyChanged(); }
        }

        public int NoDownloadStackColumn
        {
            get { return noDownloadStackColumn; }
            set { noDownloadStackColumn = value; RaisePropertyChanged(); }
        }

        public int NoDownloadStackColumnSpan
        {
            get { return noDownloadStackColumnSpan; }
            set { noDownloadStackColumnSpan = value; RaisePropertyChanged(); }
        }

        public int NoDownloadStackRow
        {
            get { return noDownloadStackRow; }
            set { noDownloadStackRow = value; RaisePropertyChanged(); }
        }

        public int NoDownloadStackRowSpan
        {
            get { return noDownloadStackRowSpan; }
            set { noDownloadStackRowSpan = value; RaisePropertyChanged(); }
        }

        public int ListViewRowSpan
        {
            get { return listViewRowSpan; }
            set { listViewRowSpan = value; RaisePropertyChanged(); }
        }

        public int SideBarHeaderColumnSpan
        {
            get { return sideBarHeaderColumnSpan; }
            set { sideBarHeaderColumnSpan = value; RaisePropertyChanged(); }
        }

        public int ErrorMsgColumn
        {
            get { return errorMsgColumn; }
            set { errorMsgColumn = value; RaisePropertyChanged(); }
        }

        public int ErrorMsgColumnSpan
        {
            get { return errorMsgColumnSpan; }
            set { errorMsgColumnSpan = value; RaisePropertyChanged(); }
        }
        #endregion
        
    }
}
