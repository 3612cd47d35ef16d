using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ComputeFlowDirectionConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// The unique id (MappingId -3, an e-mail address or phone number) always reads left to right; other values follow the app's direction.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConversionHelper.ConvertValue<int>(value) == (int)EnumHelper.ProfileFields.UniqueId ? FlowDirection.LeftToRight : StringConstants.FlexDirection;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
