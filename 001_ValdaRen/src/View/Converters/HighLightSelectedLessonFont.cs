/*
 * Sets a lesson title's weight from the row's selected flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class HighLightSelectedLessonFont : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// The selected lesson's title is bold.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives Bold; null or any non-bool value leaves the title at normal
            // weight.
            return value is bool isSelected && isSelected ? FontAttributes.Bold : FontAttributes.None;
        }

        /// <summary>
        /// ConvertBack is not supported and returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
