using System;
using System.Globalization;
using ValdaRen.LocResources;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class TranslateText : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Looks the text up as an AppResource key, spaces removed ("First Name" looks up FirstName); text that is no key is shown as it is.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return AppResource.ResourceManager.GetString(text.Replace(" ", string.Empty), CultureInfo.CurrentCulture) ?? text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
