using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class HighLightSelectedLesson : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// The selected item's title takes LessonNameSelectedColor, every other title LessonNameLabelColor.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? UtilityHelper.GetColorFromKey("LessonNameSelectedColor") : UtilityHelper.GetColorFromKey("LessonNameLabelColor");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
