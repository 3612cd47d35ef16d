using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Gives the opposite of a bool; any other value, null included, gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
        #endregion
    }
}
