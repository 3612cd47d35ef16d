using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class HighLightSelectedLessonItem : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Background of a lesson row: white for the selected lesson, the list colour for the others (the colour of the bar beside unselected rows).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isSelected && isSelected ? UtilityHelper.GetColorFromKey("WhiteColor") : UtilityHelper.GetColorFromKey("LessonListBackgroundColor");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
