/*
 * Binding converter that maps a course's completion flag to the certificate's unlocked or locked
 * icon; only the forward direction produces a value.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class CertificateImageConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// A completed course shows the certificate unlocked; otherwise it shows the lock.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true unlocks, so null, a false flag or any non-bool value all give the
            // lock image.
            return value is bool isCompleted && isCompleted ? IconConstantsHelper.UnlockImage : IconConstantsHelper.LockImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
