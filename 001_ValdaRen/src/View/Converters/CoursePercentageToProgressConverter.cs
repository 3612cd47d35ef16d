/*
 * Maps a course percentage to the 0-to-1 fraction a progress bar takes.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class CoursePercentageToProgressConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Turns a percentage into a progress fraction, so 40 gives 0.4.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // No clamping is done here: 150 gives 1.5 and -20 gives -0.2.
            return ConversionHelper.ConvertValue<double>(value) / 100;
        }

        /// <summary>
        /// One-way only: converting back always gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
