using System.Collections.Generic;
using System.ComponentModel;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace ValdaRen.Model
{
    /// <summary>
    /// A course: its server fields, its local state and its children. The server id is Id; the
    /// local key is _id.
    /// </summary>
    public class Course : INotifyPropertyChanged
    {
        private double completionPercentage;
        private bool registrationStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }

        /// <summary>
        /// Server id (ProductId in the server's JSON).
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Logo { get; set; }
        public string Url { get; set; }
        public string contentURL { get; set; }
        public string Level { get; set; }
        public string Grade { get; set; }
        public string Status { get; set; }
        public bool Offline { get; set; }

        public double CompletionPercentage
        {
            get { return completionPercentage; }
            set
            {
                completionPercentage = value;
                RaisePropertyChanged("CompletionPercentage");
                RaisePropertyChanged("ProgressBoxWidthRequest");
            }
        }

        public int CourseItemCount { get; set; }

        /// <summary>
        /// True once the user is registered for the course.
        /// </summary>
        public bool RegistrationStatus
        {
            get { return registrationStatus; }
            set { registrationStatus = value; RaisePropertyChanged("RegistrationStatus"); }
        }

        /// <summary>
        /// Server id of the lesson opened last; null when none was opened.
        /// </summary>
        public int? LastLessonId { get; set; }
        public int EntitiesSyncCounter { get; set; }

        /// <summary>
        /// True when the course items must be taken in order (each unlocks the next).
        /// </summary>
        public bool LearningFlowType { get; set; }
        public string VideoLessonToken { get; set; }

        /// <summary>
        /// Unix time in seconds until which VideoLessonToken is valid.
        /// </summary>
        public double TokenValidTime { get; set; }
        public int CertificateAvailable { get; set; }
        public string CertificateUrl { get; set; }

        /// <summary>
        /// Name of the category the course is shown under; not stored, as a course can be in
        /// several categories.
        /// </summary>
        [Ignore]
        public string CategoryName { get; set; }

        /// <summary>
        /// Width of the progress bar track, shared by every course row.
        /// </summary>
        public static double ProgressStackWidth { get; set; }

        /// <summary>
        /// Width of the filled part of the progress bar.
        /// </summary>
        public double ProgressBoxWidthRequest => ProgressStackWidth * CompletionPercentage / 100;

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<CourseItem> CourseItemList { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Lesson> CourseLessons { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Quiz> CourseQuizzes { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<CategoryCourse> CategoryCourses { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<JobCourse> JobCourses { get; set; }

        /// <summary>
        /// True when the server fields of both courses are equal.
        /// </summary>
        public bool Compare(Course course)
        {
            if (course != null)
            {
                if (Id == course.Id &&
                    Name == course.Name &&
                    Description == course.Description &&
                    Logo == course.Logo &&
                    CompletionPercentage == course.CompletionPercentage &&
                    CourseItemCount == course.CourseItemCount &&
                    RegistrationStatus == course.RegistrationStatus)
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
