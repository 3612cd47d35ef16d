using System.Collections.ObjectModel;
using System.ComponentModel;
using ValdaRen.LocResources;
using ValdaRen.View.ContentViews;
using Xamarin.Forms;

namespace ValdaRen.Model
{
    /// <summary>
    /// A course on the downloads page: a group of the course's downloaded lessons, which holds
    /// its CourseItems only while it is expanded.
    /// </summary>
    public class DownloadedCourse : ObservableCollection<CourseItem>
    {
        private bool expanded;

        public DownloadedCourse(bool expanded)
        {
            Expanded = expanded;
        }

        /// <summary>
        /// Server id of the course.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string ThumbUrl { get; set; }

        /// <summary>
        /// The course's downloaded lessons.
        /// </summary>
        public ObservableCollectionExtended<CourseItem> CourseItems { get; set; } = new ObservableCollectionExtended<CourseItem>();

        /// <summary>
        /// Setting it fills the group with CourseItems, or empties it.
        /// </summary>
        public bool Expanded
        {
            get { return expanded; }
            set
            {
                expanded = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Expanded"));
                OnPropertyChanged(new PropertyChangedEventArgs("CourseNameFont"));
                OnPropertyChanged(new PropertyChangedEventArgs("RotationDegrees"));
                OnPropertyChanged(new PropertyChangedEventArgs("ExpandbuttonName"));
                Clear();
                if (expanded)
                {
                    foreach (CourseItem courseItem in CourseItems)
                    {
                        Add(courseItem);
                    }
                }
            }
        }

        public FontAttributes CourseNameFont => Expanded ? FontAttributes.Bold : FontAttributes.None;

        /// <summary>
        /// Rotation of the expand arrow.
        /// </summary>
        public double RotationDegrees => Expanded ? 0 : 180;

        /// <summary>
        /// Accessible name of the expand arrow: what tapping it does.
        /// </summary>
        public string ExpandbuttonName => Expanded ? AccessibilityResource.AccordianCollapseName : AccessibilityResource.AccordianExpandName;
    }
}
