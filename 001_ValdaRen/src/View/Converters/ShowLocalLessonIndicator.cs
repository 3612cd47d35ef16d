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
        /// True for a lesson that is downloaded to the device (isLocal is Local); null and quiz rows give false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Lesson lesson = value as Lesson;
            return lesson != null && lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
