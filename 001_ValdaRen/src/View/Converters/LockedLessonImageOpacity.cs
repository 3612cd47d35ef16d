/*
 * Gives a lesson thumbnail's opacity from its locked flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class LockedLessonImageOpacity : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// A locked lesson's thumbnail is dimmed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The branches are the double 0.5 and the int 1; the conditional operator widens 1 to
            // double, so both results are doubles.
            return value is bool isLocked && isLocked ? 0.5 : 1;
        }

        /// <summary>
        /// ConvertBack returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
