// Stand-in for Xamarin.FFImageLoading.Svg.Forms (FFImageLoading.Svg.Forms.SvgCachedImage): a
// CachedImage whose source is an SVG, with text replacements made in the SVG before it is drawn.
// Drawing it is the device renderer's part.
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
        public static readonly BindableProperty ReplaceStringMapProperty =
            BindableProperty.Create(nameof(ReplaceStringMap), typeof(Dictionary<string, string>), typeof(SvgCachedImage));

        /// <summary>
        /// Each key found in the SVG text is replaced by its value before drawing (used to recolour icons).
        /// </summary>
        public Dictionary<string, string> ReplaceStringMap
        {
            get { return (Dictionary<string, string>)GetValue(ReplaceStringMapProperty); }
            set { SetValue(ReplaceStringMapProperty, value); }
        }
    }
}
