using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class LockedItemOpacity : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// A locked row's thumbnail is dimmed to half opacity.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 0.5 : 1.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
