/*
 * Exposes deployment settings read from the PCLAppConfig app settings, plus a startup check that
 * the essential ones are present. Each property reads the settings again on every access. The
 * fallback values apply only when the settings collection itself is null; when the collection
 * exists, whatever the key lookup returns is passed on unchanged.
 */
using System;
using PCLAppConfig;

namespace ValdaRen.Helpers
{
    public static class DeploymentConstants
    {
        public static string BaseUrl => ConfigurationManager.AppSettings!=null ? ConfigurationManager.AppSettings["BaseURL"]:"";
        public static string LoginFlow => ConfigurationManager.AppSettings != null ? ConfigurationManager.AppSettings["LoginFlow"] : "";
        public static string AppTitle => ConfigurationManager.AppSettings != null ? ConfigurationManager.AppSettings["AppTitle"] : "";
        public static string ViewJobs => ConfigurationManager.AppSettings != null ? ConfigurationManager.AppSettings["ViewJobs"] : "false";
        public static string AppCenterId => ConfigurationManager.AppSettings != null ? ConfigurationManager.AppSettings["AppCenterId"] : "";
        public static string IdentityProviderString => ConfigurationManager.AppSettings != null ? ConfigurationManager.AppSettings["IdentityProvider"] : "";
        public static string LocalizableLanguages => ConfigurationManager.AppSettings != null ? ConfigurationManager.AppSettings["LocalizableLanguages"] : "en-US";
        public static string EnableExamAudit => ConfigurationManager.AppSettings != null ? ConfigurationManager.AppSettings["EnableExamAudit"] : "false";
        public static string AppPrimaryColor => ConfigurationManager.AppSettings != null ? ConfigurationManager.AppSettings["AppPrimaryColor"] : "#766397";
        public static string IsExitEnable => ConfigurationManager.AppSettings != null ? ConfigurationManager.AppSettings["IsExitEnable"] : "false";
        public static string AndroidScheme => ConfigurationManager.AppSettings != null ? ConfigurationManager.AppSettings["AndroidScheme"] : "defaultScheme";
        /// <summary>
        /// Convert.ToBoolean returns false for a null string, but text other than "true" or "false"
        /// throws a FormatException.
        /// </summary>
        public static bool IsCommentDisabled => ConfigurationManager.AppSettings != null ? Convert.ToBoolean(ConfigurationManager.AppSettings["IsCommentDisabled"]) : false;
        /// <summary>
        /// Short-circuit evaluation means a blank or absent value yields false and is never passed
        /// to Convert.ToBoolean.
        /// </summary>
        public static bool EnableSeekVideo => ConfigurationManager.AppSettings != null && !String.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["EnableSeekingInVideos"]) && Convert.ToBoolean(ConfigurationManager.AppSettings["EnableSeekingInVideos"]);
        /// <summary>
        /// Throws on the first empty setting, in this order, and the message includes the empty
        /// value. If the settings collection is null, BaseUrl is "" and the first check fails.
        /// ViewJobs, EnableExamAudit and AppPrimaryColor have non-empty fallbacks, so they fail
        /// only when a loaded setting is itself empty. LocalizableLanguages, IsExitEnable,
        /// AndroidScheme and both boolean flags are not checked here.
        /// </summary>
        public static void CheckDeploymentStrings()
        {
            if (string.IsNullOrEmpty(BaseUrl)) throw new Exception("Url not found " + BaseUrl);
            if (string.IsNullOrEmpty(ViewJobs)) throw new Exception("Jobs Flag not set " + ViewJobs);
            if (string.IsNullOrEmpty(AppTitle)) throw new Exception("AppTitle not found " + AppTitle);
            if (string.IsNullOrEmpty(AppCenterId)) throw new Exception("AppCenterId not found " + AppCenterId);
            if (string.IsNullOrEmpty(IdentityProviderString)) throw new Exception("IdentityProvider not found " + IdentityProviderString);
            if (string.IsNullOrEmpty(LoginFlow)) throw new Exception("LoginFlow not found " + LoginFlow);
            if (string.IsNullOrEmpty(EnableExamAudit)) throw new Exception("EnableExamAuditvalue not found " + EnableExamAudit);
            if (string.IsNullOrEmpty(AppPrimaryColor)) throw new Exception("AppPrimaryColor not found " + AppPrimaryColor);


        }
    }
}
