/*
 * Static helpers shared across pages: file-type enum parsing, player sizing by aspect ratio, and
 * lesson-URL inspection that pulls the file name and the 'se' expiry from a query string. They
 * also cover relative-time labels, alerts, colors, slide animation and accessibility focus.
 * CheckRefreshBlobUrl chains GetFilename, CheckFileFormat, CheckIsSecureUrl, GetElapseTimeOfUrl
 * and GetCurrentTimeInMillis, all counting milliseconds from StringConstants.BaseDate. The static
 * constructor asks DependencyService for IAppInformation once, so that service must be registered
 * before this class is first used; StringConstants.FlexDirection calls into this class while
 * StringConstants is still initializing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using static ValdaRen.Helpers.EnumHelper;
using static ValdaRen.Helpers.StringConstants;

namespace ValdaRen.Helpers
{
    public static class UtilityHelper
    {
        /// <summary>
        /// Read once for the life of the process, so changing the system animation setting later
        /// does not affect AnimateView.
        /// </summary>
        private static readonly bool AnimationsEnabled;

        static UtilityHelper()
        {
            AnimationsEnabled = DependencyService.Get<IAppInformation>().IsAnimationsEnabled();
        }

        /// <summary>
        /// Enum.TryParse is case-sensitive. On failure the out value is default(FileType), the
        /// zero-valued member, so an unknown or null name silently maps to it. Numeric text such as
        /// '7' parses even when no member has that value.
        /// </summary>
        public static FileType GetFileTypeForLesson(string fileType)
        {
            FileType fileTypeForMedia;
            Enum.TryParse(fileType, out fileTypeForMedia);
            return fileTypeForMedia;
        }

        /// <summary>
        /// Returns the boxed FileType, or null when the name is null, empty or unknown. As with
        /// TryParse, numeric text is accepted without checking that a member exists.
        /// </summary>
        public static object ParseFileTypeEnum(string fileType)
        {
            try
            {
                return Enum.Parse(typeof(FileType), fileType);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Height of a player that keeps the ratio at full device width, clamped to deviceHeight;
        /// padding then gets half the overflow plus 10. With 16:9 and width 360 the height is
        /// 202.5. With deviceHeight 180 the result is 180 and padding (202.5 - 180) / 2 + 10 =
        /// 21.25; with deviceHeight 400 it is 202.5 and padding 0.
        /// </summary>
        public static double CalculateHeightAsPerAspectRatio(double deviceWidth, double deviceHeight, double azureMediaPlayerWidthSegment, double azureMediaPlayerHeightSegment, out double padding)
        {
            double height = ((deviceWidth / azureMediaPlayerWidthSegment) * azureMediaPlayerHeightSegment);
            padding = 0.0;
            if (height > deviceHeight)
            {
                padding = ((height - deviceHeight) / 2.0);
                padding = padding + 10;//Adds padding for the Disclaimer
                height = deviceHeight;
            }
            return height;
        }

        /// <summary>
        /// Same ratio arithmetic with no clamp or padding. Being double math, a zero width segment
        /// yields Infinity or NaN rather than an exception.
        /// </summary>
        public static double CalculateHeightAsPerAspectRatio(double deviceWidth, double azureMediaPlayerWidthSegment, double azureMediaPlayerHeightSegment)
        {
            return ((deviceWidth / azureMediaPlayerWidthSegment) * azureMediaPlayerHeightSegment);
        }

        /// <summary>
        /// The text is lower-cased before the case-sensitive Enum.IsDefined name check, so only
        /// FileType members spelled in lower case can match. A null fileType throws
        /// NullReferenceException.
        /// </summary>
        public static bool CheckFileFormat(string fileType)
        {
            if (Enum.IsDefined(typeof(FileType), fileType.ToLower()))
            { return true; }
            return false;
        }

        /// <summary>
        /// Returns the index of the first '?', which GetFilename uses as the end of the file name,
        /// or -1 for a null or empty URL or one without '?'.
        /// </summary>
        public static int CheckIsSecureUrl(string lessonUrl)
        {
            int index = -1;
            if (lessonUrl == null || lessonUrl == string.Empty)
                return index;
            index = lessonUrl.IndexOf('?');
            return index;
        }

        /// <summary>
        /// Returns the last path segment without its query. For 'dir/clip.mp4?se=1', '?' is at 12
        /// and the last '/' at 3, so Substring(4, 8) gives 'clip.mp4'. With no '/' the index is -1
        /// and the name starts at 0. Any exception, such as from a null URL, goes to
        /// ExceptionHandler and an empty string is returned.
        /// </summary>
        public static string GetFilename(string lessonUrl)
        {
            string filename = string.Empty;
            try
            {
                var fileNameIndex = CheckIsSecureUrl(lessonUrl);
                if (fileNameIndex != -1)
                {
                    var lastSlashCharacterIndex = lessonUrl.LastIndexOf('/');
                    var difference = fileNameIndex - lastSlashCharacterIndex;

                    // Math.Max keeps the length from going negative when the last '/' lies after
                    // the '?'; in that case the result is empty.
                    filename = lessonUrl.Substring(lastSlashCharacterIndex + 1, Math.Max(difference - 1, 0));
                }
                else
                {
                    filename = lessonUrl.Substring(lessonUrl.LastIndexOf("/") + 1);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException("Error on UtilityHelper.GetFilename ", e);
            }
            return filename;
        }

        public static List<string> GetLocalizationLanguages()
        {
            // A blank setting is written back as 'en-US' into the shared StringConstants field, so
            // later readers of LocalizableLanguages see it too.
            if (string.IsNullOrWhiteSpace(LocalizableLanguages))
            {
                LocalizableLanguages = "en-US";
            }

            // Codes are looked up with the indexer, so one missing from
            // localizationLanguagesAndCodes throws KeyNotFoundException to the caller. 'en-US;hi'
            // yields 'English' and then the Hindi name, in setting order.
            List<string> LocalizationLanguages = new List<string>(LocalizableLanguages.Split(';')).Select(
                language => localizationLanguagesAndCodes[language]).ToList();
            return LocalizationLanguages;
        }

        /// <summary>
        /// Returns the 'se' parameter as milliseconds since BaseDate, or 0 when no parameter
        /// contains 'se='. Only text after the last '?' is scanned (the whole string if there is
        /// none), and the first match wins. Its value after the first '=' must fit DateTimeFormat
        /// exactly, or ParseExact throws FormatException.
        /// </summary>
        public static double GetElapseTimeOfUrl(string lessonUrl)
        {
            var strSeparator = "?";
            string queryString = lessonUrl.Substring(lessonUrl.LastIndexOf(strSeparator) + 1);
            string[] queryParameters = queryString.Split('&');
            string seQuery = "se=";
            foreach (var item in queryParameters)
            {
                if (item.IndexOf(seQuery) != -1)
                {
                    var seTime = DateTime.ParseExact(item.Split('=')[1], DateTimeFormat, CultureInfo.InvariantCulture).ToUniversalTime() - BaseDate;
                    return seTime.TotalMilliseconds;
                }
            }
            return 0.0;
        }

        /// <summary>
        /// UTC now on the same millisecond scale as GetElapseTimeOfUrl, so the two can be
        /// subtracted directly.
        /// </summary>
        public static double GetCurrentTimeInMillis()
        {
            var currentTime = DateTime.UtcNow - BaseDate;
            return currentTime.TotalMilliseconds;
        }

        /// <summary>
        /// The UTC date cut to midnight and formatted with the invariant culture; near midnight it
        /// can differ from the local calendar day.
        /// </summary>
        public static string GetCurrentDate(string dateFormat)
        {
            var currentDate = DateTime.UtcNow;
            currentDate = currentDate.Date;
            return currentDate.ToString(dateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True only for a URL whose extension names a FileType member and whose query carries an
        /// expiry that has already been reached. An expiry one minute past gives now - expiry of
        /// about 60,000, so true. A query without 'se' yields expiry 0 and is always true, and a
        /// URL without '?' is always false. A null URL gives an empty name and returns false.
        /// </summary>
        public static bool CheckRefreshBlobUrl(string lessonUrl)
        {
            string fileName = GetFilename(lessonUrl);
            // With no '.', LastIndexOf returns -1 and the whole file name is treated as the
            // extension.
            string fileExtension = fileName.Substring(fileName.LastIndexOf(".") + 1);
            if (fileExtension != null && !CheckFileFormat(fileExtension))
            {
                return false;
            }

            if (UtilityHelper.CheckIsSecureUrl(lessonUrl) != -1)
            {
                // Only this step decodes the URL; GetFilename and CheckIsSecureUrl above see the
                // encoded form.
                var elapseTime = UtilityHelper.GetElapseTimeOfUrl(WebUtility.UrlDecode(lessonUrl));
                if (UtilityHelper.GetCurrentTimeInMillis() - elapseTime >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the profile field is empty. Multiselect values are converted to a JArray, with
        /// null becoming an empty one, and counted; other types are empty when their string form is
        /// null, empty or whitespace.
        /// </summary>
        public static bool ProfileFieldTypeHelper(UserProfileItem item)
        {
            if (item.Type == StringConstants.ProfileMultiSelectType)
            {
                return JArray.FromObject(item.Value ?? new JArray()).Count() == 0;
            }
            return string.IsNullOrWhiteSpace(item.Value?.ToString());
        }

        /// <summary>
        /// True once now is within BufferTimeInMillis of tokenValidUpto or past it, false before
        /// that; tokenValidUpto is in milliseconds since BaseDate. With expiry E, at E - 4 min the
        /// difference is +1 min, so true; at E - 10 min it is -5 min, so false.
        /// </summary>
        public static bool IsValidCourseVideoLessonToken(double tokenValidUpto)
        {
            var validTextValidUpTo = tokenValidUpto - BufferTimeInMillis;
            if (UtilityHelper.GetCurrentTimeInMillis() - validTextValidUpTo >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the code for the stored name by searching dictionary values, then returns
        /// RightToLeft for 'ar' or 'ps'. Codes with '-', such as 'en-US', are not
        /// RTLLocalizationLanguages names and fail TryParse. An unknown name yields a default pair
        /// with a null key.
        /// </summary>
        public static FlowDirection FlexDirection()
        {
            if (!string.IsNullOrEmpty(Settings.LocalizedLanguage))
            {
                var selectedLanguage = Settings.LocalizedLanguage;
                var selectedLocalizedLanguage = localizationLanguagesAndCodes.FirstOrDefault(language => language.Value == selectedLanguage);
                if (Enum.TryParse(selectedLocalizedLanguage.Key, out RTLLocalizationLanguages selectedCode) && selectedCode == RTLLocalizationLanguages.ar)
                {
                    return FlowDirection.RightToLeft;
                }
                else if (RTLLocalizationLanguages.ps == selectedCode)
                {
                    return FlowDirection.RightToLeft;
                }
            }
            return FlowDirection.LeftToRight;
        }

        /// <summary>
        /// ActionPerformed ranks above Read, and Read above Unread. The method returns 1 when status1
        /// ranks higher, -1 otherwise, and 0 for equal statuses.
        /// </summary>
        public static int NotificationStatusComparator(NotificationStatus status1, NotificationStatus status2)
        {
            int comparisonResult = 0;
            if (status1 != status2)
            {
                // (ActionPerformed, Read) matches the first clause and gives 1; (Read,
                // ActionPerformed) and (Unread, Read) match neither and give -1.
                if (status1 == NotificationStatus.ActionPerformed && status2 != NotificationStatus.ActionPerformed ||
                    status1 == NotificationStatus.Read && status2 == NotificationStatus.Unread)
                {
                    comparisonResult = 1;
                }
                else
                {
                    comparisonResult = -1;
                }
            }
            return comparisonResult;
        }

        /// <summary>
        /// Parses the text between the first '=' and the first '&amp;' with the invariant culture;
        /// for 'items?after=V&amp;page=2' that is V. A blank link returns a fixed fallback date.
        /// Without a later '&amp;' the length goes negative and Substring throws
        /// ArgumentOutOfRangeException, and unreadable text throws FormatException.
        /// </summary>
        public static DateTime ExtractTimeStampFromPaginatedObject(string nextPageLink)
        {
            if (string.IsNullOrWhiteSpace(nextPageLink))
            {
                return new DateTime(2018, 01, 01);
            }

            return DateTime.Parse(nextPageLink.Substring(nextPageLink.IndexOf('=') + 1, nextPageLink.IndexOf('&') - nextPageLink.IndexOf('=') - 1), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Buckets by absolute age in seconds: under 60 gives seconds, under 120 'a minute', under
        /// 45 minutes minutes, up to 90 minutes 'an hour', under 24 hours hours and under 48 hours
        /// yesterday. Under 30 days gives days, under 360 days months as Days / 30, and older
        /// values years as Days / 365. ToLocalTime treats an Unspecified input as UTC before
        /// comparing with local now.
        /// </summary>
        public static string GenericDateTimeConverter(DateTime dateTime)
        {
            var localCreatedOn = dateTime.ToLocalTime();
            var diff = DateTime.Now.Ticks - localCreatedOn.Ticks;
            var timeSinceUpdateInSeconds = new TimeSpan(diff).TotalSeconds;
            var timeSinceUpdateInSeconds_Module = Math.Abs(timeSinceUpdateInSeconds);

            if (timeSinceUpdateInSeconds_Module < 60) // less than one min
            {
                // A future time makes diff negative; the seconds, minutes and hours buckets test a
                // TimeSpan component for that and return the default message.
                if (new TimeSpan(diff).Seconds < 0)
                {
                    return AppResource.DateTimeDefaultMessage;
                }
                if (new TimeSpan(diff).Seconds == 1)
                    return (AppResource.DateTimeSecondAgoMessage);
                return string.Format("{0} {1}", new TimeSpan(diff).Seconds, AppResource.DateTimeSecondsAgoMessage);
            }
            if (timeSinceUpdateInSeconds_Module < 120)
            {
                return AppResource.DateTimeMinuteAgoMessage;
            }
            // 50 minutes is 3,000 s, past 2,700 but within 5,400, so it reads as an hour ago; 3
            // hours gives Hours = 3 and '3' plus the hours text.
            if (timeSinceUpdateInSeconds_Module < 45 * 60) // less than 45 min
            {
                if (new TimeSpan(diff).Seconds < 0)
                {
                    return AppResource.DateTimeDefaultMessage;
                }
                return string.Format("{0} {1}", new TimeSpan(diff).Minutes, AppResource.DateTimeMinutesAgoMessage);
            }
            if (timeSinceUpdateInSeconds_Module <= 90 * 60)
            {
                return AppResource.DateTimeHourAgoMessage;
            }
            if (timeSinceUpdateInSeconds_Module < 24 * 60 * 60) // less than 24 hours
            {
                if (new TimeSpan(diff).Hours < 0)
                {
                    return AppResource.DateTimeDefaultMessage;
                }
                return new TimeSpan(diff).Hours == 1 ? AppResource.DateTimeHourAgoMessage : string.Format("{0} {1}", new TimeSpan(diff).Hours, AppResource.DateTimeHoursAgoMessage);
            }
            if (timeSinceUpdateInSeconds_Module < 2 * 24 * 60 * 60)
            {
                return AppResource.DateTimeYesterday;
            }
            if (timeSinceUpdateInSeconds_Module < 30 * 24 * 60 * 60)
            {
                return new TimeSpan(diff).Days == 1 ? AppResource.DateTimeDayAgoMessage : string.Format("{0} {1}", new TimeSpan(diff).Days, AppResource.DateTimeDaysAgoMessage);
            }

            if (timeSinceUpdateInSeconds_Module < 12 * 30 * 24 * 60 * 60) // less than 12 months
            {
                // 95 days gives floor(95 / 30) = 3 months; 40 days gives 1, which takes the
                // singular message.
                var months = (int)Math.Floor((double)new TimeSpan(diff).Days / 30);
                return months > 1 ? string.Format("{0} {1}", months, AppResource.DateTimeMonthsAgoMessage) : AppResource.DateTimeMonthAgoMessage;
            }

            // Ages of 360 to 729 days give 0 or 1 here, and both show the singular year message.
            var years = (int)Math.Floor((double)new TimeSpan(diff).Days / 365);
            return years > 1 ? string.Format("{0} {1}", years, AppResource.DateTimeYearsAgoMessage) : AppResource.DateTimeYearAgoMessage;
        }

        /// <summary>
        /// Returns Color.Default when the key is missing; a resource under the key that is not a
        /// Color throws InvalidCastException.
        /// </summary>
        public static Color GetColorFromKey(string key)
        {
            Color color = Color.Default;
#pragma warning disable CS0618 // Type or member is obsolete
            if (Application.Current.Resources.ContainsKey(key))
                color = (Color)Application.Current.Resources[key];
#pragma warning restore CS0618 // Type or member is obsolete
            return color;
        }

        /// <summary>
        /// async void, so callers cannot await it and its exceptions do not reach them. It moves
        /// the view one page width off-screen instantly (duration 0), then slides it back to 0 over
        /// ViewAnimationSpeed ms. The slide comes from the left for right-to-left layouts and from
        /// the right otherwise, and nothing runs when AnimationsEnabled is false.
        /// </summary>
        public static async void AnimateView(Xamarin.Forms.View view, FlowDirection flowDirection)
        {
            if (AnimationsEnabled)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                if (flowDirection == FlowDirection.RightToLeft)
                {
                    await view.TranslateTo(-Application.Current.MainPage.Width, 0, 0, Easing.Linear)
                  .ContinueWith(async (c) =>
                  {
                      await view.TranslateTo(0, 0, ViewAnimationSpeed, Easing.Linear);
                  });
                }
                else
                {
                    await view.TranslateTo(Application.Current.MainPage.Width, 0, 0, Easing.Linear)
                   .ContinueWith(async (c) =>
                   {
                       await view.TranslateTo(0, 0, ViewAnimationSpeed, Easing.Linear);
                   });
                }
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

        /// <summary>
        /// Returns the mode to switch to without applying it: TailTruncation unless the label
        /// already uses it, in which case WordWrap.
        /// </summary>
        public static LineBreakMode SwitchLineBreakMode(Label label)
        {
            if (label.LineBreakMode != LineBreakMode.TailTruncation)
                return LineBreakMode.TailTruncation;
            return LineBreakMode.WordWrap;
        }

        /// <summary>
        /// Shows one button when only positiveBtnText is set, two when both are set, and nothing
        /// when positiveBtnText is empty. Returns true in every case, ignoring which button was
        /// tapped.
        /// </summary>
        internal static async System.Threading.Tasks.Task<bool> ShowErrorAlert(string title, string message, string positiveBtnText, string negativeBtnText = null)
        {
            if (!string.IsNullOrEmpty(positiveBtnText) && string.IsNullOrEmpty(negativeBtnText))
            {

#pragma warning disable CS0618 // Type or member is obsolete
                await Application.Current.MainPage.DisplayAlert(title, message, positiveBtnText);
            }
            else if (!string.IsNullOrEmpty(positiveBtnText) && !string.IsNullOrEmpty(negativeBtnText))
            {
                await Application.Current.MainPage.DisplayAlert(title, message, positiveBtnText, negativeBtnText);
#pragma warning restore CS0618 // Type or member is obsolete
            }

            return true;
        }

        /// <summary>
        /// Clears every effect on the view before adding the focus effect, so any other effects on
        /// it are lost. The effect is resolved by the name 'Effects.FocusEffect', which must match
        /// its exported group and name.
        /// </summary>
        public static void SetAccessibilityFocusToControl(Xamarin.Forms.View view)
        {
            view.Effects.Clear();
            view.Effects.Add(Effect.Resolve("Effects.FocusEffect"));
        }
    }
}
