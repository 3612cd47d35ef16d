/*
 * Turns a job's apply status into whether the apply message shows.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class JobAppliedMessageVisibilityBooleanConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// True while applying and once applied, when the apply message shows.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The test is made against NotApplied, so Applying, Applied and any other status give
            // true; only NotApplied gives false.
            return ConversionHelper.ConvertValue<int>(value) != ConversionHelper.ConvertValue<int>(EnumHelper.JobApplyStatus.NotApplied);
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
