/*
 * Declares local storage of quizzes per course and questions per quiz, plus the user's scores,
 * attempts and submitted answers.
 */
using System.Collections.Generic;
using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
    public interface IDBQuizManager
    {     
        List<Quiz> GetAllQuizzes(int courseId);

        void InsertOrUpdateQuizzes(List<Quiz> quizzes, int courseId);

        List<Question> GetQuizQuestions(int quizId);

        void InsertOrUpdateQuizQuestions(List<Question> quizQuestions, int quizId);

        void DeleteQuizzes(List<Quiz> quizList);

        void DeleteQuestions(List<Question> questionList);

        void UpdateLocalUserScore(double score,int quizId);

        void UpdateExamAttempts(int userAttempts, int quizId);

        int GetNumberOfQuizQuestions(int quizId);

        /// <summary>
        /// Stores one attempt with its answers and completion percentage for a quiz.
        /// </summary>
        void SaveUserQuizAttempt(int quizId, List<SubmitAnswer> submitAnswers, double completionPercentage);

        /// <summary>
        /// Returns unsynced answers grouped in a dictionary with int keys, for the given course
        /// items.
        /// </summary>
        Dictionary<int, List<SubmitAnswer>> GetAllNotSyncedCourseQuiz(List<CourseItem> courseItems);
    } 
}
