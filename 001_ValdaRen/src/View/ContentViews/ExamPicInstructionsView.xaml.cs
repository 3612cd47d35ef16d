/*
 * Shows instructions for taking an exam photo, fills in the first rule's text from a localized
 * format string, and on the start click runs whatever callback the hosting page assigned.
 */
using ValdaRen.LocResources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExamPicInstructionsView : ContentView
    {
        public ExamPicInstructionsView()
        {
            InitializeComponent();
            // The resource's {0} and {1} placeholders receive bold open and close tags.
            ExamCaptureRule1.Text = string.Format(AppResource.ExamPicRule1, "<b>", "</b>");
        }
        public Action InovkeStartExamQuiz;
        public void Start_Clicked(object sender, EventArgs e)
        {
            // If no host assigned the callback, the click does nothing.
            if (InovkeStartExamQuiz != null)
                InovkeStartExamQuiz();
        }
    }
}
