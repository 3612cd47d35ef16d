using System;
using System.Globalization;
using ValdaRen.LocResources;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class LockedItemHelpText : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Screen readers hear whether the row is locked.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? AccessibilityResource.Locked : AccessibilityResource.Unlocked;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
