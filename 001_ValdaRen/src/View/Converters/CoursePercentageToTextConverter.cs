/*
 * Binding converter turning a completed-lesson percentage into a localized progress label;
 * converting back yields an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.LocResources;

namespace ValdaRen.View.Converters
{
    public class CoursePercentageToTextConverter : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int completedLessons = ConversionHelper.ConvertValue<int>(value);
            // At 100 or more the number is dropped, so 45 gives "45% " followed by the completed
            // text, while 100 gives the completed text alone.
            var percentageString = completedLessons >= 100 ? string.Empty : completedLessons.ToString() + "% ";
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", percentageString, AppResource.CourseProgressCompleted);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
        #endregion
    }
}
