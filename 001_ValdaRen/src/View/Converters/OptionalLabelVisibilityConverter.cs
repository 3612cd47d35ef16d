using System;
using System.Globalization;
using ValdaRen.Model;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class OptionalLabelVisibilityConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// The optional label shows on editable fields that need not be filled in.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            UserProfileItem profileItem = value as UserProfileItem;
            return profileItem != null && profileItem.Editable && !profileItem.Mandatory;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
