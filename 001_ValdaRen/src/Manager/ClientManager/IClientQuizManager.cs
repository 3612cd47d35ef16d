using ValdaRen.Helpers;
using ValdaRen.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ClientManager
{
    // The client manager provides a definitive set of methods to access other manager functionalities.
    public interface IClientQuizManager
    {
        /// <summary>
        /// Get quiz questions from database as well as from service
        /// </summary>
        /// <param name="quizId">quiz Identifier</param>
        void GetQuizQuestions(int quizId);

        /// <summary>
        /// Call back excecuted on completion of getting quiz questions
        /// </summary>
        event ClientConstants.QuizQuestionsResponseListener ViewQuizQuestionsListener;

        /// <summary>
        /// To push a quiz complete status to offline queue/sync/api call
        /// </summary>
        /// <param name="quizList">Quiz list with quiz ids and pass/fail flags</param>
        Task<EnumHelper.Status> PushQuizStatus(List<CourseItem> quizList);

        /// <summary>
        /// Supplies the login manager used for the quiz submission and upload calls.
        /// </summary>
        void SetLoginObjectType(IClientLoginManager loginObject);

        /// <summary>
        /// Submit the user responses for quiz
        /// </summary>
        /// <param name="quizId">quiz Identifier for which the answer is to be submitted</param>
        /// <param name="submitAnswers">List of choices made by user for each question</param>
        /// <returns>Success or failure result (It also has Properties (response string and response code if exsits) if user tries to submit again or unexpected behavour )</returns>
        Task<SubmitQuizResponse> SubmitAnswersToQuiz(int quizId, List<SubmitAnswer> submitAnswers, double completionPercentage, int quizType);

        /// <summary>
        /// To save user response for quiz attempt
        /// </summary>
        /// <param name="quizId">Quiz Identifier for which answer is submitted</param>
        /// <param name="submitAnswer">List of choices made by user for each question</param>
        /// <returns>Success or Faliure</returns>
        EnumHelper.Status SaveUserQuizAttempt(int quizId, List<SubmitAnswer> submitAnswer, double completionPercentage);

        /// <summary>
        /// To update questions marks of exam
        /// </summary>
        /// <param name="score">Score for quiz that is submitted</param>
        /// <param name="quizId">Quiz Identifier for which answer is submitted</param>
        void UpdateLocalUserScore(double score, int quizId);

        /// <summary>
        /// To get number of quiz questions by quiz identifier
        /// </summary>
        /// <param name="quizId">Quiz Identifier</param>
        /// <returns>Total number of questions</returns>
        int GetNumberOfQuizQuestions(int quizId);

        /// <summary>
        /// Uploading user profile image on AWS
        /// </summary>
        /// <see cref="AWSExamUploadService"/>
        /// <param name="quizId">Quiz identifier for which user image is uploaded</param>
        /// <returns>Success or Failure result</returns>
        Task<EnumHelper.Status> UploadUserImageOnExamQuiz(int quizId);

        /// <summary>
        /// To update user's current exam attempts locally if we get attempts response as 0 from service then this method is called
        /// </summary>
        /// <param name="userAttempts">User Attempts count send by server</param>
        /// <param name="quizId">Quiz identifier</param>
        void UpdateExamAttempts(int userAttempts, int quizId);

        /// <summary>
        /// To delete temporary user images uploaded during exam or quiz attempt.
        /// </summary>
        void DeleteTempUserImagesForExam();
    }
}
