using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class EntryLineColorConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// A valid entry keeps the usual line colour; an invalid one shows the error colour.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isValid && !isValid ? UtilityHelper.GetColorFromKey("ErrorTextColor") : UtilityHelper.GetColorFromKey("ProfileEntryBarColor");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
