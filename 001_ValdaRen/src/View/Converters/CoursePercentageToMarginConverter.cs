using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class CoursePercentageToMarginConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// A completed course (100 or more) shows the tick before the text, so the text gets a small gap on its leading side; otherwise no margin.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConversionHelper.ConvertValue<double>(value) >= 100 ? new Thickness(5, 0, 0, 0) : new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
