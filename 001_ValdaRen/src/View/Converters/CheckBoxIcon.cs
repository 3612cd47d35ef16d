using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class CheckBoxIcon : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// A selected row shows the ticked box and any other the empty one.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isSelected && isSelected ? IconConstantsHelper.TickedCheckBox : IconConstantsHelper.CheckBox;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
