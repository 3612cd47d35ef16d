using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ExpandNotificationMessage : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// The highlighted (tapped) announcement shows its whole message; the others are cut to one line.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isSelected && isSelected ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
