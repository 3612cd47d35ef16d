using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace ValdaRen.Model
{
    /// <summary>
    /// The content of a quiz course item. Id is the server id of the quiz (the course item's Id);
    /// the local key is _id.
    /// </summary>
    public class Quiz
    {
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public int Id { get; set; }

        /// <summary>
        /// Local key (_id) of the course.
        /// </summary>
        [ForeignKey(typeof(Course))]
        public int CourseId { get; set; }

        /// <summary>
        /// Local key (_id) of the course item.
        /// </summary>
        [ForeignKey(typeof(CourseItem))]
        public int CourseItemId { get; set; }
        public int ServerCourseId { get; set; }
        public string Title { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }

        /// <summary>
        /// An EnumHelper.QuizType value.
        /// </summary>
        public int QuizType { get; set; }
        public double PassPercentage { get; set; }
        public double Score { get; set; }
        public string TotalScore { get; set; }
        public int NumOfAllowedAttempts { get; set; }
        public int NumOfUserAttempts { get; set; }
        public string QuestionIds { get; set; }
        public bool IsCertificationKc { get; set; }
        public bool IsShuffleQuestions { get; set; }
        public int MaxQuestionsOnShuffle { get; set; }
        public bool IsAnswerCorrectnessHidden { get; set; }
        public string MessageOnQuizEnd { get; set; }
        public int ReminderBeforeDays { get; set; }
        public bool IsSurvey { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Question> QuizQuestions { get; set; }

        /// <summary>
        /// True when the server fields of both quizzes are equal. The user's score and attempts
        /// are not compared.
        /// </summary>
        public bool Compare(Quiz obj)
        {
            if (obj != null)
            {
                if (Id == obj.Id &&
                    Title == obj.Title &&
                    StartTime == obj.StartTime &&
                    EndTime == obj.EndTime &&
                    QuizType == obj.QuizType &&
                    PassPercentage == obj.PassPercentage &&
                    TotalScore == obj.TotalScore &&
                    NumOfAllowedAttempts == obj.NumOfAllowedAttempts &&
                    QuestionIds == obj.QuestionIds &&
                    IsShuffleQuestions == obj.IsShuffleQuestions &&
                    MaxQuestionsOnShuffle == obj.MaxQuestionsOnShuffle &&
                    MessageOnQuizEnd == obj.MessageOnQuizEnd)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
