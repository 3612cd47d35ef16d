/*
 * Holds relative endpoint paths for the API together with the base server address they are
 * appended to.
 */
namespace ValdaRen.Helpers
{
    internal class ApiConstants
    {
        public const string JobApplyUrl = "v2/basicJobApplications";

        public const string CourseUri = "v1/Courses";

        public const string CourseUriV2 = "v2/Courses";

        public const string LessonUri = "v1/lessons";

        public const string ProfileUri = "v1/Profile";

        public const string ProfileUriV2 = "v2/Profile";

        public const string UpdateProfilePictureUri = "v1/Profile/Picture";

        public const string QuizUri = "v1/quizzes";

        public const string UpdateCourseModuleUri = "v1/Courses/Status";

        public const string PageViewEventAnalyticsApi = "ActivityAndUsage/SubmitActivityAndUsageData";

        public const string NotificationsUrl = "v1/notifications";

        public const string RefreshTokenUri = "v1/ExternalAuthToken/RefreshToken";

        public const string SearchApi = "v1/content";

        public static string BaseUrl = DeploymentConstants.BaseUrl;

        /// <summary>
        /// Static initializers run in textual order, so BaseUrl is already set here. ApiUrl is
        /// computed once, and later assignments to BaseUrl do not change it.
        /// </summary>
        public static string ApiUrl = BaseUrl + "/api";
    }
}
