using System;
using System.Globalization;
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class QuestionContentToHtmlPageConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Puts the question markup into the page that QuestionHtmlHelper describes; null content gives an empty body. Replace is used because the CSS braces would break string.Format.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return QuestionHtmlHelper.HtmlWrapperString.Replace("{0}", value as string ?? string.Empty);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
