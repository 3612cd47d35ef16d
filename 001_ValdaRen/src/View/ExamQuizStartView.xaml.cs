/*
 * Hosts the start screen for an exam quiz. The constructor places an ExamQuizView in ExamStack.
 * When that view's start callback fires, the page either swaps in ExamPicInstructionsView (when
 * StringConstants.EnableExamAudit is set) or goes straight to QuizDetailsView. Opening
 * QuizDetailsView pushes it and then removes this page, so going back from the details page skips
 * this start screen. Quiz results from the details page are passed on to the optional
 * UpdateQuizResultStatus action.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExamQuizStartView : ContentPage
    {
        Quiz Quiz { get; set; }
        public System.Action<int> UpdateQuizResultStatus;
        int serverCourseid;

        public ExamQuizStartView(Quiz quiz,int ServerCourseItemId,string courseName,bool certificateAvailable, System.Action<int> quizAction = null)
        {
            InitializeComponent();
            Quiz = quiz;
            serverCourseid = ServerCourseItemId;
            UpdateQuizResultStatus = quizAction;
            var examQuizView = new ExamQuizView(quiz, courseName, certificateAvailable)
            { InovkeStartExamQuiz = () => { StartExamQuiz(); } };
            ExamStack.Children.Add(examQuizView);
        }

        async void StartExamQuiz()
        {
            if (StringConstants.EnableExamAudit)
            {
                var picview = new ExamPicInstructionsView()
                { InovkeStartExamQuiz = () => { ShowQuizDetailsView(); } };
                // RemoveAt(0) drops the ExamQuizView that the constructor added, so only the
                // instructions view stays on screen; this relies on that view being the first
                // child.
                ExamStack.Children.RemoveAt(0);
                ExamStack.Children.Add(picview);
                UtilityHelper.AnimateView(ExamStack, this.FlowDirection);
            }
            else
            {
                ShowQuizDetailsView();
            }
        }

        async void ShowQuizDetailsView()
        {
            var quizDetailsView = new QuizDetailsView(Quiz, serverCourseid, null)
            { UpdateQuizResultStatus = (quizId) => { UpdateQuizCompletedStatus(quizId); } };
            await Navigation.PushAsync(quizDetailsView);
            Navigation.RemovePage(this);
        }

        void UpdateQuizCompletedStatus(int quizId)
        {
            // quizAction defaults to null, so forwarding is skipped when the caller passes no
            // callback.
            if (UpdateQuizResultStatus != null)
            {
                UpdateQuizResultStatus(quizId);
            }
        }
    }
}
