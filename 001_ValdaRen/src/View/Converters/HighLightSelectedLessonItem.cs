using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class HighLightSelectedLessonItem : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// The selected row takes LessonsListSelectedColor, every other row LessonsListBackgroundColor, as CourseContentModelTablet colours its items.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? UtilityHelper.GetColorFromKey("LessonsListSelectedColor") : UtilityHelper.GetColorFromKey("LessonsListBackgroundColor");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
