/*
 * Shared Xamarin.Forms colours for text, separators and the app header, built once when the class
 * is first used. Components are fractions from 0 to 1, with the last being alpha.
 */
using Xamarin.Forms;

namespace ValdaRen.Helpers
{
    public static class ColorConstants
    {
        public static readonly Color PoweredByColor = Color.FromRgba(1, 1, 1, 0.65);
        public static readonly Color JobCompanyColor = Color.FromRgba(0.09, 0.09, 0.09, 0.48);
        public static readonly Color JobCityColor = Color.FromRgba(0.4, 0.365, 0.365, 0.48);
        public static readonly Color JobSalaryColor = Color.FromRgba(0.02, 0.02, 0.02, 0.66);
        public static readonly Color JobSalaryMonthColor = Color.FromRgba(0.224, 0.212, 0.212, 0.70);
        public static readonly Color JobSalaryDateStatusColor = Color.FromRgba(0.224, 0.212, 0.212, 0.42);

        public static readonly Color MenuSeparatorColor = Color.FromRgba(0.592, 0.592, 0.592, 0.34);
        /// <summary>
        /// Parsed from a hex string held in StringConstants, so the header colour follows whatever
        /// value that constant has.
        /// </summary>
        public static readonly Color AppHeaderColor = Color.FromHex(Helpers.StringConstants.AppPrimaryColor);

    }
}
