/*
 * Binding converter that appends "..." to a value's text for string targets; any other target type
 * gets an empty string, and converting back does too.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
	public class AddingEllipsisToStringConverter : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var returnValue = string.Empty;
            if (targetType != typeof(string))
            {
                return returnValue;
            }
            // A null value yields just "...".
            return (value != null ? value.ToString() : null) + "...";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
