/*
 * Runs a quiz in a carousel bound to QuizDetailsViewModel and pushes a QuizResultView once the
 * view model reports a successful submission. The constructor takes the quiz directly or, failing
 * that, from a course item of the quiz type. It also keeps the lesson list and course, so a
 * completed quiz can mark its lesson done and recompute the course percentage. The submission
 * handler is detached after the results page is pushed and reattached on retry, so each attempt
 * opens one results page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabletQuizDetailsView : ContentView
    {
        Course selectedCourse = null;
        ObservableCollection<MasterDetailMenuItem> courseLessons = null;
        /// <summary>
        /// Stays 0 unless a course item is passed, and is handed to the results page.
        /// </summary>
        int ServerCourseItemId = 0;
        /// <summary>
        /// Called when a retry starts on an exam-type quiz.
        /// </summary>
        public Action<Quiz> UpdateQuizCompletedAction;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Landscape (wider than tall) hides the navigation bar; portrait or square shows it.
            if (width > height)
            {
                NavigationPage.SetHasNavigationBar(this, false);

            }
            else
            {
                NavigationPage.SetHasNavigationBar(this, true);
            }
        }
        private QuizDetailsViewModel quizViewModel { get; set; }
        public TabletQuizDetailsView()
        {
            InitializeComponent();
        }

        public TabletQuizDetailsView(CourseItem combineData = null, Quiz quiz = null, ObservableCollection<MasterDetailMenuItem> lessonItemsList = null, Course course = null, Action<Quiz> quizCompletedAction = null)
        {
            InitializeComponent();

            var selectedQuiz = quiz;
            courseLessons = lessonItemsList;
            selectedCourse = course;
            UpdateQuizCompletedAction = quizCompletedAction;
            // The course item is used only when no quiz was given and its type equals the quiz
            // module type; its server course id is copied onto the quiz data.
            if (selectedQuiz == null && combineData != null && combineData.QuizData != null && combineData.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Quiz))
            {
                selectedQuiz = combineData.QuizData;
                selectedQuiz.ServerCourseId = combineData.ServerCourseId;
            }
            // If no quiz could be resolved, no view model or binding context is set.
            if (selectedQuiz != null)
            {
                carousel.ItemTemplate = new DataTemplate(typeof(CarouselContentView));
                if (combineData != null)
                    selectedQuiz.Title = combineData.Title;
                quizViewModel = new QuizDetailsViewModel(selectedQuiz, carousel);
                this.BindingContext = quizViewModel;
                quizViewModel.IsQuizSubmittedUpdate += IsQuizSubmittedUpdate;
                if (combineData != null)
                    ServerCourseItemId = combineData.Id;
            }
        }

        /// <summary>
        /// Event Fired On Completion of Quiz (To show Results)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="viewEventArgs"></param>
        async void IsQuizSubmittedUpdate(object sender, ViewEventArgs<Quiz> viewEventArgs)
        {
            if (viewEventArgs.Status == EnumHelper.Status.Success)
            {
                // The lambda lets the results page mark the matching lesson as completed.
                QuizResultView quizResultView = new QuizResultView(viewEventArgs.Result.FirstOrDefault(), ServerCourseItemId, quizViewModel.SubmitQuizResponse, quizViewModel.QuizPercentage, quizViewModel.UserAnswerList, (quizId)=> { updateQuizCompletedStatus(quizId); });
                quizResultView.QuizRetryClick += QuizRetryClicked;
                await Navigation.PushAsync(quizResultView);
                // Detaching here stops further submission events from pushing more results pages
                // until QuizRetryClicked attaches the handler again.
                quizViewModel.IsQuizSubmittedUpdate -= IsQuizSubmittedUpdate;

            }
        }
        private void updateQuizCompletedStatus(int quizId)
        {
           // The lesson is found by an Id equal to the quiz id; with no list or no match nothing
           // is updated.
           var quizlesson = courseLessons?.FirstOrDefault(p => p.Id == quizId );
           if (quizlesson == null)
               return;

            quizlesson.CompletionPercentage = 100;
            updateCourseCompletionPercentage();
        }
        /// <summary>
        /// Updates the course completion percentage from the completed lessons
        /// </summary>
        public void updateCourseCompletionPercentage()
        {
            if (selectedCourse != null)
            {
                // Percentage of lessons at exactly 100, e.g. 3 of 4 lessons gives 3 / 4 * 100 =
                // 75.
                var completedQuizzes = ((double)courseLessons.Where(CI => CI.CompletionPercentage == 100).Count() / (double)courseLessons.Count) * 100;
                selectedCourse.CompletionPercentage = completedQuizzes;
            }
        }
        /// <summary>
        /// Event Fired On Clicking Retry Button in Quiz Results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        void QuizRetryClicked(object sender, ViewEventArgs<Quiz> eventArgs)
        {
            var quiz = eventArgs.Result.FirstOrDefault();
            if (quiz != null)
                if (quiz.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam) && UpdateQuizCompletedAction != null)
                    UpdateQuizCompletedAction(quiz);
            // The quiz is restarted before the handler is reattached, so the next submission shows
            // results again.
            quizViewModel.StartQuiz();
            quizViewModel.IsQuizSubmittedUpdate += IsQuizSubmittedUpdate;
        }
    }

}
