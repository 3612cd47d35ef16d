/*
 * Shows the result of a submitted quiz and lets the user retry it or leave. The constructor builds
 * a QuizResultViewModel from the submission data and binds the page to it. For exam quizzes it
 * hides the retry button and the result scroll. For practice quizzes it adds one
 * QuizResultContentView per question. The caller's completion callback is kept in
 * UpdateQuizStatus, reached by the view model through updateQuizStatusAfterSubmit, and passed on
 * to the QuizDetailsView opened on retry.
 */
namespace ValdaRen.View
{
    using ValdaRen.Helpers;
    using ValdaRen.Model;
    using ValdaRen.ViewModel;
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizResultView : BaseContentView, ITrackEventListener
    {
        public Action<int> UpdateQuizStatus;
        public delegate void QuizRetryListener(object sender, ViewEventArgs<Quiz> eventArgs);
        public event QuizRetryListener QuizRetryClick;
        int CurrentServerCourseItemId;
        int CourseServerId;
        QuizResultViewModel viewModel { get; set; }

        public QuizResultView(Quiz completedQuiz, int ServerCourseItemId, SubmitQuizResponse submitQuiz, double percentage, List<SubmitAnswer> userAnsersList, Action<int> quizCompletedAction = null)
        {
            InitializeComponent();
            CourseServerId = completedQuiz.ServerCourseId;
            UpdateQuizStatus = quizCompletedAction;
            // The view model gets a lambda rather than the action itself, so it reads
            // UpdateQuizStatus when it fires and goes through the null check in
            // updateQuizStatusAfterSubmit.
            viewModel = new QuizResultViewModel(completedQuiz, ServerCourseItemId, submitQuiz, percentage, userAnsersList, (int quizId) => updateQuizStatusAfterSubmit(quizId));
            this.Title = completedQuiz.Title;            
            this.BindingContext = viewModel;
            CurrentServerCourseItemId = ServerCourseItemId;

            // Exam results offer no retry and no per-question review.
            if (completedQuiz != null && completedQuiz.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam))
            {
                RetryButton.IsVisible = false;
                ResultListScroll.IsVisible = false;
            }

            RetryButton.Clicked += async (sender, e) =>
            {
                // Pushing the new attempt before removing this page means going back from the
                // retried quiz skips the old result. The same callback is passed on, so the new
                // attempt reports to the original caller.
                await Navigation.PushAsync(new QuizDetailsView(completedQuiz, CurrentServerCourseItemId, UpdateQuizStatus));
                Navigation.RemovePage(this);
            };

            DoneButton.Clicked += async (sender, e) =>
            {
               await Navigation.PopAsync();
            };

            // Display question comments only for Practice Quiz
            if(completedQuiz != null && completedQuiz.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Practice))
            {
                // Only practice quizzes fill ResultList. For any other quiz type it stays empty.
                foreach (var question in viewModel.CurrentQuizQuestions)
                {
                    QuizResultContentView quizResultContentView = new QuizResultContentView(question);
                    ResultList.Children.Add(quizResultContentView);
                }
            }
        }

        protected override void OnAppearing()
        {
            // Passes this page to SetTrackEventListener each time it appears, before the base
            // handler runs.
            SetTrackEventListener(this);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void updateQuizStatusAfterSubmit(int quizId)
        {
            // With no callback supplied, a status update from the view model does nothing.
            if (UpdateQuizStatus != null)
            {
                UpdateQuizStatus(quizId);
            }
        }

        void ResultList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null; // de-select the row        
            // Only correctly answered questions toggle their expanded state. Clearing the
            // selection first lets the same row be tapped again.
            var item = e.Item as Question;
            if (item != null && item.IsCorrect)
                item.IsExpanded = !item.IsExpanded;
        }

        public void TrackPageVisit(double pageVisitDurationInMilliseconds = 0)
        {
            // Course item id and visit count are always sent as 0. The duration is 0 when the
            // caller passes none.
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                { StringConstants.CourseIdProperty, CourseServerId },
                { StringConstants.CourseItemIdProperty, 0 },
                { StringConstants.NumOfVisit, 0 },
                { StringConstants.PageViewEventProperty, StringConstants.CoursePageViewEvent },
                { StringConstants.PageVisitTimeSpent, pageVisitDurationInMilliseconds },
                { StringConstants.PageVisitDateStamp, UtilityHelper.GetCurrentDate(StringConstants.PageAnalyticsCurrentDateFormat) }
            };

            AnalyticsTrackLogger.LogPageViewData(properties);
        }
    }
}
