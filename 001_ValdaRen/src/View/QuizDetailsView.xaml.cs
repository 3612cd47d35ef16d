/*
 * Runs a quiz as a carousel page. The constructor builds a view model around the quiz and the
 * carousel, and answer picks are passed on to that model. On a successful submission the page
 * pushes a result page and removes itself. The submitted-update handler is attached in OnAppearing
 * and detached on disappearing, after submission, or when the parent is cleared. Size changes
 * toggle the navigation bar and broadcast the new size through a static callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.ViewModel;

namespace ValdaRen.View
{
    public partial class QuizDetailsView : BaseContentView, ITrackEventListener
    {
        /// <summary>
        /// Passed on to the result page; stays -1 only until the constructor assigns it.
        /// </summary>
        int currentServerCourseItemId = -1;
        public Action<int> UpdateQuizResultStatus;
        /// <summary>
        /// Static, so it is shared by every instance; OnDisappearing sets it to null so earlier
        /// subscribers stop getting sizes.
        /// </summary>
        internal static Action<double, double> OnCarouselContentViewChanged;
        int courseServerId;
        private QuizDetailsViewModel QuizViewModel { get; set; }
        /// <summary>
        /// Starts at 0, so the first positive size always counts as a change.
        /// </summary>
        private double width = 0;
        private double height = 0;

        public QuizDetailsView(Quiz quiz, int serverCourseItemId, Action<int> quizAction = null)
        {
            InitializeComponent();
            courseServerId = quiz.ServerCourseId;
            carousel.ItemTemplate = new DataTemplate(typeof(CarouselContentView));
            QuizViewModel = new QuizDetailsViewModel(quiz, carousel);
            BindingContext = QuizViewModel;
            Title = quiz.Title;
            currentServerCourseItemId = serverCourseItemId;
            UpdateQuizResultStatus = quizAction;
        }

        void AnsPicker_CheckedChanged(object sender, int e)
        {
            QuizViewModel.SaveSelectionOption(e);
        }

        async void IsQuizSubmittedUpdate(object sender, ViewEventArgs<Quiz> viewEventArgs)
        {
            if (viewEventArgs.Status == EnumHelper.Status.Success)
            {
                // Only the first quiz in the result is shown; the callback relays the completed
                // quiz id to UpdateQuizResultStatus.
                var quizResultView = new QuizResultView(viewEventArgs.Result.FirstOrDefault(), currentServerCourseItemId, QuizViewModel.SubmitQuizResponse,
                QuizViewModel.QuizPercentage, QuizViewModel.UserAnswerList, (quizId) => UpdateQuizCompletedStatus(quizId));
                await Navigation.PushAsync(quizResultView);
                //remove page to avoid back navigation here
                Navigation.RemovePage(this);
                // Detaching here keeps a repeated event from pushing a second result page.
                QuizViewModel.IsQuizSubmittedUpdate -= IsQuizSubmittedUpdate;
            }   
        }

        void UpdateQuizCompletedStatus(int quizId)
        {
            UpdateQuizResultStatus?.Invoke(quizId);
        }

        protected override void OnAppearing()
        {
            this.SetTrackEventListener(this);
            base.OnAppearing();
            QuizViewModel.IsQuizSubmittedUpdate += IsQuizSubmittedUpdate;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            OnCarouselContentViewChanged = null;
            QuizViewModel.IsQuizSubmittedUpdate -= IsQuizSubmittedUpdate;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Non-positive sizes are ignored, and an unchanged size is skipped, so 800x400
            // reported twice notifies subscribers once.
            if(width > 0 && height > 0)
            {
                if (width != this.width || height != this.height)
                {
                    this.width = width;
                    this.height = height;
                   
                    // Landscape (width greater than height) hides the navigation bar, while square
                    // or portrait shows it.
                    if(width > height)
                    {
                        NavigationPage.SetHasNavigationBar(this, false);
                    }
                    else
                    {
                        NavigationPage.SetHasNavigationBar(this, true);
                    }
                    OnCarouselContentViewChanged?.Invoke(width, height);
                }
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet ();
            // A null parent means the page has left the navigation stack, so the handler is
            // detached and the view model is told the view is gone.
            if (Parent == null)
            {
                QuizViewModel.IsQuizSubmittedUpdate -= IsQuizSubmittedUpdate;
                QuizViewModel.OnViewDisappear();
            }
        }

        public void TrackPageVisit(double pageVisitDurationInMilliseconds = 0)
        {
            AnalyticsTrackLogger.LogPageViewData(new Dictionary<string, object>
            {
                { StringConstants.CourseIdProperty, courseServerId },
                { StringConstants.CourseItemIdProperty, 0},
                { StringConstants.NumOfVisit, 0},
                { StringConstants.PageViewEventProperty, StringConstants.CoursePageViewEvent},
                { StringConstants.PageVisitTimeSpent, pageVisitDurationInMilliseconds},
                { StringConstants.PageVisitDateStamp, UtilityHelper.GetCurrentDate(StringConstants.PageAnalyticsCurrentDateFormat)}
            });
        }
    }
}
