// Stand-in for Xamarin.FFImageLoading.Svg.Forms (FFImageLoading.Svg.Forms.SvgImageSourceConverter):
// turns an image name, path or URL from a binding into an ImageSource.
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgImageSourceConverter : IValueConverter
    {
        private const string ResourceScheme = "resource://";

        /// <summary>
        /// "resource://Name" is the embedded resource Name of the assembly that holds it, kept as that address (as
        /// Xamarin.Forms' own converter keeps it when the XAML gives it), for the renderer to load; an absolute
        /// http(s) address is loaded from there; anything else is an image file (a path or the name of a
        /// bundled image). Null or empty gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ImageSource source)
            {
                return source;
            }
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            if (text.StartsWith(ResourceScheme, StringComparison.OrdinalIgnoreCase))
            {
                var name = text.Substring(ResourceScheme.Length);
                var assembly = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(name));
                return assembly == null ? null : ImageSource.FromUri(new Uri(text));
            }
            if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return ImageSource.FromUri(uri);
            }
            return ImageSource.FromFile(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
