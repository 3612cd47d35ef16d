using System;
using System.Globalization;
using Android.App;
using Android.Content;
using ValdaRen.Helpers;
using Java.Util;
using Xamarin.Forms;
using Environment = Android.OS.Environment;
using Locale = Java.Util.Locale;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.PlatformCultureInfo))]
namespace ValdaRen.Droid.Util
{
    /// <summary>
    /// Maps Android locale names to .NET culture names. Registered as the ICultureInfo dependency.
    /// </summary>
    internal class PlatformCultureInfo : ICultureInfo
    {
        public void SetCurrentCulture(string languageCulture)
        {

            // Android writes locales as "in_ID", but .NET expects hyphens. So "in_ID" becomes
            // "in-ID" and is then mapped to "id-ID".
            string dotnetLanguageCode = AndroidToDotnetLanguage(languageCulture.Replace("_", "-"));
            // An unknown name throws CultureNotFoundException here, with no fallback as in
            // GetCurrentCultureInfo.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(dotnetLanguageCode);
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(dotnetLanguageCode);
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Locale.Default;
            string cultureStr = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));
            CultureInfo ci = null;
            try
            {
                ci = new CultureInfo(cultureStr);
            }
            catch (CultureNotFoundException ex)
            {
                //we ran into an unknown culture
                //log that we ran into an error
                //lets create language regions instead
                //this one is fairly specific
                //for example zh
                //which could be Hans-CN or Hant-CN
                try
                {
                    AppCenterSDK_Android.Instance.TrackCustomException(ex);

                    ci = new CultureInfo(ToDotnetFallbackLanguage(new PlatformCulture(cultureStr)));
                }
                catch (CultureNotFoundException ex3)
                {
                    AppCenterSDK_Android.Instance.TrackCustomException(ex3);

                    //if we ran into this state we have an edge case
                    //so lets just default to en
                    ci = new CultureInfo("en");
                }
                catch (Exception sysEx)
                {
                    AppCenterSDK_Android.Instance.TrackCustomException(sysEx);
                }
            }
            catch (Exception ex)
            {
                AppCenterSDK_Android.Instance.TrackCustomException(ex);             
            }
            return ci;
        }

        internal string AndroidToDotnetLanguage(string androidLanguage)
        {
            var language = androidLanguage;
            switch (androidLanguage)
            {
                case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
                case "ms-rMY":   // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
                    language = "ms"; // closest supported
                    break;
                case "in-ID":  // "Indonesian (Indonesia)" has different code in  .NET
                    language = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    language = "de-CH"; // closest supported
                    break;
                case "tet":     // "Techum" not supported in .NET
                    language = "kok-IN"; // Techum
                    break;
            }
            return language;
        }


        /// <summary>
        /// Returns the LanguageCode unchanged, except "gsw", which becomes "de-CH".
        /// </summary>
        internal string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            var dotnetFallbackCode = platCulture.LanguageCode; //fallback to provided code

            switch (platCulture.LanguageCode)
            {
                case "gsw": //"Schwiizertüütsch", no .NET culture for this
                    dotnetFallbackCode = "de-CH";
                    //German (Switzerland)
                    break;
            }
            return dotnetFallbackCode;
        }
    }
}
