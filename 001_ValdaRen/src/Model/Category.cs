using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.Model
{
    /// <summary>
    /// A course category, linked to its courses through CategoryCourse rows. The server id is Id;
    /// the local key is _id.
    /// </summary>
    public class Category : INotifyPropertyChanged
    {
        private bool isSelected;
        private Color categoryBackgroundColor;
        private Color categoryTextColor;

        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }

        /// <summary>
        /// Server id (CategoryId in the server's JSON).
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Logo { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Name as shown in the category list.
        /// </summary>
        [Ignore]
        public string DisplayName { get; set; }

        /// <summary>
        /// True for the category whose courses are shown; a selected category's button is drawn
        /// dark with light text.
        /// </summary>
        [Ignore]
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
                CategoryBackgroundColor = UtilityHelper.GetColorFromKey(isSelected ? "CategoryBorderColor" : "WhiteColor");
                CategoryTextColor = UtilityHelper.GetColorFromKey(isSelected ? "WhiteColor" : "CategoryBorderColor");
            }
        }

        [Ignore]
        public Color CategoryBackgroundColor
        {
            get { return categoryBackgroundColor; }
            set { categoryBackgroundColor = value; RaisePropertyChanged("CategoryBackgroundColor"); }
        }

        [Ignore]
        public Color CategoryTextColor
        {
            get { return categoryTextColor; }
            set { categoryTextColor = value; RaisePropertyChanged("CategoryTextColor"); }
        }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<CategoryCourse> categoryCourses { get; set; }

        /// <summary>
        /// True when both categories have the same server fields and hold the same courses (by
        /// server course id).
        /// </summary>
        public bool Compare(Category category)
        {
            if (category != null)
            {
                if (Id == category.Id &&
                    Name == category.Name &&
                    Description == category.Description &&
                    Logo == category.Logo &&
                    CourseIds().SequenceEqual(category.CourseIds()))
                {
                    return true;
                }
            }
            return false;
        }

        private IEnumerable<int> CourseIds()
        {
            return (categoryCourses ?? new List<CategoryCourse>()).Where(c => c.Course != null).Select(c => c.Course.Id).OrderBy(id => id);
        }

        public void RaisePropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
