/*
 * Turns a job's apply status into whether the applied button shows.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class JobAppliedBtnVisibilityBooleanConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// True once the job is applied for.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The enum member goes through the same helper as the bound value, so both are
            // compared as int; only Applied gives true and any other status gives false.
            return ConversionHelper.ConvertValue<int>(value) == ConversionHelper.ConvertValue<int>(EnumHelper.JobApplyStatus.Applied);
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
