using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class LanguageSelectionConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Text colour to go with LanguageListItemSelectionConverter's background: white on the
        /// app colour of the selected language, black on the grey of the others.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isSelected && isSelected ? Color.White : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
