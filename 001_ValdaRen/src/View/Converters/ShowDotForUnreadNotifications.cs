/*
 * Maps a notification's status number to whether the unread dot shows: the bound value is
 * converted to an int through ConversionHelper and compared with the Unread member of
 * NotificationStatus.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ShowDotForUnreadNotifications : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// True for an unread notification (status 0).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConversionHelper.ConvertValue<int>(value) == (int)EnumHelper.NotificationStatus.Unread;
        }

        /// <summary>
        /// One-way only: any value written back gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
