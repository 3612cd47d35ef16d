/*
 * Converts a loosely typed value to a small fixed set of target types, using invariant-culture
 * parsing so results do not depend on the device locale.
 */
using System;
using System.Globalization;

namespace ValdaRen.Helpers
{
    public static class ConversionHelper
    {
        /// <summary>
        /// Checks T against int, bool, double, DateTime and string in turn; for example
        /// ConvertValue&lt;int&gt;("42") takes the first branch and returns 42.
        /// </summary>
        public static T ConvertValue<T>(object value)
        {


            if (typeof(T) == typeof(int))
            {
                return (T)Convert.ChangeType(Convert.ToInt32(value, CultureInfo.InvariantCulture), typeof(T));
            }

            if (typeof(T) == typeof(bool))
            {
                return (T)Convert.ChangeType(Convert.ToBoolean(value, CultureInfo.InvariantCulture), typeof(T));
            }
            if (typeof(T) == typeof(double))
            {
                return (T)Convert.ChangeType(Convert.ToDouble(value, CultureInfo.InvariantCulture), typeof(T));
            }
            if (typeof(T) == typeof(DateTime))
            {
                return (T)Convert.ChangeType(Convert.ToDateTime(value, CultureInfo.InvariantCulture), typeof(T));
            }
            if (typeof(T) == typeof(string))
            {
                return (T)Convert.ChangeType(Convert.ToString(value, CultureInfo.InvariantCulture), typeof(T));
            }

            // Any other T, such as long or a custom class, gets its default (zero or null) without
            // touching the input.
            return default(T);
        } 
    }
}
