/*
 * Turns a culture string such as "en_US" into a dash-separated form and splits it into language
 * and locale parts. The constructor rejects null or empty input, then SetPlatformCulture fills all
 * three properties.
 */
using System;

namespace ValdaRen.Helpers
{
    public class PlatformCulture
    {
        /// <summary>
        /// string contains a .NET culture name (e.g. "en-US", "fr-CA", "ar-EG")
        /// </summary>
        public PlatformCulture(string platformCultureString)
        {
            // Null or empty input throws before any property is set.
            if (string.IsNullOrEmpty(platformCultureString))
            {
                throw new Exception("Culture identifier not found");
            }

            SetPlatformCulture(platformCultureString);
        }

        public string PlatformString { get; private set; }
        public string LanguageCode { get; private set; }
        public string LocaleCode { get; private set; }

        public override string ToString()
        {
            return PlatformString;
        }

        private void SetPlatformCulture(string platformCultureString)
        {
            PlatformString = platformCultureString.Replace("_", "-"); // .NET expects dash, not underscore
            // Only a dash after the first character splits, so "-US" falls to the else branch. For
            // "zh-Hans-CN", LocaleCode gets only "Hans".
            if (PlatformString.IndexOf("-", StringComparison.Ordinal) > 0)
            {
                var parts = PlatformString.Split('-');
                LanguageCode = parts[0];
                LocaleCode = parts[1];
            }
            else
            {
                // With no dash, "fr" gives LanguageCode "fr" and an empty LocaleCode.
                LanguageCode = PlatformString;
                LocaleCode = string.Empty;
            }
        }
    }
}
