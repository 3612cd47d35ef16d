/*
 * Turns a job's apply status into whether the in-progress button shows.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class JobApplyingBtnVisibilityBooleanConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// True while the application is being sent.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the Applying status gives true, so for the same bound status this button and
            // the one for Applied never show together.
            return ConversionHelper.ConvertValue<int>(value) == ConversionHelper.ConvertValue<int>(EnumHelper.JobApplyStatus.Applying);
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
