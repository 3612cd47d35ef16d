using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace ValdaRen.Model
{
    /// <summary>
    /// An entry of a course's content list on the course content pages: it wraps the course item
    /// (CourseMenuItem) with what the list shows. ItemType is an EnumHelper.CourseItemType value.
    /// </summary>
    public class MasterDetailMenuItem : INotifyPropertyChanged
    {
        private double completionPercentage;
        private Color bgColor;
        private bool isHighlightSelectedItem;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public string Title { get; set; }
        public string IconSource { get; set; }
        public int ItemType { get; set; }

        /// <summary>
        /// The page that shows the item.
        /// </summary>
        public Type TargetType { get; set; }
        public CourseItem CourseMenuItem { get; set; }

        public double CompletionPercentage
        {
            get { return completionPercentage; }
            set { completionPercentage = value; RaisePropertyChanged("CompletionPercentage"); }
        }

        public Color BgColor
        {
            get { return bgColor; }
            set { bgColor = value; RaisePropertyChanged("BgColor"); }
        }

        public bool IsHighlightSelectedItem
        {
            get { return isHighlightSelectedItem; }
            set { isHighlightSelectedItem = value; RaisePropertyChanged("IsHighlightSelectedItem"); }
        }

        public void RaisePropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
