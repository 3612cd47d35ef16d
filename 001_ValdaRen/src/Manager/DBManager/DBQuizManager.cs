/*
 * Reads and writes quizzes, their questions, user scores, attempt counts and submitted answers
 * through a lazily created singleton bound to DBAccessLayer.Instance. List reads copy the layer's
 * results into new lists, and deletes use the layer's generic delete keyed by table name. The
 * remaining calls pass their arguments straight through. DBManagerError is rethrown unchanged
 * where a try block exists; GetNumberOfQuizQuestions has none, so its errors also pass through
 * directly.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using ValdaRen.Manager.ErrorManager;

namespace ValdaRen.Manager.DBManager
{
    public class DBQuizManager : IDBQuizManager
    {
        internal const string LOG_TAG = "DBConfigurationManager ";
        public DBAccessLayer dbAccessLayer { get; set; }

        private DBQuizManager()
        {
            this.dbAccessLayer = DBAccessLayer.Instance;
        }

        private static readonly Lazy<DBQuizManager> DBQuiz = new Lazy<DBQuizManager>(() =>
        {
            return new DBQuizManager();
        });

        public static DBQuizManager Instance
        {
            get
            {
                return DBQuiz.Value;
            }
        }

        /// <summary>
        ///     Deletes the questions from the Question List.
        /// </summary>
        /// <param name="questionList">QuestionList to be deleted.</param>
        public void DeleteQuestions(List<Question> questionList)
        {
            try
            {
                dbAccessLayer.delete("Question", questionList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void UpdateLocalUserScore(double score, int quizId)
        {
            try
            {
                // The score is a double stored against the quiz id; the argument order is score
                // first and quizId second, both here and at the layer.
                dbAccessLayer.UpdateLocalUserScore(score, quizId);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public int GetNumberOfQuizQuestions(int quizId)
        {
            return dbAccessLayer.GetNumberOfQuizQuestions(quizId);
        }

        /// <summary>
        ///     Deletes the quizzes.
        /// </summary>
        /// <param name="quizList">QuizList to be deleted.</param>
        public void DeleteQuizzes(List<Quiz> quizList)
        {
            try
            {
                // Deletion goes through the generic delete keyed by the Quiz table name.
                dbAccessLayer.delete("Quiz", quizList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public List<Quiz> GetAllQuizzes(int courseId)
        {
            List<Quiz> quizList = new List<Quiz>();
            try
            {
                // Copying into a fresh list gives the caller its own list; a null from the layer
                // would make AddRange throw ArgumentNullException.
                quizList.AddRange(dbAccessLayer.GetCourseQuizzes(courseId));
            }
            catch (DBManagerError)
            {
                throw;
            }
            return quizList;
        }

        public List<Question> GetQuizQuestions(int quizId)
        {
            List<Question> quizQuestions = new List<Question>();
            try
            {
                quizQuestions.AddRange(dbAccessLayer.GetQuizQuestions(quizId));
            }
            catch (DBManagerError)
            {
                throw;
            }
            return quizQuestions;
        }

        public void InsertOrUpdateQuizzes(List<Quiz> quizzes, int courseId)
        {
            try
            {
                // The whole list and its course id go to the layer in one call.
                dbAccessLayer.InsertOrUpdateQuizzes(quizzes, courseId);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void InsertOrUpdateQuizQuestions(List<Question> quizQuestions, int quizId)
        {
        }

        public void SaveUserQuizAttempt(int quizId, List<SubmitAnswer> submitAnswers, double completionPercentage)
        {
            try
            {
                // The answers and the completion percentage are stored together in one layer call
                // for the given quiz.
                dbAccessLayer.SaveUserQuizAttempt(quizId, submitAnswers, completionPercentage);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public Dictionary<int, List<SubmitAnswer>> GetAllNotSyncedCourseQuiz(List<CourseItem> courseItems)
        {
            try
            {
                // The layer's dictionary is returned as is, without the copy that the list reads
                // make. Its int keys and answer lists are whatever the layer builds from
                // courseItems.
                return dbAccessLayer.GetAllNotSyncedCourseQuiz(courseItems);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void UpdateExamAttempts(int userAttempts, int quizId)
        {
            try
            {
                // As with UpdateLocalUserScore, the value comes first and quizId second.
                dbAccessLayer.UpdateExamAttempts(userAttempts, quizId);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }
    }
}
