using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Manager.Firebase;
using ValdaRen.Manager.Interfaces;
using ValdaRen.Model;
using ValdaRen.Services;
using ValdaRen.View.ContentViews;
using ValdaRen.ViewModel;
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
        private int CourseId;
        private Quiz SelectedQuiz;
        private int lastLessonIndex = -1;
        private int CurrentServerCourseItemId;
        LessonsViewModel lessonsViewModel;
        private int SelectedItemIndex = 0;
        private int courseItemId;
        private string pageEventName;
        private bool firstApiCall;
        private double height, width;
        private bool isDownloadsView = false;
        private bool isNaviagtedtoForumsView = false;
        private bool isExternalWebView = false;
        public LessonsView(Course courseObj, CourseItem courseItem = null)
        {
            InitializeComponent();
            // The downloads frame stays hidden until OnLessonsLoaded has chosen an item to show.
            DownloadsFrame.IsVisible = false;
            lessonsViewModel = new LessonsViewModel(this, Navigation, courseObj, courseItem);
            BindingContext = lessonsViewModel;
            // A course already resolved by the view model replaces the passed object, and CourseId
            // is read from the resolved one.
            if (lessonsViewModel.SelectedCourse != null)
            {
                courseObj = lessonsViewModel.SelectedCourse;
            }
            CourseId = courseObj.Id;
            lessonsViewModel.CourseObj = courseObj;
            DownloadsFrame.IsVisible = false;
            lessonsViewModel.IsLoading = true;
            RegisterEvents();
            var TapCertificate = new TapGestureRecognizer();
            TapCertificate.Tapped += ShowCertificate_clicked;
            CertificateStack.GestureRecognizers.Add(TapCertificate);
            if (courseObj.Name != null)
            {
                lessonsViewModel.Title = courseObj.Name;
            }
            firstApiCall = true;
        }
        public LessonsView(CourseItem courseItem = null)
        {
            InitializeComponent();
            lessonsViewModel = new LessonsViewModel(courseItem);
            BindingContext = lessonsViewModel;
            RegisterEvents();
            // The flag is set after RegisterEvents. The handlers only read it later, at bind time
            // or on tap.
            isDownloadsView = true;
            lessonsViewModel.Title = ValdaRen.LocResources.AppResource.DownloadsMenuTitle;
            if (courseItem != null)
            {
                OnLessonsLoaded(null, true);
            }
        }
        public void RegisterEvents()
        {
            ExternalWebViewStackLayout.IsVisible = false;
            StartQuizBtn.Clicked += StartQuizBtn_Clicked;
            QuizStack.IsVisible = false;
            // Tapping a row clears every highlight first, so exactly one item stays highlighted.
            // It also stops the view model timer and hides the next-lesson loader.
            listView.ItemTapped += (sender, e) =>
            {
                LessonTitle.LineBreakMode = LineBreakMode.TailTruncation;
                lessonsViewModel.StopTimer();
                lessonsViewModel.ShowingNextLessonLoader = false;
                foreach (CourseItem course in lessonsViewModel.CombinedItems)
                {
                    course.IsHighlightSelectedItem = false;
                }
                var selectedCourseItem = (CourseItem)e.Item;
                courseItemId = selectedCourseItem.Id;
                CurrentServerCourseItemId = selectedCourseItem.Id;
                SelectedItemIndex = lessonsViewModel.CombinedItems.IndexOf(selectedCourseItem);
                lessonsViewModel.SelectedItemType = selectedCourseItem.ItemType;
                // IndexOf returns -1 for an item not in the list. The upper-bound check alone does
                // not exclude that value.
                if (SelectedItemIndex < lessonsViewModel.CombinedItems.Count)
                {
                    if (lessonsViewModel.CombinedItems[SelectedItemIndex].ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                    {
                        lastLessonIndex = SelectedItemIndex;
                    }
                    lessonsViewModel.CombinedItems[SelectedItemIndex].IsHighlightSelectedItem = true;
                }
                ShowDataView(selectedCourseItem, true);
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
            lessonsViewModel.IsLessonAvailableUpdate += UpdateLessonAvailableStatus;
            lessonsViewModel.lessonViewDataListener += OnLessonsLoaded;
            lessonsViewModel.ShowLoginViewOnTokenFailure += ShowLoginView;
            var TapComment = new TapGestureRecognizer();
            TapComment.Tapped += CommentTapGestureRecognizer_Tapped;
            commentBtn.GestureRecognizers.Add(TapComment);
            // On reconnect, background sync is started so that changes made offline are sent.
            CrossConnectivity.Current.ConnectivityChanged += async (sender, args) =>
            {
                if (args.IsConnected)
                {
                    SyncManager.StartBackgroundTask();
                }
            };
        }
        private void ViewCellBindingContextChanged(object sender, EventArgs e)
        {
            // The swipe Delete action is added only for downloads on tablets. It binds to the
            // page's view model DeleteCommand with the row item as its parameter.
            if (isDownloadsView && Device.Idiom == TargetIdiom.Tablet)
            {
                var Delete = new MenuItem
                {
                    Text = ValdaRen.LocResources.AppResource.Delete,
                };
                Delete.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.DeleteCommand", source: this));
                Delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                ((ViewCell)sender).ContextActions.Add(Delete);
            }
        }
        private void CommentTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Before opening the forum, playback is paused when the selected lesson's file
                // extension fails the format check, so the video does not keep playing behind the
                // forum.
                if (SelectedItemIndex < lessonsViewModel.CombinedItems.Count())
                {
                    var data = lessonsViewModel.CombinedItems[SelectedItemIndex].LessonData;
                    if (data != null)
                    {
                        string extension = UtilityHelper.GetFilename(data.LessonContentUrl);
                        // The extension is the text after the last dot. With no dot, LastIndexOf
                        // gives -1 and the whole filename is checked.
                        if (!UtilityHelper.CheckFileFormat(extension.Substring(extension.LastIndexOf(".") + 1)))
                        {
                            DependencyService.Get<IOpenUrl>().PauseVideo();
                        }
                    }
                }
                var forumsView = new ForumsView(lessonsViewModel.CourseItem);
                Navigation.PushAsync(forumsView);
                isNaviagtedtoForumsView = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on LessonsView.CommentTapGestureRecognizer_Tapped ", ex);
            }
        }
        private async void StartQuizBtn_Clicked(object sender, EventArgs e)
        {
            if (lessonsViewModel.CourseObj != null && SelectedQuiz != null && SelectedQuiz.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam) && lessonsViewModel.CombinedItems != null)
            {
                // An exam stays locked while any lesson or practice quiz (QuizType 0) is below
                // 100% completion. Quiz items with null QuizData would throw here, since the
                // filter dereferences it for every quiz item.
                if (lessonsViewModel.CombinedItems.Where(ci => (ci.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson) || (ci.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz) && ci.QuizData.QuizType == 0)) && ci.CompletionPercentage < 100).Count() > 0)
                {
                    await UtilityHelper.ShowErrorAlert(string.Empty, ValdaRen.LocResources.AppResource.UnlockQuizMessage, ValdaRen.LocResources.AppResource.OKTitle);
                }
                else
                {
                    string quizDetailsString;
                    // Attempts are exhausted when the allowed count is less than or equal to the
                    // used count. For example, 3 allowed and 3 used shows the previous score
                    // instead of starting a new attempt.
                    if (SelectedQuiz.NumOfAllowedAttempts <= SelectedQuiz.NumOfUserAttempts)
                    {
                        quizDetailsString = string.Format(ValdaRen.LocResources.AppResource.ExamPreviousAttemptScore, SelectedQuiz.Score, CultureInfo.CurrentCulture);
                        // The passing-score line is appended only when the last score is below the
                        // pass percentage. A passed exam shows just the score.
                        if (SelectedQuiz.Score < SelectedQuiz.PassPercentage)
                        {
                            quizDetailsString += string.Format(ValdaRen.LocResources.AppResource.ExamPassingScoreText, SelectedQuiz.PassPercentage, CultureInfo.CurrentCulture);
                        }
                        await UtilityHelper.ShowErrorAlert(string.Empty, string.Format(ValdaRen.LocResources.AppResource.ExamQuizReattempt, SelectedQuiz.NumOfAllowedAttempts, CultureInfo.CurrentCulture) + Environment.NewLine + quizDetailsString, ValdaRen.LocResources.AppResource.OKTitle);
                    }
                    else
                    {
                        // Connectivity is checked only on the exam path, after the lock and
                        // attempt checks. Practice quizzes open through the else branch without
                        // this check.
                        if (!CrossConnectivity.Current.IsConnected)
                        {
                            await UtilityHelper.ShowErrorAlert(@SelectedQuiz.Title, ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.None, ErrorHelper.StatusCodes.No_Internet_Connectivity), ValdaRen.LocResources.AppResource.OKTitle);
                            return;
                        }
                        // Leftover temporary user images are removed before a new audited exam
                        // starts, so images from an earlier attempt are not mixed in.
                        if (StringConstants.EnableExamAudit)
                        {
                            lessonsViewModel.DeleteTempUserImagesForExam();
                        }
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

        private void updateQuizCompletedStatus(int quizId)
        {
            try
            {
                // The match needs both the id and the Quiz item type, because a lesson and a quiz
                // may share the same Id value.
                var currentCourseItem = lessonsViewModel.CombinedItems.FirstOrDefault(p => p.Id == quizId && p.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz));
                if (currentCourseItem != null)
                {
                    currentCourseItem.CompletionPercentage = 100;
                    // Locks are refreshed after setting 100% so that an exam gated on this quiz
                    // can unlock without reloading.
                    lessonsViewModel.UpdateIsLockedProperty();
                    lessonsViewModel.UpdateCourseCompletionPercentage();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on LessonsView.updateQuizCompletedStatus ", ex);
            }
        }

        public void OnLessonsLoaded(object sender, bool isLessonDataLoaded)
        {
            try
            {
                bool displayNextLesson = false;
                // With an empty list nothing is selected and IsLoading stays true. The downloads
                // constructor also reaches this method with an empty list when no item is passed.
                if (lessonsViewModel.CombinedItems.FirstOrDefault() != null)
                {
                    CourseItem courseItem = lessonsViewModel.CombinedItems.FirstOrDefault();
                    if (lessonsViewModel.CourseObj != null)
                    {
                        // The item to open is chosen in order: a pending next-lesson item first,
                        // then the course's last lesson if it is still in the list, then the first
                        // item.
                        if (lessonsViewModel.CourseObj.LastLessonId != null)
                        {
                            courseItem = lessonsViewModel.CombinedItems.FirstOrDefault(x => x.Id == lessonsViewModel.CourseObj.LastLessonId);
                            if (courseItem == null)
                            {
                                courseItem = lessonsViewModel.CombinedItems.FirstOrDefault();
                            }
                        }
                    }
                    lessonsViewModel.ShowingNextLessonLoader = false;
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
                    // IndexOf returns -1 when the next-lesson item is not an element of
                    // CombinedItems. Max clamps it to 0 so the indexer below does not throw,
                    // although the first row then gets the highlight.
                    SelectedItemIndex = Math.Max(lessonsViewModel.CombinedItems.IndexOf(courseItem), 0);
                    if (courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                    {
                        lastLessonIndex = SelectedItemIndex;
                    }
                    // Scrolling is skipped when the chosen item is already the first row, since it
                    // is already in view.
                    if (lessonsViewModel.CombinedItems.FirstOrDefault() != courseItem)
                    {
                        listView.ScrollTo(courseItem, ScrollToPosition.Center, false);
                    }
                    lessonsViewModel.CombinedItems[SelectedItemIndex].IsHighlightSelectedItem = true;
                    lessonsViewModel.CourseContentSelectedItem = courseItem;
                    CurrentServerCourseItemId = courseItem.Id;
                    if (courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Lesson))
                    {
                        ExternalWebViewStackLayout.IsVisible = true;
                        QuizStack.IsVisible = false;
                        downloadStack.IsVisible = true;
                        lessonsViewModel.IsLoading = false;
                        // A lesson whose download is still running shows the progress indicator
                        // instead of hiding it.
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
                    // The visit is tracked only when this call is not flagged as
                    // data-already-loaded. The downloads constructor passes true, so opening a
                    // single download records no visit.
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
        /// Assumes data.QuizData is non-null. The Id assignment dereferences it before the null
        /// check below, so the check cannot guard it.
        /// </summary>
        private void LoadQuiz(CourseItem data)
        {
            SelectedQuiz = data.QuizData;
            // The quiz takes the course item's Id, which is the id later passed back to
            // updateQuizCompletedStatus.
            SelectedQuiz.Id = data.Id;
            lessonsViewModel.ShowMaximizeButton = false;
            lessonsViewModel.ShowSwipeUpButton = false;
            lessonsViewModel.CourseItem = data;
            if (SelectedQuiz != null)
            {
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
                    // The exam support text depends on whether a certificate is available for this
                    // course.
                    QuizSupportMessageLbl.Text = lessonsViewModel.CertificateAvailable ? ValdaRen.LocResources.AppResource.ExamQuizStartSupportMessage : ValdaRen.LocResources.AppResource.ExamQuizStartSupportMessage1;
                    StartQuizBtn.Text = ValdaRen.LocResources.AppResource.Proceed;
                    StartQuizBGImage.Source = "resource://ValdaRen.Images.exam_start_icon.svg";
                }

                SelectedQuiz.ServerCourseId = data.ServerCourseId;
                data.QuizData.Title = data.Title;
                SetLayout(data);
                // When accessibility is on, focus moves to the start button so screen readers
                // announce the quiz action.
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
        /// back navigation entirely: false is returned without popping it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                var confirmationPopupView = PopupNavigation.Instance.PopupStack.FirstOrDefault();
                if (confirmationPopupView is MandatoryProfileFieldsPopupView)
                {
                    return false;
                }
                else
                {
                    Navigation.PopPopupAsync();
                    return true;
                }
            }
            // Before leaving, the view model is notified and the web view is cleared from its
            // container, so no page content keeps running.
            lessonsViewModel.OnViewDisappear();
            if (WebViewStackLayout != null && WebViewStackLayout.Children != null)
            {
                WebViewStackLayout.Children.Clear();
                webview = null;
            }
            return base.OnBackButtonPressed();

        }
    }
}
