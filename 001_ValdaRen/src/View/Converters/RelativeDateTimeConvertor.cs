using System;
using System.Globalization;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class RelativeDateTimeConvertor : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Tells how long ago a UTC time was, in the largest whole unit: "5 minutes ago",
        /// "1 hour ago", "Yesterday", "3 months ago". Less than a second ago, or a time in the
        /// future, gives "Now".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan elapsed = DateTime.UtcNow - ConversionHelper.ConvertValue<DateTime>(value);
            if (elapsed.TotalSeconds < 1)
            {
                return AppResource.DateTimeDefaultMessage;
            }
            if (elapsed.TotalMinutes < 1)
            {
                return FormatElapsed(elapsed.Seconds, AppResource.DateTimeSecondAgoMessage, AppResource.DateTimeSecondsAgoMessage);
            }
            if (elapsed.TotalHours < 1)
            {
                return FormatElapsed(elapsed.Minutes, AppResource.DateTimeMinuteAgoMessage, AppResource.DateTimeMinutesAgoMessage);
            }
            if (elapsed.TotalDays < 1)
            {
                return FormatElapsed(elapsed.Hours, AppResource.DateTimeHourAgoMessage, AppResource.DateTimeHoursAgoMessage);
            }
            if (elapsed.TotalDays < 2)
            {
                return AppResource.DateTimeYesterday;
            }
            if (elapsed.TotalDays < 30)
            {
                return FormatElapsed(elapsed.Days, AppResource.DateTimeDayAgoMessage, AppResource.DateTimeDaysAgoMessage);
            }
            if (elapsed.TotalDays < 365)
            {
                return FormatElapsed(elapsed.Days / 30, AppResource.DateTimeMonthAgoMessage, AppResource.DateTimeMonthsAgoMessage);
            }
            return FormatElapsed(elapsed.Days / 365, AppResource.DateTimeYearAgoMessage, AppResource.DateTimeYearsAgoMessage);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion

        /// <summary>
        /// One unit takes the singular text and more take the plural, e.g. 1 gives "1 day ago".
        /// </summary>
        private static string FormatElapsed(int count, string singular, string plural)
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} {1}", count, count == 1 ? singular : plural);
        }
    }
}
