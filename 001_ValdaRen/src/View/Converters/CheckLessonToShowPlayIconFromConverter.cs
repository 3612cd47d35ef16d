using System;
using System.Globalization;
using ValdaRen.Model;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class CheckLessonToShowPlayIconFromConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Video and audio lessons show the play icon over their thumbnail; documents, links and a null lesson do not.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Lesson lesson = value as Lesson;
            return lesson != null && (lesson.FileType == "Video" || lesson.FileType == "Audio");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
