using System.Collections.Generic;
using System.ComponentModel;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Xamarin.Forms;

namespace ValdaRen.Model
{
    /// <summary>
    /// One entry of a course's content: a lesson, a quiz or the certificate (ItemType, an
    /// EnumHelper.CourseItemType value). Id is the server id of the lesson or quiz; the local key
    /// is _courseItemid, stored in the column _id.
    /// </summary>
    public class CourseItem : INotifyPropertyChanged
    {
        private double completionPercentage;
        private bool isHighlightSelectedItem;
        private bool isLockedItem;
        private Color quizSelectionColor;

        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement, Column("_id")]
        public int _courseItemid { get; set; }
        public int Id { get; set; }
        public int ItemType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ThumbUrl { get; set; }
        public int DisplayOrder { get; set; }

        public double CompletionPercentage
        {
            get { return completionPercentage; }
            set { completionPercentage = value; RaisePropertyChanged("CompletionPercentage"); }
        }

        /// <summary>
        /// An EnumHelper.SyncState value.
        /// </summary>
        public int SyncStateEnum { get; set; }
        public int ServerCourseId { get; set; }

        /// <summary>
        /// Local key (_id) of the course.
        /// </summary>
        [ForeignKey(typeof(Course))]
        public int CourseId { get; set; }

        [ManyToOne]
        public Course Course { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All)]
        public Lesson LessonData { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All)]
        public Quiz QuizData { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ForumComment> commentList { get; set; }

        [Ignore]
        public bool IsHighlightSelectedItem
        {
            get { return isHighlightSelectedItem; }
            set { isHighlightSelectedItem = value; RaisePropertyChanged("IsHighlightSelectedItem"); }
        }

        /// <summary>
        /// True while the item cannot be opened yet (serial learning flow).
        /// </summary>
        [Ignore]
        public bool IsLockedItem
        {
            get { return isLockedItem; }
            set { isLockedItem = value; RaisePropertyChanged("IsLockedItem"); }
        }

        [Ignore]
        public Color QuizSelectionColor
        {
            get { return quizSelectionColor; }
            set { quizSelectionColor = value; RaisePropertyChanged("QuizSelectionColor"); }
        }

        /// <summary>
        /// True when the server fields of both items are equal.
        /// </summary>
        public bool Compare(CourseItem courseItem)
        {
            if (courseItem != null)
            {
                if (Id == courseItem.Id &&
                    ItemType == courseItem.ItemType &&
                    Title == courseItem.Title &&
                    Description == courseItem.Description &&
                    ThumbUrl == courseItem.ThumbUrl &&
                    DisplayOrder == courseItem.DisplayOrder &&
                    CompletionPercentage == courseItem.CompletionPercentage)
                {
                    return true;
                }
            }
            return false;
        }

        public void RaisePropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
