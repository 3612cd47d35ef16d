using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ShowLessonNumberForIncompleteLessons : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// True until the lesson is complete (below 100), when the number gives way to the tick.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConversionHelper.ConvertValue<double>(value) < 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
