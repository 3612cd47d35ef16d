using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class RemoveBoldForActionPerformedNotifications : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// A notification whose action was performed shows in plain text; the others stay bold.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConversionHelper.ConvertValue<int>(value) == (int)EnumHelper.NotificationStatus.ActionPerformed ? FontAttributes.None : FontAttributes.Bold;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
