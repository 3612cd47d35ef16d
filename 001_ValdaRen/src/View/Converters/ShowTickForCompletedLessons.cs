/*
 * Turns a lesson's completion percentage into whether the tick shows, with the same threshold of
 * 100 as ShowLessonNumberForIncompleteLessons: 99.5 shows the number and 100 the tick.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ShowTickForCompletedLessons : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// True once the completion percentage reaches 100.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values past 100, such as 120, also show the tick.
            return ConversionHelper.ConvertValue<double>(value) >= 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
