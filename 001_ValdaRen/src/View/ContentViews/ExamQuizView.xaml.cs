/*
 * Fills the exam intro screen from a quiz: the rule texts, the previous score, the question count
 * and the start button's label. Pressing the button only invokes InovkeStartExamQuiz, so the host
 * view must assign that callback.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Globalization;
using ValdaRen.Manager;
using ValdaRen.Model;
using ValdaRen.LocResources;
using ValdaRen.Helpers;

namespace ValdaRen.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExamQuizView : ContentView
    {
        public Action InovkeStartExamQuiz;

		public ExamQuizView (Quiz examQuiz, string courseName, bool certificateAvailable)
		{
			InitializeComponent ();

            // The pass percentage goes into a rule text, which differs by whether a certificate is
            // offered.
            string examRule3 = string.Format(certificateAvailable ? AppResource.ExamRuleQuiz : AppResource.ExamRuleQuizNoCertificate, examQuiz.PassPercentage, CultureInfo.CurrentCulture);

            // The previous score shows only when at least one attempt is used and more remain; for
            // example, 1 of 3 shows it, while 0 or 3 of 3 do not.
            if (examQuiz.NumOfUserAttempts > 0 && examQuiz.NumOfUserAttempts < examQuiz.NumOfAllowedAttempts)
            {
                PreviousScoreText.Text = string.Format(AppResource.ExamPreviousAttemptScore, examQuiz.Score, CultureInfo.InvariantCulture);
            }

            // The question count comes from the default client, looked up by the quiz id.
            var examQuizQuestions = ClientAbstractionLayer.Instance().GetDefaultClient().GetNumberOfQuizQuestions(examQuiz._id);
            
            quizQuestionTxt.Text = $"{examQuizQuestions} {AppResource.QuestionsTxt}";

            // The course name is wrapped in bold tags.
            ExamRule1.Text = string.Format(AppResource.ExamRule1, "<b>", courseName, "</b>");
            ExamRule3.Text = examRule3;

            // With exam audit enabled, the button reads as "next" with an arrow instead of "start
            // exam".
            if (StringConstants.EnableExamAudit)
            {
                StartQuizBtn.Text = AppResource.NextBtnString;
                NextArrow.IsVisible = true;
            }
            else
            {
                StartQuizBtn.Text = AppResource.StartExamQuizTxt;
                NextArrow.IsVisible = false;
            }
        }

        public void Start_Clicked(object sender, EventArgs e)
        {
            // This does nothing if no callback is assigned.
            InovkeStartExamQuiz?.Invoke();
        }
	}
}
