/*
 * Binding converter mapping a selection flag to a list-item color: the app header color when true,
 * a light gray resource color when false.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class LanguageListItemSelectionConverter : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast needs a boolean; null or any other type throws.
            return !(bool)value ? UtilityHelper.GetColorFromKey("LightGrayColor") : ColorConstants.AppHeaderColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
        #endregion
    }
}
