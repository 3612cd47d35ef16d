/*
 * Decides whether a lesson shows the on-device indicator by comparing its isLocal number with the
 * Local member of LessonStatus, which ConversionHelper converts to an int.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using ValdaRen.Model;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ShowLocalLessonIndicator : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// True for a lesson stored on the device.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a Lesson, null included, gives false before the comparison runs.
            return value is Lesson lesson && lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
