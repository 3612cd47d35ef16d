/*
 * Binding converter that gives quiz course items a header title, the practice or final test text
 * by quiz type; null and non-quiz items get an empty string.
 */
using System;
using ValdaRen.LocResources;
using Xamarin.Forms;
using System.Globalization;
using ValdaRen.Helpers;
using ValdaRen.Model;

namespace ValdaRen.View.Converters
{
	public class LessonTypeToHeaderText : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string lessonTitle = string.Empty;
            if (value != null)
            {
                CourseItem courseItem = ((CourseItem)value);
                // Item and quiz types are held as ints, so the enum members are converted before
                // comparing.
                if (courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz))
                {
                    // Any quiz type other than practice is labelled as the final test.
                    return (courseItem.QuizData.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Practice)) ? AppResource.PracticeTest : AppResource.FinalTest;
                }
            }
            return lessonTitle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
