/*
 * Turns text into a flag that is true when there is nothing to show.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class InverseStringToBooleanConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// True when the text is empty or white space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value such as a number becomes null through the as cast, so it also
            // gives true, as null does.
            return string.IsNullOrWhiteSpace(value as string);
        }

        /// <summary>
        /// ConvertBack returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
