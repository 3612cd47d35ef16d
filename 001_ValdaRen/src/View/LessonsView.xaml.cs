/*
 * Shows one course's lessons and quizzes in a list and displays the chosen item beside it: lesson
 * content with download and comment controls, or a quiz start panel with a button. There are two
 * entry points. The course constructor waits for the view model to raise lessonViewDataListener.
 * The downloads constructor calls OnLessonsLoaded itself when it is given an item. RegisterEvents
 * must run after lessonsViewModel exists, because it subscribes to that model's events. The tap
 * handler and OnLessonsLoaded share SelectedItemIndex, CurrentServerCourseItemId and
 * pageEventName, and LoadQuiz sets SelectedQuiz for the start button.
 */
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using ValdaRen.ViewModel;
using ValdaRen.Resource;
using Plugin.Connectivity;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LessonsView : BaseContentView, ITrackEventListener, IViewUpdateListener
    {
        /// <summary>
        /// Taken from the course's Id in the course constructor. It stays at its default of 0 in
        /// the downloads constructor.
        /// </summary>
        private int CourseId;
        /// <summary>
        /// Set by LoadQuiz from the chosen item's QuizData. StartQuizBtn_Clicked reads it to choose
        /// between the exam flow and the quiz details flow.
        /// </summary>
        private Quiz SelectedQuiz;
        /// <summary>
        /// Stays -1 until a lesson item is chosen. Only lesson items update it, whether chosen by
        /// tap or by OnLessonsLoaded, so quizzes never overwrite it.
        /// </summary>
        private int lastLessonIndex = -1;
        /// <summary>
        /// Id of the item currently shown. Both quiz views receive it when they are pushed.
        /// </summary>
        private int CurrentServerCourseItemId;
        LessonsViewModel lessonsViewModel;
        /// <summary>
        /// Position of the shown item in CombinedItems. The comment handler uses it to find the
        /// current lesson's data.
        /// </summary>
        private int SelectedItemIndex = 0;
        private int courseItemId;
        /// <summary>
        /// Assigned in both the tap handler and OnLessonsLoaded before TrackPageVisit is called.
        /// </summary>
        private string pageEventName;
        private bool firstApiCall;
        private double height, width;
        /// <summary>
        /// True only when the page is built by the downloads constructor. It gates the Delete
        /// context action on tablets.
        /// </summary>
        private bool isDownloadsView = false;
        private bool isNaviagtedtoForumsView = false;
        private bool isExternalWebView = false;
        /// <summary>
        /// The view model may resolve a SelectedCourse that replaces courseObj. CourseId and Title
        /// then come from that course rather than from the argument.
        /// </summary>
        public LessonsView(Course courseObj, CourseItem courseItem = null)
        {
            InitializeComponent();
            // DownloadsFrame stays hidden, and IsLoading stays true, until OnLessonsLoaded finds
            // at least one item.
            DownloadsFrame.IsVisible = false;
            // The view model must exist before RegisterEvents, which subscribes to its events.
            lessonsViewModel = new LessonsViewModel(this, Navigation, courseObj, courseItem);
            BindingContext = lessonsViewModel;
            if (lessonsViewModel.SelectedCourse != null)
            {
                courseObj = lessonsViewModel.SelectedCourse;
            }
            CourseId = courseObj.Id;
            lessonsViewModel.CourseObj = courseObj;
            DownloadsFrame.IsVisible = false;
            lessonsViewModel.IsLoading = true;
            RegisterEvents();
            // The certificate tap recognizer is added only in the course constructor, so downloads
            // mode has no certificate tap.
            var TapCertificate = new TapGestureRecognizer();
            TapCertificate.Tapped += ShowCertificate_clicked;
            CertificateStack.GestureRecognizers.Add(TapCertificate);
            if (courseObj.Name != null)
            {
                lessonsViewModel.Title = courseObj.Name;
            }
            firstApiCall = true;
        }
        /// <summary>
        /// Builds downloads mode: there is no course argument and the title comes from the
        /// downloads resource. When no item is given, nothing is selected here.
        /// </summary>
        public LessonsView(CourseItem courseItem = null)
        {
            InitializeComponent();
            lessonsViewModel = new LessonsViewModel(courseItem);
            BindingContext = lessonsViewModel;
            RegisterEvents();
            isDownloadsView = true;
            lessonsViewModel.Title = ValdaRen.LocResources.AppResource.DownloadsMenuTitle;
            if (courseItem != null)
            {
                // Passing true makes OnLessonsLoaded skip TrackPageVisit, so opening a download
                // records no page visit from this call.
                OnLessonsLoaded(null, true);
            }
        }
        /// <summary>
        /// Wires every handler for the page. Each += adds a new subscription, so calling this twice
        /// would run every handler twice per event. It also hides the external web view and the
        /// quiz panel until an item is chosen.
        /// </summary>
        public void RegisterEvents()
        {
            ExternalWebViewStackLayout.IsVisible = false;
            StartQuizBtn.Clicked += StartQuizBtn_Clicked;
            QuizStack.IsVisible = false;
            listView.ItemTemplate = LoadDataTemplate();
            // Runs on every tap: it stops the view model timer, moves the highlight to the tapped
            // item, shows it, and tracks the visit.
            listView.ItemTapped += (sender, e) =>
            {
                LessonTitle.LineBreakMode = LineBreakMode.TailTruncation;
                lessonsViewModel.StopTimer();
                lessonsViewModel.ShowingNextLessonLoader = false;
                // Clearing every flag first leaves only the tapped item highlighted, whatever
                // OnLessonsLoaded marked before.
                foreach (CourseItem course in lessonsViewModel.CombinedItems)
                {
                    course.IsHighlightSelectedItem = false;
                }
                var selectedCourseItem = (CourseItem)e.Item;
                courseItemId = selectedCourseItem.Id;
                CurrentServerCourseItemId = selectedCourseItem.Id;
                // For example, tapping the third row gives index 2. The comment handler later uses
                // this index to read that row's LessonData.
                SelectedItemIndex = lessonsViewModel.CombinedItems.IndexOf(selectedCourseItem);
                lessonsViewModel.SelectedItemType = selectedCourseItem.ItemType;
                if (SelectedItemIndex < lessonsViewModel.CombinedItems.Count)
                {
                    if (lessonsViewModel.CombinedItems[SelectedItemIndex].ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                    {
                        lastLessonIndex = SelectedItemIndex;
                    }
                    lessonsViewModel.CombinedItems[SelectedItemIndex].IsHighlightSelectedItem = true;
                }
                // The item is shown with true as the second argument, the same value
                // OnLessonsLoaded passes only when it switches to the next lesson.
                ShowDataView(selectedCourseItem, true);
                // Every item that is not a lesson is tracked under the quiz page event.
                if (selectedCourseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Lesson))
                {
                    pageEventName = StringConstants.LessonPageViewEvent;
                }
                else
                {
                    pageEventName = StringConstants.QuizPageViewEvent;
                }
                TrackPageVisit();
            };
            // The view model raises lessonViewDataListener when data arrives, which runs
            // OnLessonsLoaded with its bool argument.
            lessonsViewModel.IsLessonAvailableUpdate += UpdateLessonAvailableStatus;
            lessonsViewModel.lessonViewDataListener += OnLessonsLoaded;
            lessonsViewModel.ShowLoginViewOnTokenFailure += ShowLoginView;
            lessonsViewModel.IsShowPdf += (sender, eventArgs) => ShowPdfView(eventArgs);
            var TapComment = new TapGestureRecognizer();
            TapComment.Tapped += CommentTapGestureRecognizer_Tapped;
            commentBtn.GestureRecognizers.Add(TapComment);
            // Each time the connection comes back, a background sync starts. Losing the connection
            // does nothing here.
            CrossConnectivity.Current.ConnectivityChanged += async (sender, args) =>
            {
                if (args.IsConnected)
                {
                    SyncManager.StartBackgroundTask();
                }
            };
        }
        /// <summary>
        /// Runs for each cell whenever its binding context changes. It adds a Delete context action
        /// only in downloads mode on a tablet.
        /// </summary>
        private void ViewCellBindingContextChanged(object sender, EventArgs e)
        {
            if (isDownloadsView && Device.Idiom == TargetIdiom.Tablet)
            {
                var Delete = new MenuItem
                {
                    Text = ValdaRen.LocResources.AppResource.Delete,
                };
                // The binding source is the page, so the command resolves to DeleteCommand on the
                // page's binding context, which is the view model.
                Delete.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.DeleteCommand", source: this));
                // The "." path passes the cell's own CourseItem as the command parameter.
                Delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                ((ViewCell)sender).ContextActions.Add(Delete);
            }
        }
        /// <summary>
        /// Opens the forums page for the view model's current CourseItem. Before that, a playing
        /// video may be paused.
        /// </summary>
        private void CommentTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Any error in this handler is passed to ExceptionHandler rather than thrown out
                // of the gesture callback.
                if (SelectedItemIndex < lessonsViewModel.CombinedItems.Count())
                {
                    var data = lessonsViewModel.CombinedItems[SelectedItemIndex].LessonData;
                    if (data != null)
                    {
                        // Takes the text after the last dot of the file name. For "intro.mp4" that
                        // gives "mp4". With no dot, LastIndexOf returns -1 and +1 gives 0, so the
                        // whole name is checked.
                        string extension = UtilityHelper.GetFilename(data.LessonContentUrl);
                        if (!UtilityHelper.CheckFileFormat(extension.Substring(extension.LastIndexOf(".") + 1)))
                        {
                            // The pause is requested only when CheckFileFormat rejects the
                            // extension.
                            DependencyService.Get<IOpenUrl>().PauseVideo();
                        }
                    }
                }
                var forumsView = new ForumsView(lessonsViewModel.CourseItem);
                Navigation.PushAsync(forumsView);
                // The flag is set only after PushAsync has been called.
                isNaviagtedtoForumsView = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on LessonsView.CommentTapGestureRecognizer_Tapped ", ex);
            }
        }
        /// <summary>
        /// The exam flow needs a course, a selected quiz of exam type and a loaded item list. Every
        /// other case, including practice quizzes, opens QuizDetailsView.
        /// </summary>
        private async void StartQuizBtn_Clicked(object sender, EventArgs e)
        {
            if (lessonsViewModel.CourseObj != null && SelectedQuiz != null && SelectedQuiz.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam) && lessonsViewModel.CombinedItems != null)
            {
                // An exam stays locked while any lesson or practice quiz (QuizType.Practice) is
                // below 100% completion. Quiz items with null QuizData would throw here, since the
                // filter dereferences it for every quiz item.
                if (lessonsViewModel.CombinedItems.Where(ci => (ci.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson) || (ci.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz) && ci.QuizData.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Practice))) && ci.CompletionPercentage < 100).Count() > 0)
                {
                    await UtilityHelper.ShowErrorAlert(string.Empty, ValdaRen.LocResources.AppResource.UnlockQuizMessage, ValdaRen.LocResources.AppResource.OKTitle);
                }
                else
                {
                    string quizDetailsString;
                    // Attempts are used up once the allowed count is no more than the used count.
                    // For example, with 3 allowed and 3 used, the alert shows the last score, and
                    // adds the passing score when that score is below PassPercentage.
                    if (SelectedQuiz.NumOfAllowedAttempts <= SelectedQuiz.NumOfUserAttempts)
                    {
                        quizDetailsString = string.Format(ValdaRen.LocResources.AppResource.ExamPreviousAttemptScore, SelectedQuiz.Score, CultureInfo.CurrentCulture);
                        if (SelectedQuiz.Score < SelectedQuiz.PassPercentage)
                        {
                            quizDetailsString += string.Format(ValdaRen.LocResources.AppResource.ExamPassingScoreText, SelectedQuiz.PassPercentage, CultureInfo.CurrentCulture);
                        }
                        await UtilityHelper.ShowErrorAlert(string.Empty, string.Format(ValdaRen.LocResources.AppResource.ExamQuizReattempt, SelectedQuiz.NumOfAllowedAttempts, CultureInfo.CurrentCulture) + Environment.NewLine + quizDetailsString, ValdaRen.LocResources.AppResource.OKTitle);
                    }
                    else
                    {
                        // Only the exam flow needs a connection here. Without one it alerts and
                        // returns before any view is pushed.
                        if (!CrossConnectivity.Current.IsConnected)
                        {
                            await UtilityHelper.ShowErrorAlert(@SelectedQuiz.Title, ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.None, ErrorHelper.StatusCodes.No_Internet_Connectivity), ValdaRen.LocResources.AppResource.OKTitle);
                            return;
                        }
                        // With exam auditing on, the view model's temporary user images are
                        // deleted before the exam view is built.
                        if (StringConstants.EnableExamAudit)
                        {
                            lessonsViewModel.DeleteTempUserImagesForExam();
                        }
                        // The callback lets the exam view mark the matching list item complete
                        // when a result comes back.
                        var quizStartView = new ExamQuizStartView(SelectedQuiz, CurrentServerCourseItemId, lessonsViewModel.CourseObj.Name, lessonsViewModel.CertificateAvailable)
                        {
                            UpdateQuizResultStatus = (quizId) =>
                            {
                                updateQuizCompletedStatus(quizId);
                            }
                        };
                        await Navigation.PushAsync(quizStartView);
                    }
                }
            }
            else
            {
                // Same completion callback as the exam flow, so either flow updates the list the
                // same way.
                var quizDetailView = new QuizDetailsView(SelectedQuiz, CurrentServerCourseItemId)
                {
                    UpdateQuizResultStatus = (quizId) =>
                    {
                        updateQuizCompletedStatus(quizId);
                    }
                };
                await this.Navigation.PushAsync(quizDetailView);
              
            }
        }

        /// <summary>
        /// Marks the quiz item with this Id as complete and refreshes the list's lock and progress
        /// state. An unknown Id changes nothing.
        /// </summary>
        private void updateQuizCompletedStatus(int quizId)
        {
            try
            {
                // The match needs both the Id and the quiz item type, so a lesson that shares the
                // Id is not marked.
                var currentCourseItem = lessonsViewModel.CombinedItems.FirstOrDefault(p => p.Id == quizId && p.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz));
                if (currentCourseItem != null)
                {
                    currentCourseItem.CompletionPercentage = 100;
                    // Locks are recomputed before the course percentage is updated, so both see
                    // the item at 100.
                    lessonsViewModel.UpdateIsLockedProperty();
                    lessonsViewModel.UpdateCourseCompletionPercentage();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on LessonsView.updateQuizCompletedStatus ", ex);
            }
        }

        /// <summary>
        /// Chooses which item to show once data is present. The first item is the default. The
        /// course's LastLessonId replaces it when that Id is in the list.
        /// CourseContentNextLessonItem replaces both. With an empty list nothing runs, and the
        /// loading state stays on.
        /// </summary>
        public void OnLessonsLoaded(object sender, bool isLessonDataLoaded)
        {
            try
            {
                bool displayNextLesson = false;
                if (lessonsViewModel.CombinedItems.FirstOrDefault() != null)
                {
                    CourseItem courseItem = lessonsViewModel.CombinedItems.FirstOrDefault();
                    if (lessonsViewModel.CourseObj != null)
                    {
                        if (lessonsViewModel.CourseObj.LastLessonId != null)
                        {
                            // If LastLessonId matches no item, the lookup returns null and the
                            // next line falls back to the first item.
                            courseItem = lessonsViewModel.CombinedItems.FirstOrDefault(x => x.Id == lessonsViewModel.CourseObj.LastLessonId);
                            if (courseItem == null)
                            {
                                courseItem = lessonsViewModel.CombinedItems.FirstOrDefault();
                            }
                        }
                    }
                    lessonsViewModel.ShowingNextLessonLoader = false;
                    // A pending next lesson wins over the resume position. Its PDF and web view
                    // stacks are hidden, and displayNextLesson is passed to ShowDataView.
                    if (lessonsViewModel.CourseContentNextLessonItem != null)
                    {
                        courseItem = lessonsViewModel.CourseContentNextLessonItem;
                        lessonsViewModel.ShowPdfWebViewStack = false;
                        WebViewStackLayout.IsVisible = false;
                        displayNextLesson = true;
                    }
                    lessonsViewModel.IsLoading = false;
                    DownloadsFrame.IsVisible = true;
                    courseItemId = courseItem.Id;
                    // Math.Max turns -1, an item missing from CombinedItems, into 0. For example,
                    // a next-lesson item not in the list gives IndexOf -1, and the first row is
                    // highlighted instead.
                    SelectedItemIndex = Math.Max(lessonsViewModel.CombinedItems.IndexOf(courseItem), 0);
                    if (courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                    {
                        lastLessonIndex = SelectedItemIndex;
                    }
                    // Scrolling is skipped for the first item, which already sits at the top of
                    // the list.
                    if (lessonsViewModel.CombinedItems.FirstOrDefault() != courseItem)
                    {
                        listView.ScrollTo(courseItem, ScrollToPosition.Center, false);
                    }
                    // This sets the highlight without clearing the others, unlike the tap handler.
                    lessonsViewModel.CombinedItems[SelectedItemIndex].IsHighlightSelectedItem = true;
                    lessonsViewModel.CourseContentSelectedItem = courseItem;
                    CurrentServerCourseItemId = courseItem.Id;
                    // Lessons show the external web view, download and comment controls. Every
                    // other type hides them and shows the quiz panel through LoadQuiz.
                    if (courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Lesson))
                    {
                        ExternalWebViewStackLayout.IsVisible = true;
                        QuizStack.IsVisible = false;
                        downloadStack.IsVisible = true;
                        lessonsViewModel.IsLoading = false;
                        // The progress display is shown only while the lesson's isLocal equals the
                        // Downloading status. Any other value hides it.
                        if (courseItem.LessonData.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Downloading))
                        {
                            lessonsViewModel.ShowProgress = true;
                            lessonsViewModel.DownloadStatusText = ValdaRen.LocResources.AppResource.Downloading;
                        }
                        else
                        {
                            lessonsViewModel.ShowProgress = false;
                        }
                        commentStack.IsVisible = true;
                        ShowDataView(courseItem, displayNextLesson);
                        pageEventName = StringConstants.LessonPageViewEvent;
                    }
                    else
                    {
                        WebViewStackLayout.IsVisible = false;
                        QuizStack.IsVisible = true;
                        downloadStack.IsVisible = false;
                        commentStack.IsVisible = false;
                        LoadQuiz(courseItem);
                        pageEventName = StringConstants.QuizPageViewEvent;
                    }
                    // When true, the visit is not tracked. The downloads constructor passes true.
                    if (!isLessonDataLoaded)
                    {
                        TrackPageVisit();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on LessonsView.OnLessonsLoaded ", ex);
            }
        }

        /// <summary>
        /// Prepares the quiz panel for a quiz item and remembers it in SelectedQuiz for the start
        /// button.
        /// </summary>
        private void LoadQuiz(CourseItem data)
        {
            SelectedQuiz = data.QuizData;
            // From here on, the quiz carries the course item's Id, and ServerCourseId and Title
            // are copied onto it too.
            SelectedQuiz.Id = data.Id;
            lessonsViewModel.ShowMaximizeButton = false;
            lessonsViewModel.ShowSwipeUpButton = false;
            lessonsViewModel.CourseItem = data;
            if (SelectedQuiz != null)
            {
                // Practice quizzes get the quiz texts and icon. Every other quiz type gets the
                // exam texts, with a support message that depends on CertificateAvailable.
                if (SelectedQuiz.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Practice))
                {
                    QuizMessageLbl.Text = ValdaRen.LocResources.AppResource.QuizStartMessage;
                    QuizSupportMessageLbl.Text = ValdaRen.LocResources.AppResource.QuizStartSupportMessage;
                    StartQuizBtn.Text = ValdaRen.LocResources.AppResource.StartQuizBtnTxt;
                    StartQuizBGImage.Source = "resource://ValdaRen.Images.quiz_start_icon.svg";
                }
                else
                {
                    QuizMessageLbl.Text = ValdaRen.LocResources.AppResource.ExamQuizStartMessage;
                    QuizSupportMessageLbl.Text = lessonsViewModel.CertificateAvailable ? ValdaRen.LocResources.AppResource.ExamQuizStartSupportMessage : ValdaRen.LocResources.AppResource.ExamQuizStartSupportMessage1;
                    StartQuizBtn.Text = ValdaRen.LocResources.AppResource.Proceed;
                    StartQuizBGImage.Source = "resource://ValdaRen.Images.exam_start_icon.svg";
                }

                SelectedQuiz.ServerCourseId = data.ServerCourseId;
                data.QuizData.Title = data.Title;
                SetLayout(data);
                // When accessibility is on, focus moves to the start button so it is the first
                // control announced.
                if (DependencyService.Get<ICheckAccessibility>().IsAccessibilityEnabled())
                {
                    UtilityHelper.SetAccessibilityFocusToControl(StartQuizBtn);
                }
            }
        }

        private void UpdateLessonAvailableStatus(object sender, ViewEventArgs<string> eventArgs)
        {
            _ = eventArgs.Status;
        }
        /// <summary>
        /// An open popup is closed instead of leaving the page. A mandatory profile popup blocks
        /// back navigation entirely: true is returned without popping it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page stays while a popup is open.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                // Only the first entry in the popup stack is checked.
                var confirmationPopupView = PopupNavigation.Instance.PopupStack.FirstOrDefault();
                if (confirmationPopupView is MandatoryProfileFieldsPopupView)
                {
                    return true;
                }
                else
                {
                    Navigation.PopPopupAsync();
                    return true;
                }
            }
            // Runs only when no popup is open. The view model is told the view is going, and the
            // web view children are removed before normal back handling.
            lessonsViewModel.OnViewDisappear();
            if (WebViewStackLayout != null && WebViewStackLayout.Children != null)
            {
                WebViewStackLayout.Children.Clear();
                webview = null;
            }
            return base.OnBackButtonPressed();

        }

        /// <summary>
        /// Builds each row as a one-row grid with five columns. Column 0 holds the selection bar,
        /// column 1 the status icon or number, column 2 the thumbnail with its play overlay, column
        /// 3 the header and title, and column 4 the downloaded mark.
        /// </summary>
        public DataTemplate LoadDataTemplate()
        {
            var groupDataTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.Margin = new Thickness(0, 0, 0, 0);
                grid.ColumnSpacing = 10;
                grid.RowSpacing = 0;
                grid.IsClippedToBounds = true;
                grid.HeightRequest = 80;
                // The row is exposed to accessibility with the item title as its name and
                // lock-dependent help text.
                grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                Binding lockVerbose = new Binding { Path = nameof(CourseItem.Title) };
                Binding isLockedhelp = new Binding { Path = nameof(CourseItem.IsLockedItem), Converter = (IValueConverter)App.Current.Resources["LockedHelpText"] };
                grid.SetBinding(AutomationProperties.NameProperty, lockVerbose);
                grid.SetBinding(AutomationProperties.HelpTextProperty, isLockedhelp);
                // The row background follows the highlight flag through the
                // highlightSelectedLessonItem converter.
                Binding highLightSelectedLesson = new Binding { Path = nameof(CourseItem.IsHighlightSelectedItem), Converter = (IValueConverter)App.Current.Resources["highLightSelectedLessonItem"] };
                grid.SetBinding(Grid.BackgroundColorProperty, highLightSelectedLesson);

                // Define 5 columns and 1 row
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); //local download icon 

                // Two bars share cell (0,0). The inverse binding shows this plain bar when the
                // item is not highlighted, and the header-colored bar below shows when it is, so
                // only one is visible at a time.
                var detectColorChange = new BoxView()
                {
                    Color = (Color)Application.Current.Resources["LessonListBackgroundColor"],
                    WidthRequest = 6,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Fill
                };
                var inverse = new Binding { Path = nameof(CourseItem.IsHighlightSelectedItem), Converter = (IValueConverter)Application.Current.Resources["inverse"] };
                detectColorChange.SetBinding(BoxView.IsVisibleProperty, inverse);
                grid.Children.Add(detectColorChange, 0, 0);

                var VerticalIndicator = new BoxView
                {
                    WidthRequest = 6,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Fill,
                    Color = ColorConstants.AppHeaderColor,
                };
                VerticalIndicator.SetBinding(BoxView.IsVisibleProperty, new Binding { Path = nameof(CourseItem.IsHighlightSelectedItem) });
                grid.Children.Add(VerticalIndicator, 0, 0);

                // Starts hidden. The multi-trigger makes it visible only when both conditions
                // hold: the completion converter yields the "True" condition value and
                // IsLockedItem matches "False".
                var ic_LessonCompleted = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    Source = "resource://ValdaRen.Images.lesson_completed_icon.svg",
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30,
                };
                var trigger1 = new Binding { Path = nameof(CourseItem.CompletionPercentage), Converter = (IValueConverter)Application.Current.Resources["ShowLessonCompletedTick"] };
                var const1 = new BindingCondition { Binding = trigger1, Value = "True" };
                var const2 = new BindingCondition { Binding = new Binding { Path = nameof(CourseItem.IsLockedItem) }, Value = "False" };
                var trig1 = new MultiTrigger(typeof(FFImageLoading.Svg.Forms.SvgCachedImage));
                trig1.Conditions.Add(const1);
                trig1.Conditions.Add(const2);
                trig1.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                ic_LessonCompleted.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                ic_LessonCompleted.SetValue(AutomationProperties.HelpTextProperty, "LessonCompleted");
                ic_LessonCompleted.SetValue(VisualElement.AutomationIdProperty, "LessonCompleted");
                ic_LessonCompleted.IsVisible = false;
                ic_LessonCompleted.Triggers.Add(trig1);
                grid.Children.Add(ic_LessonCompleted, 1, 0);

                // The lock is bound directly to IsLockedItem. The other column 1 elements all need
                // IsLockedItem to match "False", so they stay hidden while it shows.
                var lockedImage = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    Source = "resource://ValdaRen.Images.lock.svg",
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30,
                };
                lockedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = nameof(CourseItem.IsLockedItem) });
                grid.Children.Add(lockedImage, 1, 0);
                // Uses the same two conditions as the number label below, so both appear together.
                // The label was added later, so it draws on top of this background.
                var ic_LessonNoBackground = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    Source = "resource://ValdaRen.Images.lesson_no_bg.svg",
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    IsVisible = false,
                };
                var trigger2 = new Binding { Path = nameof(CourseItem.CompletionPercentage), Converter = (IValueConverter)Application.Current.Resources["ShowLessonCompletedTick"] };
                var cons1 = new BindingCondition { Binding = trigger2, Value = "False" };
                var cons2 = new BindingCondition { Binding = new Binding { Path = nameof(CourseItem.IsLockedItem) }, Value = "False" };
                var trig2 = new MultiTrigger(typeof(FFImageLoading.Svg.Forms.SvgCachedImage));
                trig2.Conditions.Add(cons1);
                trig2.Conditions.Add(cons2);
                trig2.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                ic_LessonNoBackground.Triggers.Add(trig2);
                grid.Children.Add(ic_LessonNoBackground, 1, 0);

                var LessonTypeToString = Application.Current.Resources["LessonToString"] as IValueConverter;
                // The "." path passes the whole CourseItem to the LessonToString converter, with
                // the list view as its parameter.
                var lessonTypeToString = new Binding { Path = ".", Converter = LessonTypeToString, ConverterParameter = listView };
                Label lbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["WhiteColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                lbl.SetBinding(Label.TextProperty, lessonTypeToString);
                // Whether the number is read by accessibility depends on the completion value,
                // through the ShowLessonNumber converter.
                var ShowLessonNumber = Application.Current.Resources["ShowLessonNumber"] as IValueConverter;
                var showNumber = new Binding { Path = nameof(CourseItem.CompletionPercentage), Converter = (IValueConverter)ShowLessonNumber };
                lbl.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, showNumber);
                var lessonTransationBinding = new Binding { Path = ".", Converter = LessonTypeToString, ConverterParameter = listView };
                lbl.SetBinding(AutomationProperties.HelpTextProperty, lessonTransationBinding);
                lbl.IsVisible = false;
                var trigger = new Binding { Path = nameof(CourseItem.CompletionPercentage), Converter = (IValueConverter)Application.Current.Resources["ShowLessonCompletedTick"] };
                var constraint1 = new BindingCondition { Binding = trigger, Value = "False" };
                var constraint2 = new BindingCondition { Binding = new Binding { Path = nameof(CourseItem.IsLockedItem) }, Value = "False" };
                var trig = new MultiTrigger(typeof(Label));
                trig.Conditions.Add(constraint1);
                trig.Conditions.Add(constraint2);
                trig.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                lbl.Triggers.Add(trig);

                grid.Children.Add(lbl, 1, 0);

                // The thumbnail comes from ThumbUrl through the SVG source converter, with a
                // placeholder while it loads. Its opacity follows IsLockedItem, and it is wrapped
                // in a clipped frame with rounded corners.
                var rowView = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    WidthRequest = 80,
                    Margin = new Thickness(0),
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true
                };
                var svgImageSourceConverter = Application.Current.Resources["SvgImageSourceConverter"] as IValueConverter;
                Binding bindingThumbnailUrl = new Binding { Path = "ThumbUrl", Converter = svgImageSourceConverter };
                var imageOpacity = Application.Current.Resources["ImageOpacity"] as IValueConverter;
                var imageopacity = new Binding { Path = nameof(CourseItem.IsLockedItem), Converter = imageOpacity };
                rowView.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, bindingThumbnailUrl);
                rowView.LoadingPlaceholder = "resource://ValdaRen.Images.lesson_fallback_Img.svg";
                rowView.HeightRequest = 60;
                rowView.SetBinding(VisualElement.OpacityProperty, imageopacity);
                var lockedView = new Frame
                {
                    CornerRadius = 4,
                    Padding = 0,
                    Content = rowView,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                };

                grid.Children.Add(lockedView, 2, 0);

                // Shares column 2 with the thumbnail frame and was added after it, so the play
                // icon overlays the image. It is visible only when the showPlayIcon converter
                // accepts the item's LessonData.
                var playIconFrame = new Frame
                {
                    CornerRadius = 4,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };
                var ShowPlayIcon = Application.Current.Resources["showPlayIcon"] as IValueConverter;
                var showplayIcon = new Binding { Path = "LessonData", Converter = ShowPlayIcon };
                playIconFrame.SetBinding(VisualElement.IsVisibleProperty, showplayIcon);
                var playIcon = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    Source = "resource://ValdaRen.Images.lesson_play_icon.svg",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 40,
                    WidthRequest = 60,
                    Margin = new Thickness(3, 0, 0, 0)

                };
                playIconFrame.Content = playIcon;
                grid.Children.Add(playIconFrame, 2, 0);

                // Stacks the quiz header above the title in column 3.
                StackLayout indicationLayout = new StackLayout
                {
                    Spacing = 2,
                    Orientation = StackOrientation.Vertical, // <- stack vertically
                    HeightRequest = 60,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                var LessonTypeToHeaderString = (IValueConverter)App.Current.Resources["LessonTypeToHeaderString"];
                var headerText = new Binding { Path = ".", Converter = LessonTypeToHeaderString };

                var lessonQuizHeader = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = (Color)Application.Current.Resources["WhiteColor"],
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                var backGraphBinding = new Binding { Path = nameof(CourseItem.QuizSelectionColor) };
                lessonQuizHeader.SetBinding(Label.BackgroundColorProperty, backGraphBinding);
                lessonQuizHeader.SetBinding(Label.TextProperty, headerText);
                // The same converter drives both the visibility and the accessibility of the
                // header, so a hidden header is also left out of the accessibility tree.
                var showQuizBinding = (IValueConverter)App.Current.Resources["ShowQuizIndicationLabel"];
                var isVisbleBinding = new Binding { Path = ".", Converter = showQuizBinding };
                lessonQuizHeader.SetBinding(Label.IsVisibleProperty, isVisbleBinding);

                var isAccessibleBinding = new Binding { Path = ".", Converter = showQuizBinding };
                lessonQuizHeader.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, isAccessibleBinding);
                lessonQuizHeader.LineBreakMode = LineBreakMode.TailTruncation;
                lessonQuizHeader.Margin = new Thickness(0);

                indicationLayout.Children.Add(lessonQuizHeader);

                var lessonTitle = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                lessonTitle.SetBinding(Label.TextProperty, new Binding { Path = nameof(CourseItem.Title) });
                lessonTitle.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                // The title's font attributes and text color both follow the highlight flag,
                // matching the row background.
                var highLightSelectedItemFont = new Binding { Path = nameof(CourseItem.IsHighlightSelectedItem), Converter = (IValueConverter)App.Current.Resources["highLightSelectedLessonFont"] };
                lessonTitle.SetBinding(Label.FontAttributesProperty, highLightSelectedItemFont);
                var converter = (IValueConverter)App.Current.Resources["highLightSelectedLesson"];
                var titleColorBinding = new Binding { Path = nameof(CourseItem.IsHighlightSelectedItem), Converter = converter };
                lessonTitle.SetBinding(Label.TextColorProperty, titleColorBinding);
                lessonTitle.HorizontalOptions = LayoutOptions.StartAndExpand;
                lessonTitle.HeightRequest = 35;
                lessonTitle.LineBreakMode = LineBreakMode.WordWrap;
                lessonTitle.Margin = new Thickness(0);
                indicationLayout.Children.Add(lessonTitle);
                grid.Children.Add(indicationLayout, 3, 0);

                // The downloaded mark is visible, and exposed to accessibility, only when
                // showLocalLessonIndicator accepts the item's LessonData.
                var tickToDonwloadedVideo = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Margin = new Thickness(0, 0, 20, 0),
                    Aspect = Aspect.AspectFit,
                    Source = "resource://ValdaRen.Images.downloaded_lesson.svg",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Yellow
                };
                var showLocalLessonIndicatorConverter = Application.Current.Resources["showLocalLessonIndicator"] as IValueConverter;
                var showLocalLessonIndicator = new Binding { Path = "LessonData", Converter = showLocalLessonIndicatorConverter };
                tickToDonwloadedVideo.SetBinding(VisualElement.IsVisibleProperty, showLocalLessonIndicator);

                var showLocalLessonIndicatorConverterAccessible = Application.Current.Resources["showLocalLessonIndicator"] as IValueConverter;
                var showLocalLessonIndicatorAccessible = new Binding { Path = "LessonData", Converter = showLocalLessonIndicatorConverterAccessible };
                tickToDonwloadedVideo.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, showLocalLessonIndicatorAccessible);
                // The help text is resolved once, when the row is built, through
                // TranslateExtension with a null service provider.
                var downloadedString = new TranslateExtension { Text = nameof(AppResource.Downloaded) };
                tickToDonwloadedVideo.SetValue(AutomationProperties.HelpTextProperty, downloadedString.ProvideValue(null));
                grid.Children.Add(tickToDonwloadedVideo, 4, 0);

                // Each row's cell also gets the binding-context hook, which adds the Delete action
                // in downloads mode on tablets.
                var viewCell = new ViewCell { View = grid };
                viewCell.BindingContextChanged += ViewCellBindingContextChanged;
                return viewCell;
            });
            return groupDataTemplate;
        }
    }
}
