using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using CarouselView.FormsPlugin.Abstractions;
using Plugin.Connectivity;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using Xamarin.Forms;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// Walks the user through a quiz's questions, one carousel page each, and keeps the option
    /// chosen on each one (Question.UserAnswer, -1 while none). Submit grades the attempt: a
    /// practice quiz against the answers it carries, an exam by the server. The result, the
    /// percentage and the answers are then handed on through IsQuizSubmittedUpdate.
    /// </summary>
    class QuizDetailsViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        #region Variables

        private readonly Quiz currentQuiz;
        private readonly CarouselViewControl quizCarousel;
        private ObservableCollection<Question> quizQuestions = new ObservableCollection<Question>();
        private int currentQuestionIndex;
        private bool isFirstQuestion;
        private bool isLastQuestion;
        private bool isNextButtonVisible;
        private bool isMultipleQuestionsForCurrentQuiz;

        #endregion

        #region Parameters

        /// <summary>
        /// The question-number labels of the carousel pages, collected by CarouselContentView
        /// while accessibility is on, so that the number of the question shown can take focus.
        /// </summary>
        public static List<Xamarin.Forms.View> QuestionsNumberLabels { get; set; }

        /// <summary>
        /// Raised once an attempt is graded, with Status Success and the quiz as the only result.
        /// </summary>
        public event ClientConstants.QuizResponseListener IsQuizSubmittedUpdate;

        public ICommand PreviousQuestionCommand { get; set; }
        public ICommand NextQuestionCommand { get; set; }
        public ICommand SubmitCommand { get; set; }

        /// <summary>
        /// The graded attempt; TotalCorrectAnswers is what the result page shows.
        /// </summary>
        public SubmitQuizResponse SubmitQuizResponse { get; private set; }

        /// <summary>
        /// Share of correct answers, 0 to 100, rounded to two decimals.
        /// </summary>
        public double QuizPercentage { get; private set; }

        /// <summary>
        /// The answer given to each question (the option index, -1 when skipped), in question
        /// order.
        /// </summary>
        public List<SubmitAnswer> UserAnswerList { get; private set; }

        public bool IsFirstQuestion
        {
            get { return isFirstQuestion; }
            set
            {
                isFirstQuestion = value;
                RaisePropertyChanged(nameof(IsFirstQuestion));
            }
        }

        public bool IsLastQuestion
        {
            get { return isLastQuestion; }
            set
            {
                isLastQuestion = value;
                RaisePropertyChanged(nameof(IsLastQuestion));
            }
        }

        public bool IsNextButtonVisible
        {
            get { return isNextButtonVisible; }
            set
            {
                isNextButtonVisible = value;
                RaisePropertyChanged(nameof(IsNextButtonVisible));
            }
        }

        public bool IsMultipleQuestionsForCurrentQuiz
        {
            get { return isMultipleQuestionsForCurrentQuiz; }
            set
            {
                isMultipleQuestionsForCurrentQuiz = value;
                RaisePropertyChanged(nameof(IsMultipleQuestionsForCurrentQuiz));
            }
        }

        private IClientConfigurationManager ClientConfigurationManager { get; set; }

        #endregion

        #region Methods

        public QuizDetailsViewModel(Quiz quiz, CarouselViewControl carousel)
        {
            currentQuiz = quiz;
            quizCarousel = carousel;
            ClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            PreviousQuestionCommand = new Command(() => MoveToQuestion(currentQuestionIndex - 1));
            NextQuestionCommand = new Command(() => MoveToQuestion(currentQuestionIndex + 1));
            SubmitCommand = new Command(SubmitQuiz);
            // Swipes move the carousel without the commands, so the page shown is followed here.
            quizCarousel.PropertyChanged += OnCarouselPropertyChanged;
            StartQuiz();
        }

        /// <summary>
        /// Loads the quiz's questions from the device and starts a fresh attempt on the first one;
        /// also used to retry. An exam with auditing on first takes the user's picture, which is
        /// uploaded on submit.
        /// </summary>
        public void StartQuiz()
        {
            IsLoading = true;
            if (currentQuiz.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam) && StringConstants.EnableExamAudit)
            {
                DependencyService.Get<IOpenCamera>().TakePicture(OnUserImageTaken);
            }
            ClientConfigurationManager.GetQuizQuestions(currentQuiz._id, OnQuizQuestionsReceived);
        }

        /// <summary>
        /// Tells the user when the camera could not take the exam picture.
        /// </summary>
        private void OnUserImageTaken(object sender, ViewEventArgs<string> viewEventArgs)
        {
            if (viewEventArgs.Status != EnumHelper.Status.Success)
            {
                Device.BeginInvokeOnMainThread(async () => await UtilityHelper.ShowErrorAlert(AppResource.CameraFailureHeader, AppResource.CameraFailureMsg, AppResource.OKTitle));
            }
        }

        /// <summary>
        /// Records the option chosen on the question shown.
        /// </summary>
        public void SaveSelectionOption(int selectedIndex)
        {
            if (currentQuestionIndex < quizQuestions.Count)
            {
                quizQuestions[currentQuestionIndex].UserAnswer = selectedIndex;
            }
        }

        /// <summary>
        /// Numbers the questions ("Question 1 of 3"), clears earlier answers and shows the first.
        /// </summary>
        private void OnQuizQuestionsReceived(object sender, ViewEventArgs<Question> viewEventArgs)
        {
            ClientConfigurationManager.UnRegisterGetQuizQuestions(OnQuizQuestionsReceived);
            Device.BeginInvokeOnMainThread(() =>
            {
                quizQuestions = viewEventArgs.Result ?? new ObservableCollection<Question>();
                for (int index = 0; index < quizQuestions.Count; index++)
                {
                    quizQuestions[index].QuestionNumberText = string.Format(CultureInfo.CurrentCulture, AppResource.QuestionCountText, index + 1, quizQuestions.Count);
                    quizQuestions[index].UserAnswer = -1;
                    quizQuestions[index].IsCorrect = false;
                    quizQuestions[index].IsExpanded = false;
                }
                currentQuiz.QuizQuestions = quizQuestions.ToList();
                IsMultipleQuestionsForCurrentQuiz = quizQuestions.Count > 1;
                quizCarousel.ItemsSource = quizQuestions;
                quizCarousel.Position = 0;
                SetCurrentQuestion(0);
                IsLoading = false;
            });
        }

        private void OnCarouselPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CarouselViewControl.Position))
            {
                SetCurrentQuestion(quizCarousel.Position);
            }
        }

        private void MoveToQuestion(int index)
        {
            if (index >= 0 && index < quizQuestions.Count)
            {
                quizCarousel.Position = index;
                SetCurrentQuestion(index);
            }
        }

        /// <summary>
        /// Updates the buttons for the question shown and gives its number the accessibility
        /// focus when the label is known.
        /// </summary>
        private void SetCurrentQuestion(int index)
        {
            currentQuestionIndex = index;
            IsFirstQuestion = index == 0;
            IsLastQuestion = index == quizQuestions.Count - 1;
            IsNextButtonVisible = index < quizQuestions.Count - 1;
            string questionNumberText = index < quizQuestions.Count ? quizQuestions[index].QuestionNumberText : null;
            QuestionsNumberLabels?.FirstOrDefault(x => (x as Label)?.Text == questionNumberText)?.Focus();
        }

        /// <summary>
        /// Grades the attempt. A practice quiz is graded here (its results page then submits it);
        /// an exam is sent to the server, after the exam photos when auditing is on, and its score
        /// and attempt count are kept on the device. An exam that cannot be sent shows an alert
        /// and stays open.
        /// </summary>
        private async void SubmitQuiz()
        {
            try
            {
                IsLoading = true;
                UserAnswerList = quizQuestions.Select(question => new SubmitAnswer { QuestionId = question.Id, Answer = question.UserAnswer }).ToList();
                if (currentQuiz.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam))
                {
                    SubmitQuizResponse response = null;
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        if (StringConstants.EnableExamAudit)
                        {
                            await ClientConfigurationManager.UploadUserImageOnExamQuiz(currentQuiz.Id);
                        }
                        response = await ClientConfigurationManager.SubmitAnswersToQuiz(currentQuiz.Id, UserAnswerList, 100, currentQuiz.QuizType);
                    }
                    if (response == null || response.Status != EnumHelper.Status.Success)
                    {
                        IsLoading = false;
                        await UtilityHelper.ShowErrorAlert(currentQuiz.Title, AppResource.SubmitExamToServiceFailedString, AppResource.OKTitle);
                        return;
                    }
                    SubmitQuizResponse = response;
                    QuizPercentage = GetPercentage(response.TotalCorrectAnswers);
                    currentQuiz.Score = QuizPercentage;
                    currentQuiz.NumOfUserAttempts++;
                    ClientConfigurationManager.UpdateLocalUserScore(QuizPercentage, currentQuiz.CourseItemId);
                    ClientConfigurationManager.UpdateExamAttempts(currentQuiz.NumOfUserAttempts, currentQuiz.CourseItemId);
                }
                else
                {
                    foreach (Question question in quizQuestions)
                    {
                        question.IsCorrect = question.UserAnswer >= 0 && question.UserAnswerExplanation.Text == question.CorrectAnswerString.Text;
                    }
                    SubmitQuizResponse = new SubmitQuizResponse
                    {
                        Status = EnumHelper.Status.Success,
                        TotalCorrectAnswers = quizQuestions.Count(question => question.IsCorrect)
                    };
                    QuizPercentage = GetPercentage(SubmitQuizResponse.TotalCorrectAnswers);
                }
                IsLoading = false;
                IsQuizSubmittedUpdate?.Invoke(this, new ViewEventArgs<Quiz>
                {
                    Status = EnumHelper.Status.Success,
                    Result = new ObservableCollection<Quiz> { currentQuiz }
                });
            }
            catch (Exception ex)
            {
                IsLoading = false;
                ExceptionHandler.HandleException("Error on QuizDetailsViewModel.SubmitQuiz", ex);
            }
        }

        /// <summary>
        /// For example, 2 correct out of 3 gives 66.67.
        /// </summary>
        private double GetPercentage(int correctAnswers)
        {
            return Math.Round(100.0 * correctAnswers / quizQuestions.Count, 2);
        }

        /// <summary>
        /// Stops listening for questions and to the carousel, and drops the collected labels.
        /// </summary>
        public void OnViewDisappear()
        {
            ClientConfigurationManager.UnRegisterGetQuizQuestions(OnQuizQuestionsReceived);
            quizCarousel.PropertyChanged -= OnCarouselPropertyChanged;
            QuestionsNumberLabels = null;
        }

        #endregion
    }
}
