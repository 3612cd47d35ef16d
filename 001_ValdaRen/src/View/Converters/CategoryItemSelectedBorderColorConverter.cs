using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class CategoryItemSelectedBorderColorConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// The selected category is outlined in the app colour; the others use the category border colour.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isSelected && isSelected ? ColorConstants.AppHeaderColor : UtilityHelper.GetColorFromKey("CategoryBorderColor");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
