using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class RepliesCountToGridHeightConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// A row with replies sizes to its content; with no replies it collapses to a height of 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConversionHelper.ConvertValue<int>(value) > 0 ? GridLength.Auto : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
