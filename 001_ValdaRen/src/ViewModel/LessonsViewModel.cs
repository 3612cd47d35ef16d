/*
 * Drives a page that lists a course's lessons and quizzes, and a second mode that lists downloaded
 * lessons only; which mode applies depends on the constructor that runs. Items arrive through
 * callbacks from the client configuration manager into OnCourseContentResult, which fills
 * CombinedItems, computes lock states, quiz colours and course completion, and then notifies the
 * view through lessonViewDataListener. Opening an item flows from OpenPdf_Clicked to the OpenPdf
 * callback and on to an inline or device viewer. After that, UpdateLessonCompletedStatus reports
 * completion to the server, relocks items and may start a timer that advances to the next lesson.
 * Single-lesson downloads go through Download_clicked and the DownloadLesson and
 * DownloadProgressListener callbacks, while whole-course downloads are tracked through
 * MessagingCenter messages and snackbar flags.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.View;
using ValdaRen.View.ContentViews;
using Plugin.Connectivity;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValdaRen.ViewModel
{
    internal class LessonsViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        private readonly CourseItem currentCourseItem = null;

        private string maximizeIconSource;
        /// <summary>
        /// Backs LearningFlowType. UpdateQuizSelectionColor reads this field directly, so it must
        /// already hold the current mode when colours are computed.
        /// </summary>
        private bool learningFlowType = false;
        /// <summary>
        /// Holds the index of the first item below 100 percent in learning flow. It is -1 before
        /// that is known and int.MaxValue when every item is complete, and non-Exam items after it
        /// are locked.
        /// </summary>
        private int lastDispIndex;
        private string swipeUpIconSource;
        private bool showMaximizeButton;
        private bool showSwipeUpButton;
        /// <summary>
        /// Passed to lessonViewDataListener on each call and then set to true, so listeners see
        /// false only on the first load. The downloads constructor sets it to true up front when it
        /// is given a single item.
        /// </summary>
        private bool isLessonDataLoaded = false;
        /// <summary>
        /// Set while GetVideoSecureToken awaits a token request, so an overlapping call returns an
        /// empty string instead of starting a second request.
        /// </summary>
        private bool secureTokenRequestSent = false;
        /// <summary>
        /// Holds the image that was tapped to start a lesson download, so it can get accessibility
        /// focus back when the download finishes. It is null when the tap came from anything other
        /// than an SvgCachedImage.
        /// </summary>
        private Xamarin.Forms.View downloadButton;
        private string title;
        private bool showDownloadSnackbar;
        private bool _showCommentStack;
        private bool showErrorSnackbar;
        private bool showSuccessSnackbar;
        private Thickness leftTopMargin = new Thickness(0, 0, 0, 0);
        private bool showLessonsList;
        private int noInternetImageHeight;
        private bool certificateAvailable = false;
        private int certificateTileHeight;
        private bool courseCompleted = false;
        private string lessonName;
        private string downloadImgSource;
        private bool isLoading;
        private bool inLineErrorMessageVisible;
        private bool lockedItemErrorMessage;
        private bool viewLessonVisible;
        private bool errorMessageVisible;
        private string errorMessage;
        private double courseDownloadProgress;
        private CourseItem courseContentSelectedItem;
        private int selectedItemType;
        private bool isDownloadingLoader;
        private bool isLandscapeMode;
        private bool _ShowDownloadStack;
        private string _LessonTitle;
        private bool showingNextLessonLoader;
        private string lessonNumberText;
        private bool _ShowExternalWebView;
        private string _SourceUrl;
        private bool _ShowPdfWebViewStack;
        private Quiz _SelectedQuiz;
        private GridLength firstRowHeight;
        private bool showProgress;
        private double nextLessonProgress;
        private double downloadProgress;
        private string downloadStatusText;
        private int lessonsListRow;
        private int snackbarRow;
        private int topViewColumn;
        private int lessonsListColSpan;
        private int lessonsListRowSpan;
        private int topViewColSpan;
        private int topViewRowSpan;
        private int downloadsLayoutColumn;
        private int downloadsLayoutRow;
        private int downloadsLayoutColSpan;
        /// <summary>
        /// True only when the constructor taking just an optional CourseItem runs. It switches
        /// OnCourseContentResult and ShowCourseDownloadView to the downloads-list behaviour.
        /// </summary>
        private readonly bool downloadView = false;
        private Course _courseObj;
        private CourseItem _courseContentNextLessonItem;
        private string _courseContentNextLessonTitle;
        private bool emptydownloadedCourseItems = false;
        /// <summary>
        /// Timer for the next-lesson countdown. StartTimer replaces it with a new instance and
        /// StopTimer only disables it.
        /// </summary>
        public Timer timer;
        /// <summary>
        /// Counts the ticks seen by OnTimerEvent. ShowNextLessonProgress is count / 100, so the
        /// countdown ends when count reaches 100.
        /// </summary>
        int count = 0;
        /// <summary>
        /// Raised with the isLessonDataLoaded flag once item data is in place. It fires from
        /// OnCourseContentResult, from the end of the next-lesson countdown and from the Continue
        /// command.
        /// </summary>
        public event LessonDataOnLoad lessonViewDataListener;
        /// <summary>
        /// Raised with true when a content request fails with RefreshTokenFailure.
        /// </summary>
        public event ShowLoginView ShowLoginViewOnTokenFailure;
        /// <summary>
        /// Raised with a bare Success status after each successful, non-empty content load.
        /// </summary>
        public event IsLessonAvailableUpdateListener IsLessonAvailableUpdate;
        /// <summary>
        /// Raised by ShowInlinePdfView with the path or URL to show as the only Result entry.
        /// </summary>
        public event IsShowPdfListener IsShowPdf;

        public ICommand DownloadCommand { get; set; }
        public Command FullScreenClicked { get; private set; }
        public Command ResizeCommand { get; private set; }
        public ICommand NextLessonContinueCommand { get; set; }
        public ICommand OpenPdfCommand { get; set; }
        public ICommand DownloadCourseCommand { get; set; }
        public Command CancelDownloadCommand { get; private set; }
        public Command RetryDownloadCommand { get; private set; }
        public Command ClearSuccessMsgCommand { get; private set; }

        /// <summary>
        /// Not assigned by the course-page constructor; GetCourseInfo and the downloads constructor
        /// set it. Download_clicked and OnViewDisappear fetch their own instance from the
        /// abstraction layer instead.
        /// </summary>
        private IClientConfigurationManager IClientConfigurationManager { get; set; }
        /// <summary>
        /// The item whose lesson is shown in the download strip and opened by OpenPdf_Clicked;
        /// UpdateLayout sets it. Its Id is copied onto LessonData.Id before manager calls, because
        /// the download and open callbacks compare event Ids with that value.
        /// </summary>
        public CourseItem CourseItem { get; set; }
        public ICommand DeleteCommand { get; set; }

        public string MaximizeIconSource
        {
            get
            {
                return maximizeIconSource;
            }
            set
            {
                maximizeIconSource = value;
                RaisePropertyChanged("MaximizeIconSource");
            }
        }

        public bool LearningFlowType
        {
            get
            {
                return learningFlowType;
            }
            set
            {
                learningFlowType = value;
                RaisePropertyChanged("LearningFlowType");
            }
        }

        public int LastDispIndex
        {
            get
            {
                return lastDispIndex;
            }
            set
            {
                lastDispIndex = value;
                RaisePropertyChanged("LastDispIndex");
            }
        }

        public string SwipeUpIconSource
        {
            get
            {
                return swipeUpIconSource;
            }
            set
            {
                swipeUpIconSource = value;
                RaisePropertyChanged("SwipeUpIconSource");
            }
        }

        public bool ShowMaximizeButton
        {
            get
            {
                return showMaximizeButton;
            }
            set
            {
                showMaximizeButton = value;
                RaisePropertyChanged("ShowMaximizeButton");
            }
        }

        public bool ShowSwipeUpButton
        {
            get
            {
                return showSwipeUpButton;
            }
            set
            {
                showSwipeUpButton = value;
                RaisePropertyChanged("ShowSwipeUpButton");
            }
        }

        /// <summary>
        /// Lessons and quizzes in display order. LastDispIndex and the next-lesson timer refer to
        /// positions in this list.
        /// </summary>
        public ObservableCollectionExtended<CourseItem> CombinedItems { get; set; }

        /// <summary>
        /// Sets up the course page: it stores the view, navigation and course, wires the commands
        /// and starts in the loading state. Content is not requested here; GetCourseInfo does that
        /// and also assigns the manager, so it has to run before other manager calls.
        /// </summary>
        public LessonsViewModel(LessonsView lessonsView, INavigation navigation, Course courseObj, CourseItem courseItem = null)
        {
            MaximizeIconSource = "resource://ValdaRen.Images.maximize_icon.svg";
            Navigation = navigation;
            LessonsViewInstance = lessonsView;
            SwipeUpIconSource = "resource://ValdaRen.Images.swipe_up_icon.svg";
            IsDownloadingLoader = false;
            IsEnabled = true;
            ErrorMessageVisible = false;
            SelectedCourse = courseObj;
            currentCourseItem = courseItem;
            CombinedItems = new ObservableCollectionExtended<CourseItem>();
            LastDispIndex = -1;
            LearningFlowType = false;
            FullScreenClicked = new Command(() => { Full_Screen_clicked(); });
            ResizeCommand = new Command(() => { Resize_Screen_clicked(); });
            DownloadCommand = new Command<object>(Download_clicked);
            OpenPdfCommand = new Command(() => { OpenPdf_Clicked(); });
            NextLessonContinueCommand = new Command(() => { NextLessonContinueClicked(); });
            DownloadCourseCommand = new Command(() => { DownloadCourseClicked(); });
            CancelDownloadCommand = new Command(() => { CancelCourseDownloadClicked(); });
            RetryDownloadCommand = new Command(() => { RetryCourseDownloadClicked(); });
            ClearSuccessMsgCommand = new Command(() => { ClearSuccessSnackbarClicked(); });
            SetLayoutParams();
            // IsLoading is set after ErrorMessageVisible, and both setters rerun
            // HandleDownloadStackVisibilty. The download and pdf stacks therefore stay hidden
            // until OnCourseContentResult clears IsLoading.
            IsLoading = true;
            ShowDownloadSnackbar = false;
            ShowErrorSnackbar = false;
            ShowSuccessSnackbar = false;
            ShowCommentStack = !DeploymentConstants.IsCommentDisabled;
            NoInternetImageHeight = Device.Idiom == TargetIdiom.Phone ? 100 : 200;
        }

        public bool ShowLessonsList
        {
            get
            {
                return showLessonsList;
            }
            set
            {
                showLessonsList = value;
                RaisePropertyChanged("ShowLessonsList");
            }
        }

        public int NoInternetImageHeight
        {
            get
            {
                return noInternetImageHeight;
            }
            set
            {
                noInternetImageHeight = value;
                RaisePropertyChanged("NoInternetImageHeight");
            }
        }

        /// <summary>
        /// Expands the top view. The list and maximize button are hidden, the swipe-up button is
        /// shown, and the height is recomputed with the full width and DeviceHeight minus 60 as the
        /// ratio segments; on an 800-unit tall device the second segment is 740. The side margin
        /// output is discarded, so LeftTopMargin keeps its last value.
        /// </summary>
        private void Full_Screen_clicked()
        {
            ShowLessonsList = false;
            ShowMaximizeButton = false;
            ShowSwipeUpButton = true;
            double height = DeviceHeight - 60;
            double screenHeight = UtilityHelper.CalculateHeightAsPerAspectRatio(DeviceWidth, DeviceHeight, DeviceWidth, height, out double sideMargin);
            FirstRowHeight = new GridLength(screenHeight);
        }

        /// <summary>
        /// Undoes Full_Screen_clicked. It restores the list and maximize button and recomputes the
        /// row height from the player width and height segments, as SetLayoutParams does. In
        /// landscape the call changes nothing.
        /// </summary>
        private void Resize_Screen_clicked()
        {
            // For Unlock all lesson , windows should not resize.
            if (!IsLandscapeMode)
            {
                ShowLessonsList = true;
                ShowMaximizeButton = true;
                ShowSwipeUpButton = false;
                double screenHeight = UtilityHelper.CalculateHeightAsPerAspectRatio(DeviceWidth, DeviceHeight, StringConstants.AzureMediaPlayerWidthSegment, StringConstants.AzureMediaPlayerHeightSegment, out double sideMargin);
                FirstRowHeight = new GridLength(screenHeight);
            }
        }

        /// <summary>
        /// Sets up the downloads list. Given an item, the list holds just that item and no request
        /// is made; without one, all downloaded items are requested and arrive in
        /// OnCourseContentResult. The course-download, cancel, retry and next-lesson commands are
        /// not created here.
        /// </summary>
        public LessonsViewModel(CourseItem courseItem = null)
        {
            MaximizeIconSource = "resource://ValdaRen.Images.maximize_icon.svg";
            SwipeUpIconSource = "resource://ValdaRen.Images.swipe_up_icon.svg";
            CombinedItems = new ObservableCollectionExtended<CourseItem>();
            IsLoading = true;
            downloadView = true;
            ShowDownloadSnackbar = false;
            ShowErrorSnackbar = false;

            OpenPdfCommand = new Command(() => { OpenPdf_Clicked(); });
            FullScreenClicked = new Command(() => { Full_Screen_clicked(); });
            ResizeCommand = new Command(() => { Resize_Screen_clicked(); });
            DeleteCommand = new Command(DeleteLessonClicked);
            IClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            ShowCommentStack = !DeploymentConstants.IsCommentDisabled;
            if (courseItem != null)
            {
                CombinedItems.Add(courseItem);
                ShowLessonsList = true;
                // Marking the data as loaded means the first lessonViewDataListener call passes
                // true.
                isLessonDataLoaded = true;
            }
            else
                IClientConfigurationManager.GetAllDownloadedCourseItems(OnCourseContentResult);
            SetLayoutParams();
            NoInternetImageHeight = Device.Idiom == TargetIdiom.Phone ? 100 : 200;
            // LessonsViewInstance is never set by this constructor. The downloads branch of
            // ShowCourseDownloadView calls it through ?., so no toolbar call is made from here.
            ShowCourseDownloadView();
        }

        /// <summary>
        /// The command parameter is the CourseItem to remove. The confirmation runs on the main
        /// thread, only a Yes answer deletes, and DeleteDownloadedLesson then reloads the list on
        /// success.
        /// </summary>
        private void DeleteLessonClicked(object sender)
        {
            var courseItem = (CourseItem)sender;
            Device.BeginInvokeOnMainThread(async () =>
            {
                //Display pop - up for deleting lessons
                var confirm = await Application.Current.MainPage.DisplayAlert(
                              courseItem.Title,
                              AppResource.DeleteDownloadLessonAlertMessage,
                              AppResource.YesTitle,
                              AppResource.NoTitle);
                if (confirm)
                    DeleteDownloadedLesson(courseItem.LessonData);
            });
        }

        /// <summary>
        /// Assigns the manager, so it must run before other manager calls on the course page. A
        /// course with a blank Name is first replaced by the manager's details for the same Id; the
        /// content result then arrives later in OnCourseContentResult.
        /// </summary>
        public void GetCourseInfo()
        {
            IClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            if (string.IsNullOrWhiteSpace(SelectedCourse.Name))
            {
                SelectedCourse = IClientConfigurationManager.GetCourseDetails(SelectedCourse.Id);
            }
            IClientConfigurationManager.GetCourseContentFromService(SelectedCourse, OnCourseContentResult);
        }

        /// <summary>
        /// Requests content for the current course again. The loading indicator is raised only when
        /// the list is empty, so a refresh keeps existing items visible. When this runs on the main
        /// thread, setting IsLoading after the request still happens first, because
        /// OnCourseContentResult posts its work to the main thread.
        /// </summary>
        public void GetCourseContentFromService()
        {
            IClientConfigurationManager.GetCourseContentFromService(SelectedCourse, OnCourseContentResult);
            if (CombinedItems.Count == 0)
                IsLoading = true;
        }

        /// <summary>
        /// Updates IsLockedProperty of the lesson and quiz based on completion percentage of lessons
        /// and learning mode of the course
        /// In learning mode all lessons are available , i.e., unlocked in non - learning mode
        /// only items till last visited index is available
        /// </summary>
        public void UpdateIsLockedProperty()
        {
            // Stays -1 when no item is below 100, which later becomes LastDispIndex int.MaxValue.
            int lastVisitedIndex = -1;
            var isPreviousLessonsCompleted = false;
            foreach (var item in CombinedItems)
            {
                // A "quiz" in this locking pass is an item of the Quiz type whose QuizType is
                // Exam; every other item, including quizzes of other QuizTypes, counts as a lesson for
                // the completion scan.
                var isQuiz = item.ItemType == Convert.ToInt32(EnumHelper.CourseItemType.Quiz) && item.QuizData.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam);
                // The flag turns true at the first item that is not at 100 and is not such a quiz.
                // Outside learning flow the loop runs on, so each Exam quiz is locked only when
                // some item before it is incomplete. Example: [L1 100, L2 50, Q, L3 0] locks Q;
                // with [L1 100, Q, L2 50] Q stays unlocked.
                if (item.CompletionPercentage != 100 && !isQuiz)
                {
                    isPreviousLessonsCompleted = true;
                    if (LearningFlowType)
                        break;
                }
                if (isQuiz)
                    item.IsLockedItem = isPreviousLessonsCompleted;
            }
            // Outside learning flow, only Exam quiz locks change here; lesson locks and colours
            // keep their current values. In learning flow the first loop breaks at the first
            // incomplete non-Exam item, so the flag is true whenever any such item exists,
            // wherever it sits. The pass below then reapplies that flag to every Exam quiz.
            if (LearningFlowType)
            {
                // The first item below 100 sets the index, and Exam quizzes count here too.
                // Example: [L1 100, Q 0, L2 0] gives LastDispIndex 1, so L2 at index 2 is locked,
                // and Q is locked because L2 is incomplete.
                foreach (var item in CombinedItems)
                {
                    var index = CombinedItems.IndexOf(item);
                    if (item.CompletionPercentage != 100)
                    {
                        lastVisitedIndex = index;
                        break;
                    }
                }
                if (lastVisitedIndex == -1)
                    LastDispIndex = int.MaxValue;
                else
                    LastDispIndex = lastVisitedIndex;
                foreach (var item in CombinedItems)
                {
                    var isQuiz = item.ItemType == Convert.ToInt32(EnumHelper.CourseItemType.Quiz) && item.QuizData.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam);
                    var index = CombinedItems.IndexOf(item);
                    // Non-Exam items are locked only when their index is past LastDispIndex, so
                    // the first incomplete item itself stays open.
                    item.IsLockedItem = !isQuiz ? (LearningFlowType ? (index > LastDispIndex) : false) : isPreviousLessonsCompleted;
                    //In learning mode - display lesson, which has no score, with green color.
                    //In learning mode quiz with no score are displayed in grey color.
                    //In learning mode quiz with score are displayed with green color.
                    //In learning mode items with score are displayed green in color.
                    item.QuizSelectionColor = UpdateQuizSelectionColor(item, index);
                }
            }
        }

        /// <summary>
        /// Handles every content request, both course content and downloaded items. The body is
        /// posted to the main thread because it changes bound properties and CombinedItems. It
        /// clears IsLoading first and then branches into four cases: items present, success with no
        /// items, refresh-token failure and any other failure.
        /// </summary>
        public void OnCourseContentResult(object sender, ViewEventArgs<CourseItem> viewEventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;
                if (viewEventArgs.Status == EnumHelper.Status.Success)
                {
                    ShowLessonsList = true;
                    if (viewEventArgs.Result != null && viewEventArgs.Result.Count > 0)
                    {
                        if (downloadView)
                            EmptyDownloadedCourseItems = false;
                        // ModelUtil.PrepareCourseItemList puts the result into CombinedItems, and
                        // every lock and colour pass below reads the list it leaves.
                        ModelUtil.PrepareCourseItemList(CombinedItems, viewEventArgs.Result);

                        // Unlike UpdateIsLockedProperty, this flag is computed over the whole list
                        // before any lock is set. An Exam quiz therefore stays locked while any
                        // other item anywhere in the course is below 100, even one placed after
                        // the quiz.
                        var isPreviousLessonsCompleted = false;
                        foreach (var item in CombinedItems)
                        {
                            var isQuiz = item.ItemType == Convert.ToInt32(EnumHelper.CourseItemType.Quiz) && item.QuizData.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam);
                            if (item.CompletionPercentage != 100 && !isQuiz)
                            {
                                isPreviousLessonsCompleted = true;
                                break;
                            }
                        }

                        // LearningFlowType is assigned before the colour loop below because
                        // UpdateQuizSelectionColor reads its backing field.
                        if (viewEventArgs.LearningFlowType)
                        {
                            LearningFlowType = true;
                            LastDispIndex = -1;
                            foreach (var item in CombinedItems)
                            {
                                var index = CombinedItems.IndexOf(item);
                                if (item.CompletionPercentage != 100)
                                {
                                    // LastDispIndex is reset above and set here to the first
                                    // incomplete index. The -1 test below turns "nothing
                                    // incomplete" into int.MaxValue.
                                    LastDispIndex = index;
                                    break;
                                }
                            }
                            if (LastDispIndex == -1)
                                LastDispIndex = int.MaxValue;
                        }
                        foreach (var item in CombinedItems)
                        {
                            var index = CombinedItems.IndexOf(item);
                            var isQuiz = item.ItemType == Convert.ToInt32(EnumHelper.CourseItemType.Quiz) && item.QuizData.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam);
                            // Outside learning flow, lessons are always unlocked and only Exam
                            // quizzes can be locked. In learning flow, lessons past the first
                            // incomplete item are locked.
                            item.IsLockedItem = !isQuiz ? (viewEventArgs.LearningFlowType ? (index > LastDispIndex) : false) : isPreviousLessonsCompleted;
                            //In learning mode - display lesson, which has no score, with green color.
                            //In learning mode quiz with no score are displayed in grey color.
                            //In learning mode quiz with score are displayed with green color.
                            //In learning mode items with score are displayed green in color.
                            item.QuizSelectionColor = UpdateQuizSelectionColor(item, index);
                        }
                        // Clearing the error also reruns HandleDownloadStackVisibilty. With
                        // IsLoading already false, the download stack reappears unless the page is
                        // in landscape.
                        ErrorMessageVisible = false;
                        UpdateCertificateStatus();

                        // The listener gets the flag's previous value: false on the first
                        // successful load and true on later ones.
                        if (lessonViewDataListener != null)
                        {
                            lessonViewDataListener?.Invoke(this, isLessonDataLoaded);
                            isLessonDataLoaded = true;
                        }
                        // Both run after locks and completion are final, so the toolbar and the
                        // availability listeners see the finished list.
                        ShowCourseDownloadView();
                        UpdateLessonAvailableStatus();
                    }
                    else
                    {
                        // An empty result is not treated as a failure. The list stays shown, an
                        // error says no lessons were found, and on the downloads page
                        // EmptyDownloadedCourseItems is raised. CombinedItems keeps its previous
                        // contents.
                        if (downloadView)
                            EmptyDownloadedCourseItems = true;
                        ErrorMessageVisible = true;
                        ErrorMessage = AppResource.LessonsNotFound;
                    }
                }
                else
                {
                    // On refresh-token failure the login view is requested and the error area is
                    // shown with empty text. Any other failure shows the error text from the
                    // result.
                    if (viewEventArgs.Status == EnumHelper.Status.RefreshTokenFailure)
                    {
                        if (ShowLoginViewOnTokenFailure != null)
                            ShowLoginViewOnTokenFailure(this, true);
                        ErrorMessageVisible = true;
                        ErrorMessage = string.Empty;
                    }
                    else
                    {
                        ErrorMessageVisible = true;
                        ErrorMessage = viewEventArgs.ErrorText;
                    }
                }
            });
        }

        /// <summary>
        /// Example: with LastDispIndex 2, a Practice quiz at index 3 gets QuizLockedColor and one
        /// at index 2 gets the label colour. After a fully completed course LastDispIndex is
        /// int.MaxValue, so no quiz gets the locked colour. Colours are looked up by resource key
        /// through UtilityHelper.GetColorFromKey.
        /// </summary>
        private Color UpdateQuizSelectionColor(CourseItem lessonItem, int index)
        {
            if (learningFlowType && lessonItem.ItemType == Convert.ToInt32(EnumHelper.CourseItemType.Quiz))
            {
                // ItemType is compared with CourseItemType.Quiz here. QuizType.Exam quizzes keep
                // the label color, and only other quiz types past LastDispIndex in learning flow
                // get the locked color.
                if (lessonItem.QuizData.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam))
                    return UtilityHelper.GetColorFromKey("QuizLabelBackgroundColor");
                else if (index > LastDispIndex)
                    return UtilityHelper.GetColorFromKey("QuizLockedColor");
            }
            return UtilityHelper.GetColorFromKey("QuizLabelBackgroundColor");
        }

        /// <summary>
        /// Computes the completed status of course. If exam is not passed, or lessons not completed
        /// the course is marked as not completed 
        /// </summary>
        private void UpdateCertificateStatus()
        {
            try
            {
                if (SelectedCourse != null && CombinedItems != null)
                {
                    // Only the first Exam quiz in the list is considered, and the ?. test skips
                    // items without QuizData.
                    CourseItem examData = CombinedItems.FirstOrDefault(ci => ci.QuizData?.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam));
                    // The count covers lessons plus quizzes of QuizType.Practice that are below
                    // 100. Quizzes of other QuizTypes, the exam among them, never hold completion back
                    // here. A Quiz item with no QuizData throws; the catch then leaves the
                    // previous values in place.
                    var lessonsCount = CombinedItems.Where(ci => (ci.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson)
                                                || (ci.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz) && ci.QuizData.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Practice))) && ci.CompletionPercentage < 100).Count();
                    // With an exam, completion needs zero counted items below 100 and a score at
                    // or above the pass percentage: Score 70 with PassPercentage 70 passes, and 69
                    // does not. Without an exam, only the count decides.
                    if (examData != null)
                    {
                        CourseCompleted = false;
                        if (lessonsCount == 0 && examData.QuizData.Score >= examData.QuizData.PassPercentage)
                            CourseCompleted = true;
                    }
                    else
                        CourseCompleted = lessonsCount == 0;
                    //Course Completion status only. Certificate property is obsolete as it is already available at course level
                    CertificateAvailable = SelectedCourse.CertificateAvailable != (int)EnumHelper.CertificateStatus.NotApplicable;
                    CertificateTileHeight = CertificateAvailable ? 80 : 0;
                }
            }
            catch (Exception)
            {
                //Doesn't require any action from VM
            }
        }

        /// <summary>
        /// This is to delete the temporary user images that will be stored during exam.This functionality
        /// is meant only for debugging purpose to delete the local user images in the device thats stored
        /// during the exam.
        /// </summary>
        internal void DeleteTempUserImagesForExam()
        {
            // Any exception from the manager call is swallowed, so the caller never learns whether
            // images were deleted.
            try
            {
                IClientConfigurationManager.DeleteTempUserImagesForExam();
            }
            catch (Exception)
            {
                //Doesn't require any action from VM
            }
        }

        /// <summary>
        /// Points the download strip at courseItem and sets its icon, text and progress from the
        /// lesson's isLocal state. The Download and OpenPdf commands are recreated on every call.
        /// </summary>
        internal void UpdateLayout(CourseItem courseItem)
        {
            CourseItem = courseItem;
            var lesson = courseItem.LessonData;
            lesson.Id = courseItem.Id;
            if (lesson.isLocal == Convert.ToInt32(EnumHelper.LessonStatus.Local))
            {
                DownloadImgSource = "resource://ValdaRen.Images.green_tick.svg";
                DownloadStatusText = AppResource.Downloaded;
                ShowProgress = false;
                IsDownloadingLoader = false;
            }
            else if (lesson.isLocal == Convert.ToInt32(EnumHelper.LessonStatus.Downloading))
            {
                // Downloading counts as active only if the manager still reports a download for
                // this Id. In that case this view model registers for the completion and progress
                // events so the strip keeps updating.
                if (IClientConfigurationManager.IsLessonDownloading(lesson.Id))
                {
                    DownloadStatusText = AppResource.Downloading;
                    ShowProgress = true;
                    IsEnabled = true;
                    IsDownloadingLoader = false;
                    IClientConfigurationManager.RegisterDownloadListener(DownloadLesson);
                    IClientConfigurationManager.RegisterDownloadProgressListener(DownloadProgressListener);

                }
                else
                {
                    // A Downloading state with no active download is rolled back: the lesson is
                    // saved as Online and its downloaded data deleted, and the delete result is
                    // ignored.
                    DownloadImgSource = "resource://ValdaRen.Images.download.svg";
                    DownloadStatusText = AppResource.DownloadString;
                    ShowProgress = false;
                    IsDownloadingLoader = false;
                    IsEnabled = true;
                    lesson.isLocal = Convert.ToInt32(EnumHelper.LessonStatus.Online);
                    var lessons = new List<Lesson> { lesson };
                    IClientConfigurationManager.SetLessonDetails(lessons, lesson.Id);
                    IClientConfigurationManager.DeleteDownloadedLesson(lesson, (sender, e) => { });
                }
            }
            else
            {
                // Online and any other state show the download icon with the button enabled.
                DownloadImgSource = "resource://ValdaRen.Images.download.svg";
                DownloadStatusText = AppResource.DownloadString;
                ShowProgress = false;
                IsDownloadingLoader = false;
                IsEnabled = true;
            }

            LessonName = lesson.Name;
            DownloadCommand = new Command<object>(Download_clicked);
            OpenPdfCommand = new Command(() => { OpenPdf_Clicked(); });

        }

        /// <summary>
        /// The event carries only a Success status and no Result.
        /// </summary>
        private void UpdateLessonAvailableStatus()
        {
            if (IsLessonAvailableUpdate != null)
            {
                var viewEventArgs = new ViewEventArgs<string>
                {
                    Status = EnumHelper.Status.Success
                };
                IsLessonAvailableUpdate?.Invoke(this, viewEventArgs);
            }
        }


        public bool CertificateAvailable
        {
            get { return certificateAvailable; }
            set
            {
                certificateAvailable = value;
                RaisePropertyChanged(nameof(CertificateAvailable));
            }
        }

        public int CertificateTileHeight
        {
            get { return certificateTileHeight; }
            set
            {
                certificateTileHeight = value;
                RaisePropertyChanged(nameof(CertificateTileHeight));
            }
        }

        public bool CourseCompleted
        {
            get { return courseCompleted; }
            set
            {
                courseCompleted = value;
                RaisePropertyChanged(nameof(CourseCompleted));
            }
        }

        public string LessonName
        {
            get
            {
                return lessonName;
            }
            set
            {
                lessonName = value;
                RaisePropertyChanged("LessonName");
            }
        }

        /// <summary>
        /// DownloadButtonName and DownloadButtonHelpText are derived from this path, so their
        /// change notices are raised here too.
        /// </summary>
        public string DownloadImgSource
        {
            get { return downloadImgSource; }
            set
            {
                downloadImgSource = value;
                RaisePropertyChanged("DownloadImgSource");
                RaisePropertyChanged("DownloadButtonName");
                RaisePropertyChanged("DownloadButtonHelpText");
            }
        }

        /// <summary>
        /// Compares against the exact green-tick resource path. Any assignment of the downloaded
        /// icon must use the same string, or the accessible name will not switch.
        /// </summary>
        public string DownloadButtonName
        {
            get
            {
                return DownloadImgSource == "resource://ValdaRen.Images.green_tick.svg" ? AccessibilityResource.LessonDownloadedName : AccessibilityResource.DownloadName;
            }
        }

        /// <summary>
        /// A downloaded lesson gets no tap hint; any other icon gets the double-tap help text.
        /// </summary>
        public string DownloadButtonHelpText
        {
            get
            {
                return DownloadImgSource == "resource://ValdaRen.Images.green_tick.svg" ? string.Empty : AccessibilityResource.DoubleTapToActivateHelpText;
            }
        }

        /// <summary>
        /// Every change reruns HandleDownloadStackVisibilty, so loading always hides the download
        /// and pdf stacks.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                isLoading = value;
                RaisePropertyChanged("IsLoading");
                HandleDownloadStackVisibilty();
            }
        }

        public bool InLineErrorMessageVisible
        {
            get
            {
                return inLineErrorMessageVisible;
            }
            set
            {
                inLineErrorMessageVisible = value;
                RaisePropertyChanged("InLineErrorMessageVisible");
            }
        }

        public bool LockedItemErrorMessage
        {
            get
            {
                return lockedItemErrorMessage;
            }
            set
            {
                lockedItemErrorMessage = value;
                RaisePropertyChanged("LockedItemErrorMessage");
            }
        }

        public bool ViewLessonVisible
        {
            get
            {
                return viewLessonVisible;
            }
            set
            {
                viewLessonVisible = value;
                RaisePropertyChanged("ViewLessonVisible");
            }
        }

        /// <summary>
        /// Like IsLoading, an error hides both stacks through HandleDownloadStackVisibilty.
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
                RaisePropertyChanged("ErrorMessageVisible");
                HandleDownloadStackVisibilty();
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
                RaisePropertyChanged("ErrorMessage");
            }
        }

        public string DownloadStatusText
        {
            get { return downloadStatusText; }
            set
            {
                downloadStatusText = value;
                RaisePropertyChanged("DownloadStatusText");
            }
        }

        public Thickness LeftMargin => new Thickness(0, 20, 10, 20);

        public Thickness LeftTopMargin
        {
            get { return leftTopMargin; }
            set { leftTopMargin = value; RaisePropertyChanged(nameof(LeftTopMargin)); }
        }

        /// <summary>
        /// Recomputed from three flags each time any of them changes. The download stack needs
        /// portrait, no error and no loading, while the pdf stack ignores orientation. Example: in
        /// landscape with data loaded and no error, the pdf stack shows and the download stack
        /// stays hidden.
        /// </summary>
        private void HandleDownloadStackVisibilty()
        {
            if (IsLandscapeMode || ErrorMessageVisible || IsLoading)
                ShowDownloadStack = false;
            else
                ShowDownloadStack = true;
            if (ErrorMessageVisible || IsLoading)
                ShowPdfWebViewStack = false;
            else
                ShowPdfWebViewStack = true;
        }

        /// <summary>
        /// Marks the current lesson as Downloading before a download starts. The strip shows
        /// progress, the Id is added to the manager's downloading cache and the state is saved
        /// through SetLessonDetails. A lesson already Local is left alone. ResetActiveBarIndicator
        /// undoes each of these steps.
        /// </summary>
        public void ShowActiveBarIndicator()
        {
            var lesson = CourseItem.LessonData;
            lesson.Id = CourseItem.Id;
            if (lesson.isLocal != Convert.ToInt32(EnumHelper.LessonStatus.Local))
            {
                DownloadStatusText = AppResource.Downloading;
                ShowProgress = true;
                lesson.isLocal = Convert.ToInt32(EnumHelper.LessonStatus.Downloading);
                CourseItem.LessonData.isLocal = Convert.ToInt32(EnumHelper.LessonStatus.Downloading);
                IClientConfigurationManager.AddToDownloadingCache(lesson.Id);
                var lessons = new List<Lesson> { lesson };
                IClientConfigurationManager.SetLessonDetails(lessons, lesson.Id);
            }
        }

        /// <summary>
        /// Rolls the lesson back to Online, removes the downloading cache entry and saves the
        /// state; it is called when a download or open request fails. The button is re-enabled even
        /// for a Local lesson, whose state is otherwise left untouched.
        /// </summary>
        public void ResetActiveBarIndicator()
        {
            IsEnabled = true;
            var lesson = CourseItem.LessonData;
            lesson.Id = CourseItem.Id;
            if (lesson.isLocal != Convert.ToInt32(EnumHelper.LessonStatus.Local))
            {
                DownloadImgSource = "resource://ValdaRen.Images.download.svg";
                DownloadStatusText = AppResource.DownloadString;
                ShowProgress = false;
                lesson.isLocal = Convert.ToInt32(EnumHelper.LessonStatus.Online);
                IClientConfigurationManager.RemoveFromDownloadingCache(lesson.Id);
                var lessons = new List<Lesson> { lesson };
                IClientConfigurationManager.SetLessonDetails(lessons, lesson.Id);
            }
        }

        /// <summary>
        /// Completion callback for lesson downloads, posted to the main thread. Events for another
        /// lesson are not acted on, and both listeners are registered again. A null LocalFilePath
        /// means the download failed, and the alert text is chosen by the event's StatusCode.
        /// </summary>
        public void DownloadLesson(object sender, ViewerEventArgs viewerEventArgs)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var lesson = CourseItem.LessonData;
                    lesson.Id = CourseItem.Id;
                    if (viewerEventArgs.Id != lesson.Id)
                    {
                        IClientConfigurationManager.RegisterDownloadListener(DownloadLesson);
                        IClientConfigurationManager.RegisterDownloadProgressListener(DownloadProgressListener);
                    }
                    else
                    {
                        IsDownloadingLoader = false;
                        ShowProgress = false;
                        var localPath = viewerEventArgs.LocalFilePath;
                        var textTracksLocalPath = viewerEventArgs.TextTracksLocalFilepath;
                        if (localPath == null)
                        {
                            DownloadImgSource = "resource://ValdaRen.Images.download.svg";
                            DownloadStatusText = AppResource.DownloadString;
                            IsEnabled = true;
                            await UtilityHelper.ShowErrorAlert(AppResource.DownloadFailedTitle,
                                ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.DownloadLesson,
                                    (ErrorHelper.StatusCodes)viewerEventArgs.StatusCode), AppResource.OKTitle);
                        }
                        else
                        {
                            // On success the lesson is marked Local with its file and text-track
                            // paths, written back into the matching list entry, and the course
                            // download toolbar is recomputed.
                            DownloadImgSource = "resource://ValdaRen.Images.green_tick.svg";
                            DownloadStatusText = AppResource.Downloaded;
                            lesson.isLocal = Convert.ToInt32(EnumHelper.LessonStatus.Local);
                            lesson.LocalPath = localPath;
                            lesson.TextTracksLocal = textTracksLocalPath;
                            CombinedItems.FirstOrDefault(x => { return x.Id == CourseItem.Id; }).LessonData = lesson;
                            ShowCourseDownloadView();
                            // With accessibility on, focus returns to the tapped download image
                            // after a 500 ms pause.
                            if (Xamarin.Forms.DependencyService.Get<ICheckAccessibility>().IsAccessibilityEnabled())
                            {
                                if (downloadButton != null)
                                {
                                    await Task.Delay(500);
                                    UtilityHelper.SetAccessibilityFocusToControl(downloadButton);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException("Error in LessonsViewModel.DownloadLesson", ex);
                }
            });
        }

        /// <summary>
        /// Starts a lesson download from the strip. Storage permission is checked first, and a
        /// refusal ends the tap silently. ShowActiveBarIndicator runs before DownloadLesson so the
        /// Downloading state is in place before the manager reports anything. A false return undoes
        /// that, removes both listeners and shows a Data_Fetch_Error alert.
        /// </summary>
        private async void Download_clicked(object sender)
        {
            // Acts only when isLocal equals LessonStatus.Online; any other state ignores the tap.
            if (CourseItem.LessonData.isLocal == Convert.ToInt32(EnumHelper.LessonStatus.Online))
            {
                downloadButton = sender as SvgCachedImage;
                var lesson = CourseItem.LessonData;
                lesson.Id = CourseItem.Id;
                if (await PermissionsUtil.CheckPermissionAsync(Permission.Storage))
                {
                    ShowActiveBarIndicator();
                    // This local manager hides the property of the same name for the rest of the
                    // block.
                    var IClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
                    if (!IClientConfigurationManager.DownloadLesson(lesson, CourseItem.CourseId, CourseItem.Title, DownloadLesson, DownloadProgressListener))
                    {
                        ResetActiveBarIndicator();
                        IClientConfigurationManager.UnregisterDownloadListener(DownloadLesson);
                        IClientConfigurationManager.UnregisterDownloadProgressListener(DownloadProgressListener);
                        await UtilityHelper.ShowErrorAlert(AppResource.DownloadFailedTitle,
                            ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.DownloadLesson,
                                ErrorHelper.StatusCodes.Data_Fetch_Error),
                            AppResource.OKTitle);
                    }
                }
            }
        }

        /// <summary>
        /// Skips the rest of the countdown: the loader is hidden, the timer is stopped and the
        /// listener is notified at once. Unlike the end of the countdown in OnTimerEvent, item
        /// highlights are not changed here.
        /// </summary>
        private void NextLessonContinueClicked()
        {
            ShowingNextLessonLoader = false;
            StopTimer();
            InvokeLessonData();
        }

        /// <summary>
        /// Progress arrives as 0 to 100 and is stored as 0 to 1, so 45 becomes 0.45. The bar hides
        /// at 1 or above. Null senders or arguments and events for other lessons are ignored.
        /// </summary>
        private void DownloadProgressListener(object sender, ViewerEventArgs eventArgs)
        {
            if (sender != null && eventArgs != null)
            {
                var id = eventArgs.Id;
                var progress = eventArgs.Progress;
                if (id == CourseItem.Id)
                {
                    double progressInDouble = Convert.ToDouble(progress) / 100;
                    DownloadProgress = progressInDouble;
                    ShowProgress = !(progressInDouble >= 1);
                }
            }

        }

        public bool ShowProgress
        {
            get
            {
                return showProgress;
            }
            set
            {
                showProgress = value;
                RaisePropertyChanged("ShowProgress");
            }
        }

        public double DownloadProgress
        {
            get { return downloadProgress; }
            set
            {
                downloadProgress = value;
                RaisePropertyChanged("DownloadProgress");
            }
        }

        public double CourseDownloadProgress
        {
            get { return courseDownloadProgress; }
            set
            {
                courseDownloadProgress = value;
                RaisePropertyChanged("CourseDownloadProgress");
            }
        }

        public double ShowNextLessonProgress
        {
            get { return nextLessonProgress; }
            set
            {
                nextLessonProgress = value;
                RaisePropertyChanged("ShowNextLessonProgress");
            }
        }

        /// <summary>
        /// Callback from OpenLesson, run on the main thread. The URL is the event's local file when
        /// present, otherwise the online content URL if the device is connected. With neither, it
        /// stays null and an OpenFailed alert is shown.
        /// </summary>
        public void OpenPdf(object sender, ViewerEventArgs viewerEventArgs)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                IsDownloadingLoader = false;
                var lesson = CourseItem.LessonData;
                lesson.Id = CourseItem.Id;

                // According to behavior defined in iterative changes in case file is downloaded but error occurs in opening file
                // Call the viewerEventArgs.LocalFilePath if it is not null
                // Otherwise chek for lesson.localPath and check if connectivity is established.
                // In case u get localFilePath from viewerEventArgs - We need to check the lesson ID along with this check to ensure 
                // the call for open Lesson is coming from current lesson and files are appended from correct lesson
                string lessonUrl = null;
                if (viewerEventArgs.LocalFilePath != null)
                {
                    lessonUrl = viewerEventArgs.LocalFilePath;
                }
                else if (CrossConnectivity.Current.IsConnected)
                {
                    lessonUrl = lesson.LessonContentUrl;
                }
                // The lesson check comes after the URL choice but before any other UI change. An
                // event for another lesson therefore only clears the loader.
                if (viewerEventArgs.Id != lesson.Id)
                    return;

                if (lessonUrl == null)
                {
                    ShowProgress = false;
                    DownloadImgSource = "resource://ValdaRen.Images.download.svg";
                    DownloadStatusText = AppResource.DownloadString;
                    IsEnabled = true;
                    await UtilityHelper.ShowErrorAlert(AppResource.OpenFailed,
                        ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.DownloadLesson,
                            (ErrorHelper.StatusCodes)viewerEventArgs.StatusCode), AppResource.OKTitle);
                }
                else
                {
                    //If already on local path change the UI here
                    if (!viewerEventArgs.IsLocal)
                    {
                        ShowProgress = false;
                        IsEnabled = true;
                        DownloadStatusText = AppResource.DownloadString;
                        DownloadImgSource = "resource://ValdaRen.Images.download.svg";
                    }

                    // The extension is the text after the last dot of LessonName, or of the
                    // content URL when LessonName is null: "unit1.epub" gives "epub". With no dot,
                    // LastIndexOf returns -1 and the whole name is used.
                    var filename = UtilityHelper.GetFilename((lesson.LessonName ?? lesson.LessonContentUrl));
                    var fileExtension = filename.Substring(filename.LastIndexOf(".") + 1);
                    // Only Android and UWP are handled. On any other platform the file is not
                    // opened and completion is not recorded.
                    switch (Xamarin.Forms.Device.RuntimePlatform)
                    {
                        case Device.Android:
                            if (fileExtension != null)
                            {
                                // An epub goes to the device viewer, and the chosen URL is saved
                                // as the lesson's LocalPath first.
                                if (UtilityHelper.GetFileTypeForLesson(fileExtension) == EnumHelper.FileType.epub)
                                {
                                    lesson.LocalPath = lessonUrl;
                                    ShowDefaultView(lesson.LocalPath, viewerEventArgs.FileType, lesson.Id);
                                }
                                else if (!string.IsNullOrWhiteSpace(lesson.LocalPath))
                                {
                                    // A stored local pdf is shown inline, while any other stored
                                    // type goes to the device viewer. With no stored path, the
                                    // inline view gets the online content URL. The stored file's
                                    // own type decides: a document may be downloaded as its PDF.
                                    if (UtilityHelper.GetFileTypeForLesson(lesson.LocalPath.Substring(lesson.LocalPath.LastIndexOf(".") + 1)) == EnumHelper.FileType.pdf)
                                        ShowInlinePdfView(lesson.LocalPath, lesson.Id);
                                    else
                                        ShowDefaultView(lesson.LocalPath, viewerEventArgs.FileType, lesson.Id);
                                }
                                else
                                    ShowInlinePdfView(lesson.LessonContentUrl, lesson.Id);
                            }
                            break;
                        // UWP always uses the device viewer with the stored LocalPath, whatever
                        // the file type.
                        case Device.UWP:
                            ShowDefaultView(lesson.LocalPath, viewerEventArgs.FileType, lesson.Id);
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// When no view listens to IsShowPdf, nothing happens, not even the completion update.
        /// </summary>
        private void ShowInlinePdfView(string localPath, int lessonId)
        {
            if (IsShowPdf != null)
            {
                var viewEventArgs = new ViewEventArgs<string>
                {
                    Status = EnumHelper.Status.Success,
                    Result = new ObservableCollection<string> { localPath }
                };
                IsShowPdf?.Invoke(this, viewEventArgs);
                // The completion update runs on the UI thread, since it changes bound properties.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await UpdateLessonCompletedStatus(lessonId);
                });
            }
        }

        /// <summary>
        /// Hands the file to the platform IOpenUrl service. Completion is recorded only when the
        /// service reports the file opened; otherwise an alert says no app can open it. Because it
        /// is async void, callers do not wait for it and its exceptions do not reach them.
        /// </summary>
        private async void ShowDefaultView(string localPath, string fileType, int lessonId)
        {
            var isFileOpened = await DependencyService.Get<IOpenUrl>().ViewFile(localPath, fileType);
            if (isFileOpened)
            {
                await UpdateLessonCompletedStatus(lessonId);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResource.ErrorTitle, AppResource.NoAppToOpenFileMsg, AppResource.OKTitle);
            }
        }

        /// <summary>
        /// Opens the current lesson, but does nothing without storage permission. OpenPdf is
        /// removed as a lesson player listener before OpenLesson is handed it again, and for an
        /// epub the viewer's temporary files are deleted first. IsDownloadingLoader stays on until
        /// OpenPdf clears it, or until OpenLesson returns false, which also resets the strip and
        /// removes the listener.
        /// </summary>
        public async void OpenPdf_Clicked()
        {

            if (await PermissionsUtil.CheckPermissionAsync(Permission.Storage))
            {
                try
                {
                    if (CourseItem != null && CourseItem.LessonData != null)
                    {
                        IClientConfigurationManager.UnregisterLessonPlayerListener(OpenPdf);
                        if (CourseItem.LessonData.FileType != null && UtilityHelper.GetFileTypeForLesson(CourseItem.LessonData.FileType) == EnumHelper.FileType.epub)
                            DependencyService.Get<IOpenUrl>().DeleteTempFiles();
                        IsDownloadingLoader = true;
                        var lesson = CourseItem.LessonData;
                        lesson.Id = CourseItem.Id;

                        if (!await IClientConfigurationManager.OpenLesson(lesson.Id, lesson.LessonContentUrl, CourseItem.CourseId, CourseItem.Title, OpenPdf))
                        {
                            IsDownloadingLoader = false;
                            ResetActiveBarIndicator();
                            IClientConfigurationManager.UnregisterLessonPlayerListener(OpenPdf);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException("Error in LessonsViewModel.OpenPdf_clicked", ex);
                }
            }

        }

        public void Retry(int courseId)
        {

        }

        /// <summary>
        /// Detaches the content, download and progress callbacks from the default client. The
        /// countdown timer and MessagingCenter subscriptions are not touched; StopTimer and
        /// UnSubscribeEvents handle those.
        /// </summary>
        public void OnViewDisappear()
        {
            IClientConfigurationManager _IClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            _IClientConfigurationManager.UnRegisterCourseItemListener(OnCourseContentResult);
            _IClientConfigurationManager.UnregisterDownloadListener(DownloadLesson);
            _IClientConfigurationManager.UnregisterDownloadProgressListener(DownloadProgressListener);
        }

        public CourseItem CourseContentSelectedItem
        {
            get
            {
                return courseContentSelectedItem;
            }
            set
            {
                courseContentSelectedItem = value;
                RaisePropertyChanged("CourseContentSelectedItem");
            }
        }

        public int SelectedItemType
        {
            get
            {
                return selectedItemType;
            }
            set
            {
                selectedItemType = value;
                RaisePropertyChanged("SelectedItemType");
            }
        }

        /// <summary>
        /// Navigation and LessonsViewInstance are set only by the course-page constructor; the
        /// downloads constructor leaves both null.
        /// </summary>
        public INavigation Navigation { get; private set; }

        public LessonsView LessonsViewInstance { get; private set; }

        public bool IsDownloadingLoader
        {
            get
            {
                return isDownloadingLoader;
            }
            set
            {
                isDownloadingLoader = value;
                RaisePropertyChanged("IsDownloadingLoader");
            }
        }

        /// <summary>
        /// Also reruns HandleDownloadStackVisibilty, since the download stack is hidden in
        /// landscape. Resize_Screen_clicked and ComputeMaximizeButtonVisibility read this flag as
        /// well.
        /// </summary>
        public bool IsLandscapeMode
        {
            get
            {
                return isLandscapeMode;
            }
            set
            {
                isLandscapeMode = value;
                RaisePropertyChanged("IsLandscapeMode");
                HandleDownloadStackVisibilty();
            }
        }

        public bool ShowDownloadStack
        {
            get
            {
                return _ShowDownloadStack;
            }
            set
            {
                _ShowDownloadStack = value;
                RaisePropertyChanged("ShowDownloadStack");
            }
        }

        public string LessonTitle
        {
            get
            {
                return _LessonTitle;
            }
            set
            {
                _LessonTitle = value;
                RaisePropertyChanged("LessonTitle");
            }
        }

        public bool ShowingNextLessonLoader
        {
            get
            {
                return showingNextLessonLoader;
            }
            set
            {
                showingNextLessonLoader = value;
                RaisePropertyChanged("ShowingNextLessonLoader");
            }
        }

        public string LessonNumberText
        {
            get
            {
                return lessonNumberText;
            }
            set
            {
                lessonNumberText = value;
                RaisePropertyChanged("LessonNumberText");
            }
        }

        public bool ShowExternalWebView
        {
            get
            {
                return _ShowExternalWebView;
            }
            set
            {
                _ShowExternalWebView = value;
                RaisePropertyChanged("ShowExternalWebView");
            }
        }

        public string SourceUrl
        {
            get
            {
                return _SourceUrl;
            }
            set
            {
                _SourceUrl = value;
                RaisePropertyChanged("SourceUrl");
            }
        }

        public bool ShowPdfWebViewStack
        {
            get
            {
                return _ShowPdfWebViewStack;
            }
            set
            {
                _ShowPdfWebViewStack = value;
                RaisePropertyChanged("ShowPdfWebViewStack");
            }
        }

        public Quiz SelectedQuiz
        {
            get
            {
                return _SelectedQuiz;
            }
            set
            {
                _SelectedQuiz = value;
                RaisePropertyChanged("SelectedQuiz");
            }
        }

        public GridLength FirstRowHeight
        {
            get
            {
                return firstRowHeight;
            }
            set
            {
                firstRowHeight = value;
                RaisePropertyChanged("FirstRowHeight");
            }
        }
        public int LessonsListRow
        {
            get
            {
                return lessonsListRow;
            }
            set
            {
                lessonsListRow = value;
                RaisePropertyChanged("LessonsListRow");
            }
        }

        public int SnackbarRow
        {
            get
            {
                return snackbarRow;
            }
            set
            {
                snackbarRow = value;
                RaisePropertyChanged("SnackbarRow");
            }
        }

        public int LessonsListColSpan
        {
            get
            {
                return lessonsListColSpan;
            }
            set
            {
                lessonsListColSpan = value;
                RaisePropertyChanged("LessonsListColSpan");

            }
        }


        public int LessonsListRowSpan
        {
            get
            {
                return lessonsListRowSpan;
            }
            set
            {
                lessonsListRowSpan = value;
                RaisePropertyChanged("LessonsListRowSpan");
            }
        }


        public int DownloadsLayoutColumn
        {
            get
            {
                return downloadsLayoutColumn;
            }
            set
            {
                downloadsLayoutColumn = value;
                RaisePropertyChanged("DownloadsLayoutColumn");
            }
        }

        public int DownloadsLayoutRow
        {
            get
            {
                return downloadsLayoutRow;
            }
            set
            {
                downloadsLayoutRow = value;
                RaisePropertyChanged("DownloadsLayoutRow");
            }
        }

        public int DownloadsLayoutColSpan
        {
            get
            {
                return downloadsLayoutColSpan;
            }
            set
            {
                downloadsLayoutColSpan = value;
                RaisePropertyChanged("DownloadsLayoutColSpan");
            }
        }

        public int TopViewColumn
        {
            get
            {
                return topViewColumn;
            }
            set
            {
                topViewColumn = value;
                RaisePropertyChanged("TopViewColumn");
            }
        }

        public int TopViewColSpan
        {
            get
            {
                return topViewColSpan;
            }
            set { topViewColSpan = value; RaisePropertyChanged(nameof(TopViewColSpan)); }
        }

        public int TopViewRowSpan
        {
            get { return topViewRowSpan; }
            set { topViewRowSpan = value; RaisePropertyChanged(nameof(TopViewRowSpan)); }
        }


        public Course CourseObj
        {
            get
            {
                return this._courseObj;
            }
            set
            {
                this._courseObj = value;
                RaisePropertyChanged("CourseObj");
            }
        }



        public CourseItem CourseContentNextLessonItem
        {
            get
            {
                return this._courseContentNextLessonItem;
            }
            set
            {
                this._courseContentNextLessonItem = value;
                RaisePropertyChanged("CourseContentNextLessonItem");
            }
        }

        public string CourseContentNextLessonTitle
        {
            get
            {
                return this._courseContentNextLessonTitle;
            }
            set
            {
                this._courseContentNextLessonTitle = value;
                RaisePropertyChanged("CourseContentNextLessonTitle");
            }
        }

        public bool EmptyDownloadedCourseItems
        {
            get { return emptydownloadedCourseItems; }
            set
            {
                emptydownloadedCourseItems = value; RaisePropertyChanged("EmptyDownloadedCourseItems");
            }
        }

        /// <summary>
        /// Set from outside. The layout methods and full-screen commands read DeviceWidth and
        /// DeviceHeight, so both must be current before those run.
        /// </summary>
        public double DeviceWidth { get; set; }

        public double DeviceHeight { get; set; }

        /// <summary>
        /// The course whose content is loaded. GetCourseInfo may replace it, and
        /// UpdateCourseCompletionPercentage writes its CompletionPercentage.
        /// </summary>
        public Course SelectedCourse { get; set; }

        public string Title
        {
            get { return title; }
            set { title = value; RaisePropertyChanged(nameof(Title)); }
        }

        public bool ShowDownloadSnackbar
        {
            get
            {
                return showDownloadSnackbar;
            }
            set
            {
                showDownloadSnackbar = value;
                RaisePropertyChanged(nameof(ShowDownloadSnackbar));
            }
        }

        public bool ShowCommentStack
        {
            get
            {
                return _showCommentStack;
            }
            set { _showCommentStack = value; RaisePropertyChanged(nameof(ShowCommentStack)); }
        }

        public bool ShowErrorSnackbar
        {
            get
            {
                return showErrorSnackbar;
            }
            set
            {
                showErrorSnackbar = value;
                RaisePropertyChanged(nameof(ShowErrorSnackbar));
            }
        }

        public bool ShowSuccessSnackbar
        {
            get
            {
                return showSuccessSnackbar;
            }
            set
            {
                showSuccessSnackbar = value;
                RaisePropertyChanged(nameof(ShowSuccessSnackbar));
            }
        }

        /// <summary>
        /// Portrait grid: the top view spans both columns, downloads sit in row 1, and the list
        /// starts at row 2 and spans two rows. The row height and side margins come from the player
        /// width and height segments applied to DeviceWidth and DeviceHeight as they are at call
        /// time.
        /// </summary>
        public void SetLayoutParams()
        {
            // Lesson display page should have landscape aspect ratio in all cases when the first page is displayed.
            double rowHeight = UtilityHelper.CalculateHeightAsPerAspectRatio(DeviceWidth, DeviceHeight, StringConstants.AzureMediaPlayerWidthSegment, StringConstants.AzureMediaPlayerHeightSegment, out double sideMargin);
            FirstRowHeight = new GridLength(rowHeight);
            LeftTopMargin = new Thickness(sideMargin, 0, sideMargin, 0);
            TopViewColumn = 0;
            TopViewColSpan = 2;
            TopViewRowSpan = 1;
            LessonsListRow = 2;
            snackbarRow = 3;
            LessonsListColSpan = 2;
            LessonsListRowSpan = 2;
            DownloadsLayoutColumn = 0;
            DownloadsLayoutRow = 1;
            DownloadsLayoutColSpan = 2;
        }

        /// <summary>
        /// Phones keep the portrait grid and only refresh the row height and margins. Other idioms
        /// move the top view to column 1 across three rows, with a height of DeviceHeight minus 60
        /// (708 on a 768-unit screen). The list goes to column 0 across four rows, and downloads go
        /// under the top view in row 3.
        /// </summary>
        public void SetHorizontalLayoutParams()
        {
            // Lesson display page should have landscape aspect ratio in all cases when the first page is displayed.
            double rowHeight = UtilityHelper.CalculateHeightAsPerAspectRatio(DeviceWidth, DeviceHeight, StringConstants.AzureMediaPlayerWidthSegment, StringConstants.AzureMediaPlayerHeightSegment, out double sideMargin);
            if (Device.Idiom == TargetIdiom.Phone)
            {
                FirstRowHeight = new GridLength(rowHeight);
                LeftTopMargin = new Thickness(sideMargin, 0, sideMargin, 0);
            }
            else
            {
                FirstRowHeight = new GridLength(DeviceHeight - 60);
                LeftTopMargin = new Thickness(0, 0, 0, 0);
                TopViewColumn = 1;
                TopViewColSpan = 1;
                TopViewRowSpan = 3;
                LessonsListRow = 0;
                snackbarRow = 3;
                LessonsListColSpan = 1;
                LessonsListRowSpan = 4;
                DownloadsLayoutColumn = 1;
                DownloadsLayoutRow = 3;
                DownloadsLayoutColSpan = 1;
            }
        }

        /// <summary>
        /// Deletes the lesson's files through the manager. On Success the downloaded list is
        /// fetched again and OnCourseContentResult rebuilds it; any other status leaves the list as
        /// it was.
        /// </summary>
        public void DeleteDownloadedLesson(Lesson lesson)
        {
            IClientConfigurationManager.DeleteDownloadedLesson(lesson, (sender, e) => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (e.Status == EnumHelper.Status.Success)
                    {
                        IClientConfigurationManager.GetAllDownloadedCourseItems(OnCourseContentResult);
                    }
                });
            });
        }


        /// <summary>
        /// Only the full-screen enter and exit markers are acted on; any other data value is
        /// ignored.
        /// </summary>
        public void TrackVideoAnalytics(string data, string lessonName)
        {
            if (data == StringConstants.VideoFullScreen)
            {
                GoFullScreen(true);
            }
            if (data == StringConstants.VideoExitFullScreen)
            {
                GoFullScreen(false);
            }
        }

        /// <summary>
        /// Updates the lesson last visited status in local Db and Server
        /// </summary>
        public async Task UpdateLessonCompletedStatus(int lessonId, bool autoSelectNextLesson = true)
        {
            try
            {
                var lessonItem = CombinedItems.FirstOrDefault(p => { return p.Id == lessonId; });
                if (lessonItem != null)
                {
                    if (lessonItem.CompletionPercentage < 100)
                    {
                        var courseModule = new Model.T.CourseModule
                        {
                            id = lessonId,
                            status = "completed",
                        };
                        var modulesList = new Model.T.ModulesList
                        {
                            courseModuleStatus = new List<Model.T.CourseModule>(),
                        };
                        modulesList.courseModuleStatus.Add(courseModule);
                        var updateLessonStatusResponse = await IClientConfigurationManager.UpdateCourseModuleStatus(modulesList);
                        // A null response leaves both the item and the course percentage
                        // unchanged. Any reply, successful or not, recomputes the percentage.
                        if (updateLessonStatusResponse != null)
                        {
                            var courseModuleResponse = updateLessonStatusResponse.courseResponse.courseModuleResponseList.FirstOrDefault();
                            if (courseModuleResponse != null && courseModuleResponse.status == "Success")
                            {
                                lessonItem.CompletionPercentage = 100;
                            }
                            UpdateCourseCompletionPercentage();
                        }
                        CourseView.IsRefreshCourseList = true;
                    }
                    else
                    {
                        if (autoSelectNextLesson)
                        {
                            // The file type comes from the strip's CourseItem rather than from
                            // lessonItem, so CourseItem must be set.
                            SelectAndShowNextLessonLoader(CourseItem.LessonData.FileType, lessonId);
                        }
                    }
                }
                UpdateIsLockedProperty();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on LessonsViewModel.UpdateLessonCompletedStatus ", ex);
            }
        }

        /// <summary>
        /// Shows the next lesson loader and selects the next lesson after about 4 seconds
        /// </summary>
        private void SelectAndShowNextLessonLoader(string fileType, int lessonId)
        {
            // Types accepted by UtilityHelper.CheckFileFormat and external links get no countdown.
            if (!UtilityHelper.CheckFileFormat(fileType) && fileType != StringConstants.ExternalLink)
            {
                var lesson = CombinedItems.FirstOrDefault(p => { return p.Id == lessonId; });
                var indexOfLesson = CombinedItems.IndexOf(lesson);
                indexOfLesson = indexOfLesson + 1;
                // Example: with five items and the finished lesson at index 2, the countdown
                // targets index 3, and that item's status is also sent to the server through
                // UpdateLastLessonStatus.
                if (indexOfLesson >= 0 && indexOfLesson < CombinedItems.Count)
                {
                    CourseContentNextLessonItem = CombinedItems[indexOfLesson];
                    CourseContentNextLessonTitle = CourseContentNextLessonItem?.Title;
                    LessonNumberText = AppResource.LessonsTitle + " " + CourseContentNextLessonItem.DisplayOrder;
                    ShowPdfWebViewStack = false;
                    ShowingNextLessonLoader = true;
                    StartTimer(lessonId, indexOfLesson);
                    UpdateLastLessonStatus(CombinedItems[indexOfLesson].Id);
                }
                else
                {
                    // For the last item, index + 1 equals Count, so the index steps back and the
                    // finished item is highlighted instead of starting a countdown.
                    indexOfLesson = indexOfLesson - 1;
                    CombinedItems[indexOfLesson].IsHighlightSelectedItem = true;
                }
            }
        }

        private void StartTimer(int lessonId, int selectedLesson)
        {
            CourseItem completedLesson = CombinedItems.FirstOrDefault(p => { return p.Id == lessonId; });
            // A countdown still running is stopped first; a new Timer is created for every
            // countdown.
            StopTimer();
            count = 0;
            // Ticks every 40 ms with AutoReset, so about 100 ticks, roughly 4 seconds, fill the
            // progress bar.
            timer = new Timer()
            {
                Interval = 40,
                AutoReset = true
            };
            timer.Elapsed += (sender, e) => OnTimerEvent(completedLesson, selectedLesson);
            timer.Enabled = true;
        }

        /// <summary>
        /// Only disables the timer; the instance stays in place until StartTimer replaces it.
        /// </summary>
        public void StopTimer()
        {
            if (timer != null && timer.Enabled)
            {
                timer.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on the System.Timers thread, because no SynchronizingObject is set. Progress is
        /// count / 100 taken before count increments, so the first tick shows 0 and the tick that
        /// sees count 100 shows exactly 1.0, about 4 s in. The highlight then moves from the
        /// finished item to the target, the listener is notified through the main thread and the
        /// timer stops.
        /// </summary>
        private void OnTimerEvent(CourseItem completedLesson, int selectedLesson)
        {
            ShowNextLessonProgress = count / 100.0;
            count = count + 1;
            if (ShowNextLessonProgress == 1)
            {
                ShowingNextLessonLoader = false;
                completedLesson.IsHighlightSelectedItem = false;
                CombinedItems[selectedLesson].IsHighlightSelectedItem = true;
                InvokeLessonData();
                StopTimer();
                count = 0;
            }

        }

        /// <summary>
        /// This method computes the entry in local SQLite database for avoiding sync request 
        /// in device. This will update the lesson local DB status and also 
        /// updates the course modules status to server for sync across devices
        /// </summary>
        public void UpdateLastLessonStatus(int lessonId)
        {
            // Quiz items are skipped. The item's own completion sets the status sent: "completed"
            // at 100 or more, "notCompleted" below. The update Task is not awaited, so its outcome
            // is not seen here.
            var lessonItem = CombinedItems.FirstOrDefault(p => { return p.Id == lessonId; });
            if (lessonItem.ItemType == Convert.ToInt32(EnumHelper.CourseItemType.Quiz)) return;
            string currentLessonStatus = lessonItem.CompletionPercentage < 100 ? "notCompleted" : "completed";
            var courseModule = new Model.T.CourseModule
            {
                id = lessonId,
                status = currentLessonStatus
            };
            var modulesList = new Model.T.ModulesList
            {
                courseModuleStatus = new List<Model.T.CourseModule>()
                {
                    courseModule
                }
            };
            IClientConfigurationManager.UpdateCourseModuleStatus(modulesList);
        }

        /// <summary>
        /// This method computes count of completed course items - the count is proportionate
        /// to the course items (will be equal to 100) percent only if all items are completed
        /// </summary>
        public void UpdateCourseCompletionPercentage()
        {
            try
            {
                var items = CombinedItems;
                // Counts items at exactly 100 over all items, quizzes included: 3 of 4 gives 75.
                // With an empty list the double division 0/0 yields NaN instead of throwing.
                double percent = (double)(items.Where(CI => CI.CompletionPercentage == 100).Count()) / (double)(items.Count) * 100;
                SelectedCourse.CompletionPercentage = percent;
                // Certificate properties are bound to the view, so the recompute is posted to the
                // main thread.
                Device.BeginInvokeOnMainThread(() => { UpdateCertificateStatus(); });
            }
            catch (Exception)
            {
                //Doesn't require any action from VM
            }
        }

        /// <summary>
        /// Makes the same listener call as OnCourseContentResult, posted to the main thread so the
        /// timer thread can use it.
        /// </summary>
        private void InvokeLessonData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (lessonViewDataListener != null)
                {
                    lessonViewDataListener?.Invoke(this, isLessonDataLoaded);
                    isLessonDataLoaded = true;
                }
            });
        }

        /// <summary>
        /// This mehod returns the Secure token, which will be stored in yt cookie for secure videos
        /// Secure token will either be read from CourseInfo gathered from course content response or 
        /// requests a new secure token if the token has expired.
        /// </summary>
        public async Task<string> GetVideoSecureToken(int courseId)
        {
            var token = string.Empty;
            if (!secureTokenRequestSent && SelectedCourse != null && SelectedCourse.Id == courseId)
            {
                if (UtilityHelper.IsValidCourseVideoLessonToken(SelectedCourse.TokenValidTime))
                {

                    if (IClientConfigurationManager != null)
                    {
                        secureTokenRequestSent = true;
                        try
                        {
                            await IClientConfigurationManager.GetVideoLessonCourseToken(SelectedCourse);
                        }
                        finally
                        {
                            // The flag is cleared once the request ends, normally or not.
                            secureTokenRequestSent = false;
                        }
                        token = SelectedCourse.VideoLessonToken;
                    }
                }
                else
                    token = SelectedCourse.VideoLessonToken;

            }
            return token;
        }

        /// <summary>
        /// Makes the same listener call as InvokeLessonData, but on the calling thread.
        /// </summary>
        private void ShowDataView(CourseItem selectedCourseItem)
        {
            if (lessonViewDataListener != null)
            {
                lessonViewDataListener?.Invoke(this, isLessonDataLoaded);
                isLessonDataLoaded = true;
            }
        }

        /// <summary>
        /// Exposes the item's QuizData as SelectedQuiz, copies the item's Id, ServerCourseId and
        /// Title onto it, and shows the item title as LessonTitle.
        /// </summary>
        private void loadQuiz(CourseItem data)
        {
            SelectedQuiz = data.QuizData;
            SelectedQuiz.Id = data.Id;
            if (SelectedQuiz != null)
            {
                SelectedQuiz.ServerCourseId = data.ServerCourseId;
                data.QuizData.Title = data.Title;
                LessonTitle = data.Title;
            }
        }

        private void GoFullScreen(bool isFullScreen)
        {
        }

        /// <summary>
        /// Only file types accepted by UtilityHelper.CheckFileFormat and external links get these
        /// buttons. In portrait the maximize button shows and swipe-up stays hidden, since swipe-up
        /// is set to the opposite of the flag just assigned; in landscape both are hidden.
        /// Full_Screen_clicked and Resize_Screen_clicked swap them later.
        /// </summary>
        public void ComputeMaximizeButtonVisibility()
        {
            string fileType = CourseItem?.LessonData?.FileType;
            if (fileType != null && (UtilityHelper.CheckFileFormat(fileType) || fileType == StringConstants.ExternalLink))
            {
                ShowMaximizeButton = !IsLandscapeMode; // In landscape maximize button is on download stack
                if (IsLandscapeMode)
                {
                    ShowSwipeUpButton = false;
                }
                else
                {
                    ShowSwipeUpButton = !ShowMaximizeButton;
                }
            }
            else
            {
                ShowMaximizeButton = false;
                ShowSwipeUpButton = false;
            }
        }

        /// <summary>
        /// Chooses the course download toolbar item and snackbars on the main thread, and the
        /// downloads page always gets the completed item. On the course page, lessons other than
        /// external links are counted. None hides the item, and all Local, for example 5 of 5,
        /// shows it completed; otherwise the stored course id decides between snackbars and the
        /// Download Course item.
        /// </summary>
        public void ShowCourseDownloadView()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (downloadView)
                {
                    LessonsViewInstance?.ComputeDownloadCourseToolbarItem(EnumHelper.CourseToolBarItemEnum.DownloadCompleteToolbarItem);
                }
                else if (SelectedCourse != null)
                {
                    var lessonList = CombinedItems.Where(x => x.ItemType == Convert.ToInt32(EnumHelper.CourseItemType.Lesson) && x.LessonData.FileType != StringConstants.ExternalLink).ToList();
                    var downloadedLessonsCount = lessonList.Where(x =>
                    {
                        return x.LessonData?.isLocal == Convert.ToInt32(EnumHelper.LessonStatus.Local) &&
                        x.LessonData.FileType != StringConstants.ExternalLink;
                    }).Count();
                    if (lessonList.Count == 0)
                    {
                        LessonsViewInstance.ComputeDownloadCourseToolbarItem(EnumHelper.CourseToolBarItemEnum.HideToolbarItem);
                    }
                    else if (downloadedLessonsCount == lessonList.Count)
                    {
                        ShowDownloadSnackbar = false;
                        LessonsViewInstance.ComputeDownloadCourseToolbarItem(EnumHelper.CourseToolBarItemEnum.DownloadCompleteToolbarItem);
                    }
                    else if (ClientAbstractionLayer.Instance().GetDefaultClient().CheckShouldAllowDownloadCourseFromDB() == SelectedCourse.Id)
                    {
                        // When the stored course id matches this course, the progress snackbar
                        // shows while online and the error snackbar while offline. In both cases
                        // the success snackbar and the toolbar item are hidden.
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            ShowDownloadSnackbar = true;
                            ShowErrorSnackbar = false;
                        }
                        else
                        {
                            ShowDownloadSnackbar = false;
                            ShowErrorSnackbar = true;
                        }
                        ShowSuccessSnackbar = false;
                        LessonsViewInstance.ComputeDownloadCourseToolbarItem(EnumHelper.CourseToolBarItemEnum.HideToolbarItem);
                    }
                    else
                    {
                        ShowDownloadSnackbar = false;
                        ShowSuccessSnackbar = false;
                        LessonsViewInstance.ComputeDownloadCourseToolbarItem(EnumHelper.CourseToolBarItemEnum.DownloadCourseToolbarItem);
                    }
                }
            });
        }

        /// <summary>
        /// Offers a whole-course download after storage permission and connectivity checks. The
        /// StartCourseDownload confirmation pops up only when CheckShouldAllowDownloadCourseFromDB
        /// returns -1; any course id, this course's included, shows CannotDownloadCourseMsg.
        /// Offline, a No_Internet_Connectivity alert is shown.
        /// </summary>
        private async void DownloadCourseClicked()
        {
            if (await PermissionsUtil.CheckPermissionAsync(Permission.Storage))
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    if (ClientAbstractionLayer.Instance().GetDefaultClient().CheckShouldAllowDownloadCourseFromDB() == -1)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PushPopupAsync(new DoubleActionCustomPopUp(EnumHelper.DoubleActionDialogEnum.StartCourseDownload, SelectedCourse.Id));
                        });
                    }
                    else
                    {
                        await UtilityHelper.ShowErrorAlert(AppResource.Oops, AppResource.CannotDownloadCourseMsg, AppResource.OKTitle);
                    }
                }
                else
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.DownloadFailedTitle,
                    ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.DownloadLesson, ErrorHelper.StatusCodes.No_Internet_Connectivity),
                    AppResource.OKTitle);
                }
            }
        }

        /// <summary>
        /// Only opens the CancelCourseDownload confirmation popup for this course.
        /// </summary>
        private void CancelCourseDownloadClicked()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushPopupAsync(new DoubleActionCustomPopUp(EnumHelper.DoubleActionDialogEnum.CancelCourseDownload, SelectedCourse.Id));
            });
        }

        /// <summary>
        /// Gets Progress form UI handler notifications, computes and updates the progress in UI
        /// </summary>
        /// <param name="eventArgs"></param>
        public void ComputeCourseDownloadProgress(ViewerEventArgs eventArgs)
        {
            // Uses the same 0 to 100 into 0 to 1 scaling as DownloadProgressListener, but for the
            // course bar and with no Id filter.
            if (eventArgs != null)
            {
                var progress = eventArgs.Progress;
                double progressInDouble = Convert.ToDouble(progress) / 100;
                CourseDownloadProgress = progressInDouble;
            }
        }

        /// <summary>
        /// Registers three MessagingCenter handlers keyed on this instance, and UnSubscribeEvents
        /// removes them by the same message names. AddCourseForDownload carries a snackbar state
        /// string, CourseDownloadCompleted one finished lesson of a course download, and
        /// CourseProgressLessonWise the course progress.
        /// </summary>
        public void SubscribeEvents()
        {
            try
            {
                MessagingCenter.Subscribe<string>(this, "AddCourseForDownload", (showState) =>
                {
                    UpdateCourseDownloadingView(showState);
                });

                MessagingCenter.Subscribe<ViewerEventArgs>(this, "CourseDownloadCompleted", sender =>
                {
                    // A finished lesson is marked Local in the list together with its paths. The
                    // strip changes only when that lesson is the highlighted one, and the toolbar
                    // is recomputed even when no item matches.
                    var courseItem = CombinedItems.FirstOrDefault(x => { return x.Id == sender.Id; });
                    if (courseItem != null)
                    {
                        var lesson = courseItem.LessonData;
                        lesson.isLocal = Convert.ToInt32(EnumHelper.LessonStatus.Local);
                        lesson.LocalPath = sender.LocalFilePath;
                        lesson.TextTracksLocal = sender.TextTracksLocalFilepath;
                        CombinedItems.FirstOrDefault(x => { return x.Id == sender.Id; }).LessonData = lesson;
                        if (courseItem.IsHighlightSelectedItem)
                        {
                            DownloadImgSource = "resource://ValdaRen.Images.green_tick.svg";
                            DownloadStatusText = AppResource.Downloaded;
                            ShowProgress = false;
                            IsDownloadingLoader = false;
                        }
                    }
                    ShowCourseDownloadView();
                });

                MessagingCenter.Subscribe<ViewerEventArgs>(this, "CourseProgressLessonWise", eventArgs =>
                {
                    ComputeCourseDownloadProgress(eventArgs);
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in LessonsViewModel.SubscribeEvents", ex);
            }
        }

        public void UnSubscribeEvents()
        {
            MessagingCenter.Unsubscribe<string>(this, "AddCourseForDownload");
            MessagingCenter.Unsubscribe<ViewerEventArgs>(this, "CourseDownloadCompleted");
            MessagingCenter.Unsubscribe<ViewerEventArgs>(this, "CourseProgressLessonWise");
        }

        /// <summary>
        /// Maps a state string to snackbars and the toolbar item on the main thread. ShowSnackBar,
        /// ShowErrorSnackBar and ShowSuccessMsgSnackBar act only when the stored course id is this
        /// course's. HideSnackBar always clears the progress and error snackbars and recomputes
        /// through ShowCourseDownloadView, and any other string does nothing.
        /// </summary>
        private void UpdateCourseDownloadingView(string showState)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                int courseId = ClientAbstractionLayer.Instance().GetDefaultClient().CheckShouldAllowDownloadCourseFromDB();
                if (showState.Equals("ShowSnackBar"))
                {
                    if (courseId == SelectedCourse.Id)
                    {
                        Task.Delay(2000);
                        ShowDownloadSnackbar = true;
                        ShowErrorSnackbar = false;
                        ShowSuccessSnackbar = false;
                        LessonsViewInstance.ComputeDownloadCourseToolbarItem(EnumHelper.CourseToolBarItemEnum.HideToolbarItem);
                    }
                }
                else if (showState.Equals("HideSnackBar"))
                {
                    ShowDownloadSnackbar = false;
                    ShowErrorSnackbar = false;
                    ShowCourseDownloadView();
                }
                else if (showState.Equals("ShowErrorSnackBar"))
                {
                    if (courseId == SelectedCourse.Id)
                    {
                        ShowDownloadSnackbar = false;
                        ShowErrorSnackbar = true;
                        ShowSuccessSnackbar = false;
                        LessonsViewInstance.ComputeDownloadCourseToolbarItem(EnumHelper.CourseToolBarItemEnum.DownloadCourseToolbarItem);
                    }
                }
                else if (showState.Equals("ShowSuccessMsgSnackBar"))
                {
                    if (courseId == SelectedCourse.Id)
                    {
                        ShowDownloadSnackbar = false;
                        ShowErrorSnackbar = false;
                        ShowSuccessSnackbar = true;
                        LessonsViewInstance.ComputeDownloadCourseToolbarItem(EnumHelper.CourseToolBarItemEnum.DownloadCompleteToolbarItem);
                    }
                }
            });
        }

        /// <summary>
        /// Runs after storage permission and connectivity checks. A stored course id other than -1
        /// restarts the background sync and shows the progress snackbar once
        /// SyncManager.StartBackgroundTask completes. A value of -1 hides the snackbars and
        /// recomputes the toolbar. Offline, a No_Internet_Connectivity alert is shown.
        /// </summary>
        private async void RetryCourseDownloadClicked()
        {
            if (await PermissionsUtil.CheckPermissionAsync(Permission.Storage))
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    if (ClientAbstractionLayer.Instance().GetDefaultClient().CheckShouldAllowDownloadCourseFromDB() != -1)
                    {
                        await SyncManager.StartBackgroundTask();
                        UpdateCourseDownloadingView("ShowSnackBar");
                    }
                    else
                    {
                        UpdateCourseDownloadingView("HideSnackBar");
                    }
                }
                else
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.DownloadFailedTitle,
                    ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.DownloadLesson, ErrorHelper.StatusCodes.No_Internet_Connectivity), AppResource.OKTitle);
                }
            }
        }

        private void ClearSuccessSnackbarClicked()
        {
            ShowSuccessSnackbar = false;
        }

        /// <summary>
        /// Signatures of the four events above: the first carries the loaded flag, the second a
        /// login request, and the last two a ViewEventArgs with a status and optional results.
        /// </summary>
        public delegate void LessonDataOnLoad(object sender, bool isLessonDataLoaded);
        public delegate void ShowLoginView(object sender, bool showLoginView);
        public delegate void IsLessonAvailableUpdateListener(object sender, ViewEventArgs<string> eventArgs);
        public delegate void IsShowPdfListener(object sender, ViewEventArgs<string> eventArgs);
    }
}
