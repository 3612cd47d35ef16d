/*
 * Builds a read-only result card for one quiz question. The constructor sets the question number,
 * wraps the question's HTML in a page whose images shrink to the view width, and fills the
 * correct-answer and user-answer rows, each with text and an optional image. InitializeComponent
 * must run first because the named controls come from the XAML.
 */
using ValdaRen.Model;
using ValdaRen.Resource;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizResultContentView : ContentView
    {
        public QuizResultContentView(Question question)
        {
            InitializeComponent();
            QuestionNumber.Text = question.QuestionNumberText;
            // Replace is used rather than string.Format because the CSS braces would make Format
            // throw. Null content gives an empty body.
            QuestionContentLabel.Source = new HtmlWebViewSource
            {
                Html =
@"
<html>
<head>
    <meta charset = ""UTF-8"" >
    <meta name=""viewport"" id=""viewport"" content=""width=device-width,user-scalable=no"">
    <style text=""text/css"">         
        img {
            max-width: 100%;
            vertical-align: middle;
            margin: 8px 0;
        }  
    </style> 
</head>
<body style=""background-color: #00000000;"">    
        {0}    
</body>
</html>"
.Replace("{0}", question.QuestionContent ?? "")
            };
            // Disabled so the web view doesn't respond to user input.
            QuestionContentLabel.IsEnabled = false;

            // The image is shown only when a URL exists, and the text is set in either case.
            if (question.CorrectAnswerString.ImageUrl != null)
            {
                CorrectAnswerImage.IsVisible = true;
                CorrectAnswerImage.Source = question.CorrectAnswerString.ImageUrl;
            }
            else
            {
                CorrectAnswerImage.IsVisible = false;
            }
            CorrectAnswerText.Text = question.CorrectAnswerString.Text;


            if (question.UserAnswerExplanation.ImageUrl != null)
            {
                UserAnswerImage.IsVisible = true;
                UserAnswerImage.Source = question.UserAnswerExplanation.ImageUrl;
            }
            else
            {
                UserAnswerImage.IsVisible = false;
            }
            UserAnswerText.Text = question.UserAnswerExplanation.Text;

        }
    }
}
