using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace ValdaRen.Model
{
    /// <summary>
    /// A quiz question. AnswerOptions is a JSON array whose entries are either the option text or
    /// an object with Text and ImageUrl; Answer is JSON of the correct option: its index, its text
    /// or such an object (empty for exams, which the server grades). UserAnswer is the index of
    /// the option the user chose.
    /// </summary>
    public class Question : INotifyPropertyChanged
    {
        private int userAnswer;
        private bool isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public int Id { get; set; }

        /// <summary>
        /// Local key (_id) of the quiz.
        /// </summary>
        [ForeignKey(typeof(Quiz))]
        public int QuizId { get; set; }
        public int QuestionTypeId { get; set; }
        public string QuestionContent { get; set; }
        public string AnswerOptions { get; set; }
        public string Answer { get; set; }

        public int UserAnswer
        {
            get { return userAnswer; }
            set { userAnswer = value; RaisePropertyChanged("UserAnswer"); RaisePropertyChanged("UserAnswerExplanation"); }
        }
        public bool IsCorrect { get; set; }
        public bool IsShuffleAnswers { get; set; }

        [Ignore]
        public string QuestionNumberText { get; set; }

        [Ignore]
        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; RaisePropertyChanged("IsExpanded"); }
        }

        /// <summary>
        /// The options parsed from AnswerOptions; empty when there are none.
        /// </summary>
        public List<Option> AnswerOptionsList
        {
            get
            {
                List<Option> options = new List<Option>();
                if (!string.IsNullOrWhiteSpace(AnswerOptions))
                {
                    foreach (JToken option in JArray.Parse(AnswerOptions))
                    {
                        options.Add(ToOption(option));
                    }
                }
                return options;
            }
        }

        /// <summary>
        /// The correct option parsed from Answer; an option with no text when it is not known.
        /// </summary>
        public Option CorrectAnswerString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Answer))
                {
                    return new Option();
                }
                JToken answer = JToken.Parse(Answer);
                if (answer.Type == JTokenType.Integer)
                {
                    return OptionAt((int)answer);
                }
                return ToOption(answer);
            }
        }

        /// <summary>
        /// The option the user chose; an option with no text when none was chosen.
        /// </summary>
        public Option UserAnswerExplanation => OptionAt(UserAnswer);

        private Option OptionAt(int index)
        {
            List<Option> options = AnswerOptionsList;
            return index >= 0 && index < options.Count ? options[index] : new Option();
        }

        private static Option ToOption(JToken option)
        {
            return option.Type == JTokenType.Object ? option.ToObject<Option>() : new Option { Text = option.ToString() };
        }

        public void RaisePropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// One answer option of a question: its text and, optionally, an image.
    /// </summary>
    public class Option
    {
        public string Text { get; set; }
        public string ImageUrl { get; set; }
    }
}
