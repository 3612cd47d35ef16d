/*
 * Binding converter showing a course item's one-based position in the ListView passed as the
 * parameter; a null value or parameter gives an empty string.
 */
using System;
using System.Linq;
using System.Globalization;
using Xamarin.Forms;
using ValdaRen.Model;

namespace ValdaRen.View.Converters
{
    public class LessonIdToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string lessonID = string.Empty;
            if (value != null && parameter != null)
            {
                CourseItem selectedItem = value as CourseItem;
                // Items are matched by _courseItemid, and the ItemsSource must hold only
                // CourseItem objects or Cast throws.
                int position = ((ListView)parameter).ItemsSource.Cast<CourseItem>().ToList().FindIndex(c => c._courseItemid == selectedItem._courseItemid);

                // Index 0 shows "1"; an item not found (-1) shows "0".
                lessonID = (++position).ToString();
            }
            return lessonID;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
