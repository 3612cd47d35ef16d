/*
 * Declares the contracts that shared code calls and that platform or manager classes implement:
 * authentication, accessibility checks, cache and database clearing, culture, page-visit tracking,
 * file download and viewing, camera, analytics, certificates, categories, sync, scheduling and
 * toasts. The interfaces hold no logic and fix only signatures, so any change to one must be
 * matched in every implementing class. Two static classes add string tables: image sources, and
 * the HTML wrapper and XPath queries for question content.
 */
using System;
namespace ValdaRen.Helpers
{
    public interface IAuthenticator
    {
        /// <summary>
        /// Takes the URI where sign-in starts and the redirect URI that ends it, and completes
        /// asynchronously with an AuthResult.
        /// </summary>
        System.Threading.Tasks.Task<ValdaRen.Model.ExternalAuthentication.AuthResult> AuthenticateAsync(Uri initialUri, Uri redirectUri);

        bool IsChromeEnabled();
    }
    public interface ICheckAccessibility
    {
        bool IsAccessibilityEnabled();
    }
    public interface IClearData
    {
        /// <summary>
        /// Clearing the cache is synchronous and reports nothing. The offline-content and database
        /// clears are awaited and report success as a bool.
        /// </summary>
        void ClearCache();

        System.Threading.Tasks.Task<bool> ClearOfflineContent();

        System.Threading.Tasks.Task<bool> ClearDB();
    }
    public interface ICultureInfo
    {
        /// <summary>
        /// Takes a culture name as a string, while GetCurrentCultureInfo returns a CultureInfo
        /// object.
        /// </summary>
        void SetCurrentCulture(string languageCulture);
        System.Globalization.CultureInfo GetCurrentCultureInfo();
    }
    /// <summary>
    /// Declared without an access modifier, so it is internal to this assembly, unlike the public
    /// interfaces around it.
    /// </summary>
    interface ITrackEventListener
    {
        /// <summary>
        /// The default of 0 is supplied at the call site only when the call is made through this
        /// interface type. An implementing class may declare a different default for calls made on
        /// itself.
        /// </summary>
        void TrackPageVisit(double pageVisitDurationInMilliseconds = 0);
    }
    public interface IViewUpdateListener
    {
        void NavigateViewHandling(String token);
    }
    public interface IWebRedirectAuthenicator
    {
        /// <summary>
        /// Returns a Xamarin.Auth WebRedirectAuthenticator built for the given start and redirect
        /// URIs, whereas IAuthenticator returns a finished AuthResult.
        /// </summary>
        Xamarin.Auth.WebRedirectAuthenticator GetAuthenticator(Uri initialUri, Uri redirectUri);
    }
    public static class IconConstantsHelper
    {
        public const string CheckBox = "resource://ValdaRen.Images.checkbox.svg";
        public const string TickedCheckBox = "resource://ValdaRen.Images.tickCheckbox.svg";
        public const string AppIcon = "icon.png";
        public const string BackArrow = "back_arrow.png";
        public const string DownloadIcon = "resource://ValdaRen.Images.download.svg";
        /// <summary>
        /// Points at the same file as CorrectAnsCircle, just as QuizThumbnail shares its file with
        /// QuizFallbackIcon.
        /// </summary>
        public const string DownloadedIcon = "resource://ValdaRen.Images.green_tick.svg";
        public const string UserIcon = "resource://ValdaRen.Images.user.svg";
        public const string UserBgIcon = "oval.png";
        public const string LinkedInIcon = "linkedin.png";
        public const string MenuDownloadsIcon = "menu_downloads.png";
        public const string MenuProfileIcon = "menu_profile.png";
        public const string LearnIcon = "learn.png";
        public const string JobsIcon = "jobs.png";
        public const string JobAppliedImageSource = "ic_check_circle.png";
        public const string QuizThumbnail = "resource://ValdaRen.Images.quizThumbnail.svg";
        public const string QuizBanner = "resource://ValdaRen.Images.quiz_start_icon.svg";
        public const string ExamBanner = "resource://ValdaRen.Images.exam_start_icon.svg";
        public const string NoDownloadedLessonsImageSource = "resource://ValdaRen.Images.no_downloads.svg";
        public const string CorrectAnsCircle = "resource://ValdaRen.Images.green_tick.svg";
        public const string LessonPlayerIcon = "resource://ValdaRen.Images.lesson_play_icon.svg";
        public const string QuizNextBtnIcon = "resource://ValdaRen.Images.click_deep_right.svg";
        public const string QuizPrevBtnIcon = "resource://ValdaRen.Images.click_deep_left.svg";
        public const string SearchSVGIcon = "resource://ValdaRen.Images.search_white.svg";
        public const string FallbackIcon = "Fallback_Image.png";
        public const string LessonFallbackIcon = "resource://ValdaRen.Images.lesson_fallback_Img.svg";
        public const string QuizFallbackIcon = "resource://ValdaRen.Images.quizThumbnail.svg";
        public const string profileEditIcon = "resource://ValdaRen.Images.profile_edit.svg";
        public const string ExamThumbnail = "resource://ValdaRen.Images.exam_thumbnail.svg";
        public const string ForumsIcon = "resource://ValdaRen.Images.message.svg";
        public const string CloseIcon = "resource://ValdaRen.Images.close_icon.svg";
        public const string CloseIconWhite = "resource://ValdaRen.Images.close_icon_white.svg";
        public const string ForumsUserFallbackIcon = "resource://ValdaRen.Images.user_fallback_circle.svg";
        public const string ForumsPostCommentIcon = "resource://ValdaRen.Images.icon_comment_post.svg";
        public const string ForumsEmptyStateIcon = "resource://ValdaRen.Images.forum_empty_state.svg";
        public const string NavBarBackImage = "navigationBackArrow.png";
        public const string LessonNumberBg = "resource://ValdaRen.Images.lesson_no_bg.svg";
        public const string LessonCompleted = "resource://ValdaRen.Images.lesson_completed_icon.svg";
        public const string LessonDownloaded = "resource://ValdaRen.Images.downloaded_lesson.svg";
        public const string PdfBackgroundImage = "pdfBackground.png";
        public const string RightArrow = "right_arrow.png";
        public const string SelectedLanguage = "resource://ValdaRen.Images.selected_language_radio.svg";
        public const string UnselectedLanguage = "resource://ValdaRen.Images.unselected_language_radio.svg";
        public const string ProfileArrow = "profile_arrow_icon.png";
        public const string CertificateImage = "resource://ValdaRen.Images.certificate.svg";
        public const string LockImage = "resource://ValdaRen.Images.lock.svg";
        public const string MaximizeImage = "resource://ValdaRen.Images.maximize_icon.svg";
        public const string SwipeUpImage = "resource://ValdaRen.Images.swipe_up_icon.svg";
        public const string UnlockImage = "resource://ValdaRen.Images.unlock.svg";
        public const string CertificateIconImage = "resource://ValdaRen.Images.certificate_icon.svg";
        public const string AboutImage = "resource://ValdaRen.Images.about.svg";
        public const string NoticeBoardIcon = "noticeboard_icon.png";
        public const string BellIcon = "bell.png";
        public const string BellUnreadIcon = "bell_unread.png";
        public const string NoticeBoardUnreadIcon = "noticeboard_unread.png";
        public const string SearchIcon = "search.png";
        /// <summary>
        /// Has no file extension, unlike the other bare image names.
        /// </summary>
        public const string NotificationUnreadIcon = "selected_dot";
        public const string ExamQuizBanner = "resource://ValdaRen.Images.exam_quiz_banner.svg";
        public const string LessonLockedImage = "resource://ValdaRen.Images.LessonLockedImage.svg";
        public const string ExamCapturePic = "resource://ValdaRen.Images.exam_capture_pic.svg";
        public const string EmptyState = "resource://ValdaRen.Images.empty_state.svg";
        public const string NoInternetIcon = "resource://ValdaRen.Images.no_internet.svg";
        public const string CollapseIcon = "resource://ValdaRen.Images.collapse.svg";
        public const string DeleteIcon = "resource://ValdaRen.Images.delete.svg";
        public const string DownloadWhiteIcon = "resource://ValdaRen.Images.download_white.svg";
        public const string DownloadedCourseWhiteIcon = "resource://ValdaRen.Images.downloaded_course.svg";
        public const string WarningIcon = "resource://ValdaRen.Images.warning.svg";
        public const string DownloadedCourseWhiteIconPng = "downloaded_course_toolbaritem.png";
        public const string ExitImage = "resource://ValdaRen.Images.Exit.svg";
        public const string audio_thumbImage = "resource://ValdaRen.Images.audio_thumb.svg";

    }
    public static class QuestionHtmlHelper
    {
        /// <summary>
        /// A full HTML page for a question body, where {0} marks the spot for the content. The
        /// viewport meta sets width to the device and disables pinch zoom. The img rules cap images
        /// at the container width with 8px vertical margins. #00000000 is an eight-digit colour
        /// whose last pair, the alpha, is 00, which makes the body fully transparent.
        /// </summary>
        public const string HtmlWrapperString = "\r\n<html>\r\n<head>\r\n    <meta charset = \"UTF-8\" >\r\n    <meta name=\"viewport\" id=\"viewport\" content=\"width=device-width,user-scalable=no\">\r\n    <style text=\"text/css\">         \r\n        img {\r\n            max-width: 100%;\r\n            vertical-align: middle;\r\n            margin: 8px 0;\r\n        }  \r\n    </style> \r\n</head>\r\n<body style=\"background-color: #00000000;\">    \r\n        {0}    \r\n</body>\r\n</html>";
        /// <summary>
        /// XPath selecting every figcaption element anywhere in the parsed document, since the //
        /// axis is not limited to one level.
        /// </summary>
        public const string OptionTextXPath = "//figcaption";
        /// <summary>
        /// Likewise selects every img element at any depth.
        /// </summary>
        public const string ImageElementXPath = "//img";
    }
}
namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// The Get methods return void, so results do not come back through the return value. The Set
    /// methods take either a single Category or a whole list.
    /// </summary>
    public interface ICategoryManager
    {
        void GetAllCategories();
        void GetCategoryDetails(int id);
        void SetCategoryDetails(ValdaRen.Model.Category category);
        void SetAllCategoryDetails(System.Collections.Generic.List<ValdaRen.Model.Category> categoryList);
    }
    public interface IClientCertificateManager
    {
        /// <summary>
        /// Completes with a Status from EnumHelper paired with a string for the given course.
        /// </summary>
        System.Threading.Tasks.Task<System.Tuple<ValdaRen.Helpers.EnumHelper.Status, string>> GetCertificateFromService(ValdaRen.Model.Course courseObj);
        void GetCertificatesAchieved();
    }
}

namespace ValdaRen.Manager
{
    /// <summary>
    /// Setup and update-manager registration take an app id string, and TrackCustomException
    /// reports a single exception.
    /// </summary>
    public interface IAppCenterAnalytics
    {
        void InitiateAppCenterSDK(String appid);
        void UnregisterUpdateManager();
        void RegisterUpdateManager(String appid);
        void TrackCustomException(Exception e);
    }
    public interface IAppCenterAnalyticsService
    {
        void TrackAppScreen(string PageNameToTrack);
        void TrackAppEvent(string GAEventCategory, string EventToTrack, string EventLabel);
        void TrackAppException(Exception e, bool isFatalException);
    }
    public interface IAppInformation
    {
        System.String GetVersionNumber();
        System.Threading.Tasks.Task<Boolean> CheckUpdate();
        bool IsAnimationsEnabled();
        void ExitApp();
    }
    public interface IFileManager
    {
        /// <summary>
        /// Takes a URL, a file name and a course id, and returns void, so completion is not
        /// reported through the call.
        /// </summary>
        void DownloadCertificate(String url, string fileName, int courseId);
    }
    public interface IHttpClientHandler
    {
        System.Threading.Tasks.Task<System.Net.Http.HttpClient> GetHttpClient(String url);
    }
    public interface IOfflineScheduler
    {
        void OfflineJobScheduler();
    }
    public interface IOpenCamera
    {
        /// <summary>
        /// The result comes back through the ClientConstants callback delegate, not a return value.
        /// </summary>
        void TakePicture(ValdaRen.Manager.ClientManager.ClientConstants.IsUserImageTakenForExamQuiz callBack);
    }
    public interface IOpenUrl
    {
        /// <summary>
        /// Takes the file URL and name, an id, the lesson name, a LessonMode (view, download, or
        /// download with notification) and a progress listener, and completes with
        /// DownloadResultData.
        /// </summary>
        System.Threading.Tasks.Task<ValdaRen.Helpers.StringConstants.DownloadResultData> DownloadFile(String url, string name, int id, string lessonName, ValdaRen.Helpers.EnumHelper.LessonMode lessonMode, ValdaRen.Manager.ClientManager.ClientConstants.LessonDownloadProgressListener viewDownloadProgressListener);
        System.Threading.Tasks.Task<Boolean> ViewFile(String filePath, String fileType);
        /// <summary>
        /// Returns a String rather than a bool, so a caller gets text back, not a yes/no answer.
        /// </summary>
        String IsFileExists(String fileName);
        System.Threading.Tasks.Task DeleteLocalFile(String lessonUrl);
        void DeleteTempFiles();
        void InitiateVideoViewMgr(String source);
        void PauseVideo();
        System.Collections.Generic.List<System.IO.Stream> ReadUserExamTakeImagesFromLocal();
        void DeleteTempFilesForCameraImages();
        void UpdateDownloadProgressListener(ValdaRen.Manager.ClientManager.ClientConstants.LessonDownloadProgressListener ViewDownloadProgressListener);
        Boolean IsFileTypeSupported(String filePath, String fileType);
        void CancelDownloadingTask();
    }
    public interface ISyncManager
    {
        void PerformSync();
    }
    public interface ITaskScheduler
    {
        void SetRepeatingScheduler();
        void SetRetryScheduler();
    }
    public interface IToastImpl
    {
        /// <summary>
        /// showLong defaults to false when the call is made through this interface type.
        /// </summary>
        void ShowToast(String toastString, Boolean showLong = false);
    }
}
