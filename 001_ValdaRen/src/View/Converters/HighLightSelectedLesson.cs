/*
 * Colours a lesson title by whether that lesson is selected, using named colours from the app
 * resources.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class HighLightSelectedLesson : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Title colour of a lesson row: darker for the selected lesson.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true counts as selected; false, null or a non-bool value give the
            // ordinary LessonNameLabelColor.
            return value is bool isSelected && isSelected ? UtilityHelper.GetColorFromKey("LessonNameSelectedColor") : UtilityHelper.GetColorFromKey("LessonNameLabelColor");
        }

        /// <summary>
        /// One-way converter; ConvertBack returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
