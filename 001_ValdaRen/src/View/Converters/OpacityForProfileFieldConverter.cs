using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class OpacityForProfileFieldConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Editable fields are drawn in full; read-only ones are dimmed. ConvertArrayToString tells them apart by this opacity.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool editable && editable ? 1 : 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
