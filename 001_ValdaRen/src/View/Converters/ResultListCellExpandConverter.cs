using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ResultListCellExpandConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// An expanded result row shows the collapse icon and a collapsed one the maximize icon.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isExpanded && isExpanded ? IconConstantsHelper.CollapseIcon : IconConstantsHelper.MaximizeImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
