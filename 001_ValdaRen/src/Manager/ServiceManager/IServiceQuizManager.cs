using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ValdaRen.Model;
using ValdaRen.Helpers;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Exam and quiz submissions.
    /// </summary>
    public interface IServiceQuizManager
    {
        /// <summary>
        /// Sends answers for a quiz and returns the server's result.
        /// </summary>
        Task<SubmitQuizResponse> SubmitAnswersToQuiz(int quizId, List<SubmitAnswer> submitAnswers);

        /// <summary>
        /// Uploads the user image to the specified quizId exam.
        /// </summary>
        /// <returns>The user image on exam quiz.</returns>
        /// <param name="quizId">Quiz identifier.</param>
        /// <param name="imageDataStreamList">Image data stream list.</param>
        Task<EnumHelper.Status> UploadUserImageOnExamQuiz(int quizId, List<Stream> imageDataStreamList);
    }
}
