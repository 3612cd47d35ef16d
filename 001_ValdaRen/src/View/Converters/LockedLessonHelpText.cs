/*
 * Gives the screen reader a lesson's lock state as localized text from AccessibilityResource.
 */
using System;
using System.Globalization;
using ValdaRen.LocResources;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class LockedLessonHelpText : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Screen-reader hint of a lesson row: locked or unlocked.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true reads as locked; false, null or a non-bool value is announced as
            // unlocked.
            return value is bool isLocked && isLocked ? AccessibilityResource.Locked : AccessibilityResource.Unlocked;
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
