using ValdaRen.Helpers;

namespace ValdaRen.Model
{
    /// <summary>
    /// The user's answer to one question: the server question id and the index of the chosen
    /// option.
    /// </summary>
    public class SubmitAnswer
    {
        public int QuestionId { get; set; }
        public int Answer { get; set; }
    }

    /// <summary>
    /// The server's reply to submitted quiz answers.
    /// </summary>
    public class SubmitQuizResponse
    {
        public EnumHelper.Status Status { get; set; }
        public int TotalCorrectAnswers { get; set; }
    }
}
