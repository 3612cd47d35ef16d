using System;
using System.Globalization;
using ValdaRen.Model;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ProfiledFiedlValueFontSizeConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Editable values show in the medium size and read-only ones in the small size.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            UserProfileItem profileItem = value as UserProfileItem;
            return Device.GetNamedSize(profileItem != null && profileItem.Editable ? NamedSize.Medium : NamedSize.Small, typeof(Label));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
