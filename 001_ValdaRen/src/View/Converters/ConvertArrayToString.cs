/*
 * Binding converter that joins a List<string> with commas, or, when the parameter is a
 * StackLayout, passes the value through or puts a dash in its place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ConvertArrayToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<string> InputSting = value as List<string>;
            object returnValue = null;

            if (InputSting != null)
            {
                returnValue = string.Join(",", InputSting);
            }else if(parameter is StackLayout)
            {
                // A fully opaque layout passes the value through unchanged; otherwise null,
                // non-string or blank values become "-", so "  " shows "-".
                returnValue = (parameter as StackLayout).Opacity == 1 ? value : value == null ? "-" : value is string && !string.IsNullOrWhiteSpace((string)value) ? value : "-";
            }
            // Null when the value is no list and the parameter is no StackLayout.
            return returnValue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
