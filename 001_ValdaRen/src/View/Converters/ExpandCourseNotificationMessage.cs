/*
 * Picks a notification message's line-break mode from its notification type id.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ExpandCourseNotificationMessage : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Announcements show their whole message; other notifications are cut to one line.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is read as an int and compared with the Announcement member of
            // EnumHelper.NotificationType, so every other id gives TailTruncation.
            return ConversionHelper.ConvertValue<int>(value) == (int)EnumHelper.NotificationType.Announcement ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
        }

        /// <summary>
        /// Unused in reverse; returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
