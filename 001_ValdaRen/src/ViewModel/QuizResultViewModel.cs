/*
 * Builds the result screen for a submitted quiz, using a score the caller has already computed and
 * a server response that carries the correct-answer count. The constructor stores its inputs and
 * then runs GetFinalResult at once. GetFinalResult fills the bound strings through
 * SetResultStringValues and then decides whether to report the quiz as done through the
 * UpdateSubmittedQuizStatus callback. Each string setter raises a property change, so the view
 * refreshes as each value is assigned. IsLoading is set at construction and cleared once the
 * result has been processed.
 */
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace ValdaRen.ViewModel
{
	/// <summary>
	/// Contains the logic for the view quiz results page
	/// It contains results strings that binds to view and also maintains how many quiz questions have been answered correctly
	/// </summary>
	class QuizResultViewModel : ActivityIndicatorBase, IBaseViewModel
	{
		#region Variables

		/// <summary>
		/// Callback supplied by the caller; it is invoked with the course item id given to the
		/// constructor.
		/// </summary>
		public Action<int> UpdateSubmittedQuizStatus;
		private readonly int serverCourseItemId;
		private string correctResultCountString;
		private string percentageString;
		private string resultStatusString;
		private string correctAnswerString;
		private ObservableCollection<Question> currentQuizQuestions;

		#endregion
		#region Parameters

		private IClientConfigurationManager clientConfigurationManager { get; set; }
		public int CorrectResultCount { get; set; }
		private List<SubmitAnswer> UserAnswerList { get; set; }
		public string CorrectResultCountString
		{
			get { return correctResultCountString; }
			set
			{
				correctResultCountString = value;
				RaisePropertyChanged("CorrectResultCountString");
			}
		}
		public string PercentageString
		{
			get { return percentageString; }
			set
			{
				percentageString = value;
				RaisePropertyChanged("PercentageString");
			}
		}
		public string ResultStatusString
		{
			get { return resultStatusString; }
			set
			{
				resultStatusString = value;
				RaisePropertyChanged("ResultStatusString");
			}
		}
		public string CorrectAnswerString
		{
			get { return correctAnswerString; }
			set
			{
				correctAnswerString = value;
				RaisePropertyChanged("CorrectAnswerString");
			}
		}
		public ObservableCollection<Question> CurrentQuizQuestions
		{
			get { return currentQuizQuestions; }
			set
			{
				currentQuizQuestions = value;
				RaisePropertyChanged("CurrentQuizQuestions");
			}
		}
		private Quiz SelectedQuiz { get; set; }
		private SubmitQuizResponse SubmitQuiz { get; set; }

		private double QuizScorePercentage { get; set; }

		#endregion
		#region Methods
		/// <summary>
		/// Assignment order matters: SubmitQuiz, QuizScorePercentage, UserAnswerList and the
		/// callback must all be set before the GetFinalResult call at the end, which reads them.
		/// </summary>
		public QuizResultViewModel(Quiz selectedQuiz, int serverCourseItemId, SubmitQuizResponse submitQuiz, double percentage, List<SubmitAnswer> userAnswersList, Action<int> quizAction)
		{

			SelectedQuiz = selectedQuiz;
			IsLoading = true;
			this.serverCourseItemId = serverCourseItemId;
			CorrectResultCount = 0;
			clientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
			CurrentQuizQuestions = new ObservableCollection<Question>(SelectedQuiz.QuizQuestions);
			UpdateSubmittedQuizStatus = quizAction;
			SubmitQuiz = submitQuiz;
			QuizScorePercentage = percentage;
			UserAnswerList = userAnswersList;
			GetFinalResult();
		}

		/// <summary>
		/// Calling this again repeats the whole processing, including the callback and, for
		/// non-exam quizzes, the answer submission.
		/// </summary>
		public void GetFinalResult()
		{
			GetFinalResult(serverCourseItemId);
		}

		private void GetFinalResult(int selectedQuizId)
		{
			CorrectResultCount = SubmitQuiz.TotalCorrectAnswers;

			SetResultStringValues(QuizScorePercentage);

			// An exam counts as complete only when the caller's percentage reaches the quiz pass
			// percentage; for example, 70 against a pass mark of 75 leaves the callback uncalled.
			// Other quiz types send the answers with a fixed value of 100 and always invoke the
			// callback.
			if (SelectedQuiz.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam))
			{
				if (QuizScorePercentage >= SelectedQuiz.PassPercentage)
				{
					UpdateSubmittedQuizStatus.Invoke(selectedQuizId);
				}
			}
			else
			{
				clientConfigurationManager.SubmitAnswersToQuiz(SelectedQuiz.Id, UserAnswerList, 100, SelectedQuiz.QuizType);
				UpdateSubmittedQuizStatus.Invoke(selectedQuizId);
			}

			IsLoading = false;
		}

		private void SetResultStringValues(double percentage)
		{
			try
			{
				// With 10 questions and 7 correct, the count text receives 7 and 10, and the
				// wrong-answer text receives 3.
				CorrectResultCountString = string.Format(AppResource.ResultCountString, CorrectResultCount, CurrentQuizQuestions.Count);
				PercentageString = string.Format("{0}{1}", ConversionHelper.ConvertValue<string>(percentage), "%", CultureInfo.CurrentCulture);
				CorrectAnswerString = string.Format(AppResource.WrongAnsCountText, CurrentQuizQuestions.Count - CorrectResultCount);
				// Thresholds are checked from the top down: 100 gives the perfect message and
				// replaces the wrong-answer text, 85 gives great job, exactly 50 gives well done,
				// and 49.9 falls through to the last branch.
				if (percentage == 100)
				{
					ResultStatusString = AppResource.PerfectScoreString;
					CorrectAnswerString = AppResource.PerfectScoreAnsString;
				}
				else if (percentage >= 80)
				{
					ResultStatusString = AppResource.GreatJobString;
				}
				else if (percentage >= 50)
				{
					ResultStatusString = AppResource.WellDoneString;
				}
				else
				{
					ResultStatusString = AppResource.DoBetterString;
				}
			}
			catch (Exception e)
			{
				// The exception is logged and swallowed, so strings after the failing step keep
				// their earlier values and GetFinalResult carries on.
				ExceptionHandler.HandleException("Error on QuizResultViewModel.SetResultStringValues: ", e);
			}
		}

		/// <summary>
		/// This function handle all the functionality when page view disappear
		/// </summary>
		public void OnViewDisappear()
		{
		}
		#endregion
	}
}
