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
        /// A completed course shows the certificate unlocked, any other the lock.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? IconConstantsHelper.UnlockImage : IconConstantsHelper.LockImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
