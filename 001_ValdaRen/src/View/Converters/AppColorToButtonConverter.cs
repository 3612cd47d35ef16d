using System;
using System.Globalization;
using System.Collections.Generic;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class AppColorToButtonConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// A shown icon has its black (#000000) recoloured to the app colour; a hidden one gets no replacements.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Dictionary<string, string> replaceMap = new Dictionary<string, string>();
            if (value is bool isVisible && isVisible)
            {
                replaceMap.Add("#000000", StringConstants.AppPrimaryColor);
            }
            return replaceMap;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
