/*
 * Holds the app-wide constants and settings that the helpers read: layout sizes, MessagingCenter
 * keys, analytics labels, date patterns, language codes, and fields computed from deployment
 * settings and localized resources. The const members are compiled into every caller, so changing
 * one means rebuilding those callers. The static fields are filled in declaration order when the
 * class is first touched, and some are plain mutable fields that other code rewrites, such as
 * LocalizableLanguages. ConvertStrToDateTime relies on TimeStampFormat and MillSecPrecisionStr,
 * and ConvertDateInMillisToStr relies on BaseDate, which UtilityHelper also uses as its
 * millisecond origin.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ValdaRen.LocResources;
using Xamarin.Forms;

namespace ValdaRen.Helpers
{
    public static class StringConstants
    {
        /// <summary>
        /// Width and height parts of a 16:9 ratio; passed to
        /// UtilityHelper.CalculateHeightAsPerAspectRatio, a 320 width gives 320 / 16 * 9 = 180.
        /// </summary>
        public const double AzureMediaPlayerWidthSegment = 16;
        public const double AzureMediaPlayerHeightSegment = 9;
        public const double TabletTileSize = 200;
        public const int CourseTileHorizontalMargin = 20;
        public const double TabletTileImgSize = 160;
        public const double PhoneTileImgWidth = 105;
        public const double PhoneTileImgHeight = 75;
        public const double PhoneTileLeftMargin = 20;
        public const double CourseImageHeight = 171;
        public const double TabletCourseImageHeight = 113;
        public const int ProfileHeaderTitleIconRotation = 180;
        public const int CertificateTileHeight = 80;
        public const int CategoryMaxDisplayLength = 30;
        public const string courseCompletedStatus = "Success";
        public const double courseCompletedPercentage = 100;
        public const int ScrollFindCourseBufSize = 800;
        public const string UWPDevice = "UWP";
        public const string ProfileStringType = "String";
        public const string ProfileDropDownType = "Dropdown";
        public const string ProfileMultiSelectType = "Multiselect";
        public const int NotificationPageSize = 10;
        public const int ServiceCallHoldDuration = 30;
        public const string CultureExceptionMsg = "Culture identifier not found";
        public const string AuthError = "Authentication Error ";
        public const string JSInterface = "jsBridge";
        public const string ClearCookies = "ClearCookies";
        public const string StateKey = "StateKey";
        public const string LanguageSelected = "languageSelected";
        public const string MessageAuthToken = "messageAuthToken";
        public const string ProfileRefreshMsg = "messageRefreshProfileData";
        public const string ProfileDropdownValue = "messageDropdownData";
        public const string ProfilePicUpdateMsg = "updateProfilePic";
        public const string AllowLandscapePortraitMsg = "allowLandScapePortrait";
        public const string FullScreen = "fullscreen";
        public const string ExitFullScreen = "exitfullscreen";
        public const string Replay = "replay";
        public const string CoursesFetchComplete = "fetchCoursesComplete";
        public const string JavaNetUnknownHostException = "Java.Net.UnknownHostException";
        internal const string DisabledPropertyKey = "AppStatus";
        public const string ExitAppMsg = "ExitAppMsg";
        public const string BackPressed = "BackPressed";

        //MessagingCenter Constants
        public const string AddCourseForDownload = "AddCourseForDownload";
        public const string CourseDownloadCompleted = "CourseDownloadCompleted";
        public const string ShowDowloadSnackBar = "ShowSnackBar";
        public const string HideDownloadSnackBar = "HideSnackBar";
        public const string ShowErrorSnackBar = "ShowErrorSnackBar";
        public const string ShowSuccessMsgSnackBar = "ShowSuccessMsgSnackBar";
        public const string CourseProgressLessonWise = "CourseProgressLessonWise";
        /// <summary>
        /// Held as text, so it compares against an error code string, not a number.
        /// </summary>
        public const string UserIdNotWhiteListedErrorCode = "1379";
        public const string ProfileEditHelpText = "edit button, double tap to edit";
        public const string CloseButtonHelpText = "close button";
        public const string SearchImageHelpText = "search image";
        public const string ClearSearchHelpText = "clear search text button, double tap to clear search text";
        public const string ImageName = "image";
        public const string CourseTileName = "Course tile";
        public const string DoubleTapToActivateText = "double tap to activate";
        public const string InvalidRedirectUriError = "Invalid Redirect URI";
        public const string ActivityNotFoundError = "The current Activity can not be detected. Ensure that you have called Init in your Activity or Application class.";

        //HtmlTypeDownload
        public const string HtmlFolder = "htmlfolder";
        public const string HtmlBoldStartTag = "<b>";
        public const string HtmlBoldEndTag = "</b>";

        /// <summary>
        /// Result holder with two public mutable fields and no constructor, so documentPath starts
        /// as null and statusCode as 0 until set.
        /// </summary>
        public class DownloadResultData
        {
            public string documentPath;
            public int statusCode;
        }

        /// <summary>
        /// Chooses the exact pattern from the number of fractional-second digits. That count is the
        /// length of the text from the last '.' to the end, minus the dot and the final character.
        /// Returns TryParseExact's result, so a mismatch yields false and a default DateTime.
        /// </summary>
        public static bool ConvertStrToDateTime(string dateStr, out DateTime dateTime)
        {
            int dotIndex = dateStr.LastIndexOf('.');
            // A string ending in '.123Z' has a 5-character tail, so the count is 3 and the pattern
            // becomes TimeStampFormat + '.fffZ'. With no dot the count is 0 and only 'Z' is added.
            // More than seven digits indexes past MillSecPrecisionStr and throws
            // IndexOutOfRangeException, and a null dateStr throws on LastIndexOf.
            int count = dotIndex == -1 ? 0 : dateStr.Substring(dotIndex).Length - 2;
            string dateFormat = TimeStampFormat + MillSecPrecisionStr[count];
            // InvariantCulture fixes the separators, so parsing does not depend on the device
            // language.
            return DateTime.TryParseExact(dateStr, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }

        /// <summary>
        /// The argument is taken as milliseconds since BaseDate. A value outside the DateTime
        /// range throws ArgumentOutOfRangeException.
        /// </summary>
        public static string ConvertDateInMillisToStr(long dateMillies)
        {
            // BaseDate has DateTimeKind.Unspecified, so no time-zone shift is applied; 3,600,000
            // ms prints as '01:00' followed by the base day, month and year.
            DateTime dateInMillis = BaseDate.AddMilliseconds(dateMillies);
            return dateInMillis.ToString("HH:mm dd-MM-yyyy", CultureInfo.InvariantCulture);
        }

        #region Constants To Access App Details

        // AppCenter
        public static string AppCenterAppId = DeploymentConstants.AppCenterId;
        public static string AppPrimaryColor = DeploymentConstants.AppPrimaryColor;
        public static string AppDefaultIconColor = "#454445"; //GreyDark
        /// <summary>
        /// The trailing ';' is trimmed so that splitting on ';' in
        /// UtilityHelper.GetLocalizationLanguages leaves no empty last entry, which would fail the
        /// dictionary lookup there. A null setting stays null through ?. and is later replaced with
        /// 'en-US'.
        /// </summary>
        public static string LocalizableLanguages = DeploymentConstants.LocalizableLanguages?.TrimEnd(';');

        /// <summary>
        /// Maps language codes to the names shown to users. GetLocalizationLanguages looks names up
        /// by code, so every code in the deployment setting must be a key here. FlexDirection
        /// searches by name, so where two codes share a name, as 'Lao' does, the first match in
        /// enumeration wins. A duplicate key would make the initializer throw when the class loads.
        /// </summary>
        public static Dictionary<string, string> localizationLanguagesAndCodes = new Dictionary<string, string>()
        {
           {"en-US", "English"},
           {"hi", "हिंदी"},
           {"te" , "తెలుగు"},
           {"ar", "عربى"},
           {"vi", "Tiếng Việt"},
           {"ms-rMY", "Melayu"},
           {"es", "Español"},
           {"fr", "Français"},
           {"tet", "Tetum"},
           {"sq-AL", "Shqip"},
           {"uk", "Українська"},
           {"lt-LT", "Lithuanian"},
           {"so", "Afsoomaali"},
           {"pt-BR", "Português"},
           {"lo-LA", "Lao"},
           {"th", "ภาษาไทย"},
           {"bn-IN", "বাংলা"},
           {"fi", "Suomalainen"},
           {"sv", "Svenska"},
           {"zh-CN", "汉语"},
           {"zh-TW", "漢語"},
           {"nl", "Nederlands"},
           {"rw", "ikinyarwaanda"},
           {"id", "Bahasa Indonesia"},
           {"fil" , "Tagalog"},
           {"km", "ភាសាខ្មែរ"},
           {"ru", "русский"},
           {"ja" , "日本語"},
           {"uz", "Uzbek"},
           {"sr" , "Српски"},
           {"sr-Latn-BA", "Srpski"},
           {"sr-Latn-ME", "Serbian (Latin) (Montenegro)"},
           {"sr-Cyrl-ME", "Serbian (Montenegro)"},
           {"my", "မြန်မာဘာသာ"},
           {"it", "Italiano"},
           {"af", "Afrikaans"},
           {"am", "Amharic"},
           {"he", "Hebrew"},
           {"ps", "Kurdî"},
           {"ky", "Kyrgyz"},
           {"bg", "български"},
           {"ur", "اردو"},
           {"rm", "Romani čhib"},
           {"bs", "Bosanski"},
           {"ro", "Română"},
           {"fo", "Русиньский Язык"},
           {"sk", "Slovenčina"},
           {"hr", "Hrvatski"},
           {"be", "ਪੰਜਾਬੀ"},
           {"gu-IN", "ગુજરાતી"},
           {"mr-IN", "मराठी"},
           {"kn-IN", "ಕನ್ನಡ"},
           {"ml-IN", "മലയാളം" },
           {"as-IN", "অসমীয়া" },
           {"de-DE", "Deutsch"},
           {"hu-HU", "Magyar"},
           {"kk-KZ", "Kazakh"},
           {"lo", "Lao"},
           {"lt", "Lietuvių kalba"},
           {"ms", "Malay"},
           {"or-IN", "Odia"},
           {"pa-IN", "Punjabi"},
           {"pl-PL", "Polski"},
           {"sq", "Albanian"},
           {"ta-IN", "Tamil"},
           {"cy-GB", "Welsh"}
        };

        //Course Detail Description
        public static string CourseDescriptionMessage = AppResource.CourseDescriptionText;

        //LinkedIn Constants
        public static string Scope = "r_basicprofile r_emailaddress r_JYMBII rw_jobapplications"; // Exisitng scope for jobs  
        public static string AuthorizeUrl = "https://www.linkedin.com/oauth/v2/authorization";
        public static string AccessTokenUrl = "https://www.linkedin.com/oauth/v2/accessToken";
        /// <summary>
        /// string.Format must supply both placeholders: the first fills the 'start' query value and
        /// the second the 'count' value.
        /// </summary>
        public static string RecommendedJobUrl = "https://api.linkedin.com/v2/recommendedJobs?q=byMember&start={0}&count={1}";
        public static string LinkedInRedirectUrl = "https://learning-portal.example/LinkedInRedirect.html";
        public static string LinkedInJobViewUrl = "https://www.linkedin.com/jobs/view/{0}";
        public static string LinkedInApiUrl = "https://api.linkedin.com/";
        public static string LinkedInRegisterUrl = "https://www.linkedin.com";

        /// <summary>
        /// Built once at class initialization from DeploymentConstants.BaseUrl, so it keeps the
        /// value seen at that time.
        /// </summary>
        public static string AudioPoster = DeploymentConstants.BaseUrl + "/Content/images/audioposter.svg";
        /// <summary>
        /// '{0}' takes the base address, as WebUtils.GetLoginEndpoint fills it. The string ends
        /// with an empty 'language=' parameter, so any text appended becomes the language value.
        /// </summary>
        public static string LoginEndpoint = "{0}/ExternalAuthentication/Login?language=";
        public static string RedirectUrl = "{0}/ExternalAuthentication/Redirect";

        //LinkedIn Jobs List
        public static int StartPositionForJobs = 0;
        public static int NumberOfJobsToFetch = 20;
        public static int ResetCourseCounter = 0;
        public static int RetryCounter = 1;

        /// <summary>
        /// Length in milliseconds of the slide in UtilityHelper.AnimateView; it is a uint because
        /// TranslateTo takes its length as uint.
        /// </summary>
        public static uint ViewAnimationSpeed = 700;
        /// <summary>
        /// Computed once at class initialization from the language stored at that moment, so a
        /// later language change does not update it unless the field is reassigned.
        /// UtilityHelper.FlexDirection reads localizationLanguagesAndCodes while this class is
        /// still initializing, so that dictionary must stay declared above this field.
        /// </summary>
        public static FlowDirection FlexDirection = UtilityHelper.FlexDirection();
        public static int ApiWaitingDuration = 30;

        //In-App update
        public static string NewUpdate = AppResource.NewUpdateText;
        /// <summary>
        /// Resource strings like this are copied at class initialization. They stay in the language
        /// active then unless the field is reassigned.
        /// </summary>
        public static string DownloadNewVersion = AppResource.DownloadNewVersionText;
        public static string YesTitle = AppResource.YesTitle;
        public static string NoTitle = AppResource.NoTitle;
        public static string PlayStoreConnectionError = AppResource.PlayStoreConnectionError;
        public static string PlayStoreRegexMatchError = "Unable to fetch version from playstore due to failure in Regex match";
        public static string AppValidationError = AppResource.AppValidationErrorText;
        /// <summary>
        /// Evaluated once from Device.Idiom, so tablets, desktops and every other idiom read false.
        /// </summary>
        public static bool IsPhone = Device.Idiom == TargetIdiom.Phone;

        public static string Authority = "https://login.microsoftonline.com/{0}";
        public static string PrivacyUrl = "https://privacy.microsoft.com/en-us/privacystatement";
        //Constants added for feature toggling
        public static bool ViewJobs = ConversionHelper.ConvertValue<bool>(DeploymentConstants.ViewJobs);
        public static bool ViewLinkedInCourses = false;
        public static bool EnableExamAudit = ConversionHelper.ConvertValue<bool>(DeploymentConstants.EnableExamAudit);

        //Constants for storing page-visit info for analytics
        public static string CoursePageViewEvent = "Course";
        public static string LessonPageViewEvent = "Lesson";
        public static string QuizPageViewEvent = "Quiz";
        public static string NumOfVisit = "NumOfVisits";
        public static string CourseIdProperty = "CourseId";
        public static string CourseItemIdProperty = "CourseItemId";
        public static string QuizIdProperty = "QuizIdId";
        public static string PageVisitDateStamp = "Date";
        public static string PageVisitTimeSpent = "TimeSpent";
        public static string PageViewEventProperty = "CourseItemType";
        public static string PageAnalyticsCurrentDateFormat = "dd-MM-yyyy";
        public static string PageTrackingCode = "Page visited";

        //Analytics Tracking Codes
        public static string DocDownloadedTrackingCode = "Document downloaded";
        public static string DocPageVisitedTrackingCode = "Document opened";
        public static string VideoPageVisitedTrackingCode = "Page viewed";
        public static string VideoFilePlayedTrackingCode = "Video Played";
        public static string VideoFilePausedTrackingCode = "Video Paused";
        public static string VideoCompletedTrackingCode = "Video Completed";
        public static string VideoDownloadedTrackingCode = "Video downloaded";
        public static string JobsDetailsViewedTrackingCode = "Details viewed";
        public static string JobsApplyClickedTrackingCode = "Apply clicked";
        public static string JobsKnowMoreClickedTrackingCode = "Know More clicked";

        //Analytics Tracking Category
        public static string CourseEventCategory = "Course";
        public static string QuizEventCategory = "Quiz";
        public static string LessonEventCategory = "Lesson";
        public static string DocEventCategory = "Document";
        public static string VideoEventCategory = "Video";
        public static string JobsEventCategory = "Jobs";

        //Analytics Tracking Action
        public static string AnalyticsTrackingPlay = "play";
        public static string AnalyticsTrackingPause = "pause";
        public static string AnalyticsTrackingEnded = "ended";
        public static string VideoFullScreen = "fullscreen";
        public static string VideoExitFullScreen = "exitfullscreen";
        #endregion COnstants To Access App Details

        #region AppConstants

        public static string mpegDashFileFormat = "ism/manifest(format=mpd-time-csf)";

        public static string Key_FirstName = "First Name";
        public static string Key_ProfilePicURL = "ProfilePicUrl";
        public static string Key_PrivacyTermsURL = "PrivacyTerms";
        public static string Key_LastName = "Last Name";
        public static string Key_IsCompleted = "IsComplete";
        public static string RIN_Player_Error = AppResource.VideoQuizError;
        public static string LessonsStr = AppResource.Lessons;
        /// <summary>
        /// Base pattern for ConvertStrToDateTime; the fraction and 'Z' are appended from
        /// MillSecPrecisionStr.
        /// </summary>
        public static string TimeStampFormat = "yyyy-MM-ddTHH:mm:ss";
        /// <summary>
        /// The index is the number of fractional-second digits, 0 through 7. Index 0 has no
        /// fraction, index 3 gives '.fff' for milliseconds, and index 7 reaches DateTime's
        /// 100-nanosecond tick precision. Reordering entries would break the digit-count lookup.
        /// </summary>
        public static string[] MillSecPrecisionStr = { "Z", ".fZ", ".ffZ", ".fffZ", ".ffffZ", ".fffffZ", ".ffffffZ", ".fffffffZ" };
        public static string EmailRegex = "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$";
        /// <summary>
        /// Has no ^ or $ anchors, so with Regex.IsMatch any run of ten digits, optionally after
        /// '+', anywhere in longer text counts as a match.
        /// </summary>
        public static string PhoneRegex = "\\+?[0-9]{10}";
        public static string VideoLessonProtectionType = "AES";
        /// <summary>
        /// Exact pattern for the 'se' timestamp parsed in UtilityHelper.GetElapseTimeOfUrl. It has
        /// whole seconds only, so a value carrying a fraction makes ParseExact throw.
        /// </summary>
        public static string DateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
        /// <summary>
        /// The Unix epoch with DateTimeKind.Unspecified; millisecond times in these helpers are
        /// counted from it.
        /// </summary>
        public static DateTime BaseDate = new DateTime(1970, 1, 1);
        /// <summary>
        /// 60 * 60 * 1000.
        /// </summary>
        public static double HourInMillis = 3600000;
        /// <summary>
        /// Five minutes in milliseconds. UtilityHelper.IsValidCourseVideoLessonToken subtracts it
        /// from an expiry, so that check turns true this long before the expiry.
        /// </summary>
        public static double BufferTimeInMillis = 300000;

        /// <summary>
        /// A null or empty setting gives the enum's zero value. Enum.Parse is case-sensitive and
        /// throws ArgumentException for unknown names, which surfaces as a
        /// TypeInitializationException on first use of this class. The setting must therefore match
        /// a member name exactly, though numeric text is also accepted.
        /// </summary>
        public static EnumHelper.LoginFlowType loginFlowType =
            (!String.IsNullOrEmpty(DeploymentConstants.LoginFlow)) ?
            (EnumHelper.LoginFlowType)Enum.Parse(typeof(EnumHelper.LoginFlowType), DeploymentConstants.LoginFlow) : 0;

        /// <summary>
        /// The setting is upper-cased before parsing, so its own case does not matter, but only
        /// members spelled in upper case can be matched. A missing setting falls back to LINKEDIN.
        /// </summary>
        public static EnumHelper.IdentityProvider identityProviders =
            !String.IsNullOrEmpty(DeploymentConstants.IdentityProviderString) ?
            (EnumHelper.IdentityProvider)Enum.Parse(typeof(EnumHelper.IdentityProvider), DeploymentConstants.IdentityProviderString.ToUpperInvariant()) :
            EnumHelper.IdentityProvider.LINKEDIN;

        public static string NotificationDownloadingMsg = AppResource.NotificationDownloading;
        public static string NotificationDownloadDoneMsg = AppResource.NotificationDownloadDone;
        public static string NotificationDownloadFailedMsg = AppResource.DownloadFailedTitle;
        //Notification Constants
        public static int NotificationProgress = 100;
        public static string NotificationProgressTag = "Progress";
        public static string NotificationTagUWP = "Downloads";

        /// <summary>
        /// Four placeholders, filled in order with message, stack trace, source and inner
        /// exception.
        /// </summary>
        public static string LogExceptionMsg = "Exception Message: {0}  StackTrace: {1} Source: {2} Inner Exception: {3}";
        public static string LogExceptionKey = "ExceptionLogs";
        public static string LogExceptionMeasurements = "ExceptionTime";

        public static string ExternalLink = "ExternalLink";
        public static string EnrollInCourse = AppResource.EnrollCourse;

        public static List<string> SecondaryContentAttributes = new List<string> { "auxVideoUrl", "auxPptUrl", "auxPdfUrl", "auxWordUrl", "auxZipUrl" };

        /// <summary>
        /// Lookups use the default case-sensitive comparer, so each capitalization of a category
        /// needs its own key, as 'Customer care' shows. Categories not listed are simply absent.
        /// </summary>
        public static Dictionary<string, string> MapJobCourse = new Dictionary<string, string>
    {
        {"Customer care", "BPO" },
        {"Customer Care", "BPO" },
        {"BPO", "BPO" },
        {"Restaurant", "Food and Beverage" },
        {"Food and Beverage", "Food and Beverage" }
    };
        public static string SecurityAlertMessage = AppResource.SecurityAlertMessage;
        public static string SecurityAlertTitle = AppResource.SecurityAlertTitle;
        public static string SecurityAlertButtonTitle = AppResource.SecurityAlertButtonTitle;
        #endregion
    }

}
