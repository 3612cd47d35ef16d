/*
 * Binding converter returning true only for a non-null course item whose item type equals the quiz
 * type; converting back yields false.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using ValdaRen.Model;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ShowQuizIndication : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool showIndication = false;
            if(value != null)
            {
                // The cast throws if the bound value is not a CourseItem.
                CourseItem courseItem = (CourseItem)value;
                if(courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz))
                {
                    return true;
                }
            }
            return showIndication;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
