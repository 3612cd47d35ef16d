using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.Model.ExternalAuthentication;
using ValdaRen.Model.T;
using ValdaRen.Model.CKBModels;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Single facade that also brings in course content and login. Quiz, course, job, lesson, org,
    /// forum, token, user, registration, certificate and notification members are declared again
    /// here rather than inherited. Because of that, an implementation is not usable as those
    /// narrower interfaces unless it declares them too.
    /// </summary>
    public interface IServiceConfigurationManager : IServiceCourseContentManager, IServiceLoginManager
    {       
        /// <summary>
        /// Sends the answers for the given quiz id and returns the server's result.
        /// </summary>
        Task<SubmitQuizResponse> SubmitAnswersToQuiz(int quizId, List<SubmitAnswer> submitAnswers);

        /// <summary>
        /// Uploads the user image on exam quiz.
        /// </summary>
        /// <returns>The user image on exam quiz.</returns>
        /// <param name="quizId">Quiz identifier.</param>
        /// <param name="imageDataStreamList">Image data stream list.</param>
        Task<EnumHelper.Status> UploadUserImageOnExamQuiz(int quizId, List<Stream> imageDataStreamList);

        /// <summary>
        /// Gets all the courses.
        /// </summary>
        /// <returns>The all courses.</returns>
        Task<List<Course>> GetAllCourses();

        /// <summary>
        /// Gets the registered categories data.
        /// </summary>
        /// <returns>The registered categories data.</returns>
        Task<List<Category>> GetRegisteredCategoriesData();

        // Gets the call CKB Search API
        Task<CKBSearchResponse> GetCKBSearchResults(string searchString);

        /// <summary>
        /// Gets the Course details.
        /// </summary>
        void GetCourseDetails();       
       
        /// <summary>
        /// Sets the course complete.
        /// </summary>
        void SetCourseComplete();

        /// <summary>
        /// Downloads the course.
        /// </summary>
        void DownloadCourse();

        /// <summary>
        /// Updates the course module status.
        /// </summary>
        /// <returns>The course module status.</returns>
        /// <param name="list">List.</param>
        Task<CourseModuleResponseList> UpdateCourseModuleStatus(ModulesList list);

        /// <summary>
        /// Gets the course meta data.
        /// </summary>
        Task<CourseMetaContent> GetCourseMetaContent(int courseId);

        /// <summary>
        /// Gets all Jobs to deployment
        /// </summary>
        /// <returns>The all Jobs to deployment.</returns>
        Task<List<Job>> GetAllJobs(int start, int count);

        /// <summary>
        /// Gets the Job details of specified Id.
        /// </summary>
        /// <returns>The Job details.</returns>
        /// <param name="Id">Identifier.</param>
        List<Lesson> GetJobDetails(int Id);

        /// <summary>
        /// Sets the Job details to the database.
        /// </summary>
        /// <param name="Job">Job.</param>
        /// <param name="CourseValue">Course Value.</param>
        void SetJobDetails(Job Job, int CourseValue);

        /// <summary>
        /// Sets the Job details to the database.
        /// </summary>
        /// <param name="Job">Job.</param>
        /// <param name="CourseValue">Course Value.</param>
        void SetJobDetails(List<Job> Job, int CourseValue);

        /// <summary>
        /// The result is an enum status rather than an exception, so callers must check it.
        /// </summary>
        Task<EnumHelper.JobApplyStatus> ApplyJob(Job selectedJob);

        /// <summary>
        /// Gets the Lesson details of specified Id.
        /// </summary>
        /// <returns>The Lesson details.</returns>
        /// <param name="Id">Identifier.</param>
        List<Lesson> GetLessonDetails(int Id);

        /// <summary>
        /// Gets the All Downloaded Lessons
        /// </summary>
        /// <returns>The all downlaoded Lessonss.</returns>
        List<Lesson> GetAllDownloadedLessons();

        /// <summary>
        /// Sets the Lesson complete to the database.
        /// </summary>
        void SetLessonComplete();

        /// <summary>
        /// Downloads the Lesson.
        /// </summary>
        /// <param name="Id">Identifier.</param>
        void DownloadLesson(int Id);

        /// <summary>
        /// Gets the Valid blob url.
        /// </summary>
        /// <returns>The valid blob url for a lesson.</returns>
        /// <param name="lessonBlobUrl">Lesson blob url.</param>
        /// <param name="lessonId">Lesson id.</param>
        Task<string> GetValidBlobUrl(string lessonBlobUrl, int lessonId);

        /// <summary>
        /// Gets the valid blob url of all lesson.
        /// </summary>
        /// <returns>The all lesson valid blob url.</returns>
        /// <param name="courseId">Course id.</param>
        Task<List<Lesson>> GetAllLessonValidBlobUrl(int courseId);

        /// <summary>
        /// Gets the secure token for the course
        /// </summary>
        /// <returns>The video lesson course token.</returns>
        /// <param name="courseId">Course id.</param>
        Task<string> GetVideoLessonCourseToken(int courseId);

        /// <summary>
        /// Gets all organizations.
        /// </summary>
        void GetAllOrganizations();

        /// <summary>
        /// Gets the organization details.
        /// </summary>
        /// <param name="Id">Identifier.</param>
        void GetOrganizationDetails(int Id);

        /// <summary>
        /// Sets the organization details.
        /// </summary>
        /// <param name="organization">Organization.</param>
        void SetOrganizationDetails(Category organization);

        /// <summary>
        /// Gets all the forum comments for lesson.
        /// </summary>
        /// <returns>The all forum comments for lesson.</returns>
        /// <param name="lessonId">Lesson identifier.</param>
        Task<List<ForumComment>> GetForumCommentsForLesson(int lessonId);

        /// <summary>
        /// Submits the forum comment for lesson.
        /// </summary>
        /// <returns>The forum comment for lesson.</returns>
        /// <param name="lessonId">Lesson identifier.</param>
        /// <param name="postMessage">Post message.</param>
        /// <param name="parentPost">Parent post.</param>
        Task<ForumComment> SubmitForumCommentForLesson(int lessonId, string postMessage, string parentPost);

        /// <summary>
        /// Submits the reply comment for lesson.
        /// </summary>
        /// <returns>The reply comment for lesson.</returns>
        /// <param name="lessonId">Lesson identifier.</param>
        /// <param name="postMessage">Post message.</param>
        /// <param name="parentPost">Parent post.</param>
        Task<Reply> SubmitReplyCommentForLesson(int lessonId, string postMessage, string parentPost);

        /// <summary>
        /// Refreshes the token with the specified identity provider.
        /// </summary>
        /// <returns>The token refresh response.</returns>
        /// <param name="identityProvider">Identity provider.</param>
        /// <param name="refreshToken">Refresh token.</param>
        Task<TokenRefreshResponse> RefreshToken(EnumHelper.IdentityProvider identityProvider, string refreshToken);

        /// <summary>
        /// Gets the details of user profile from api.
        /// </summary>
        /// <returns>The user profile details from api.</returns>
        Task<List<UserProfileItem>> GetUserProfileDetailsFromAPI();

        /// <summary>
        /// Updates the user details API.
        /// </summary>
        /// <returns>The user details API.</returns>
        /// <param name="userProfile">User profile.</param>
        Task<EnumHelper.Status> UpdateUserDetailsAPI(List<UserProfileItem> userProfile);

        /// <summary>
        /// Updates the profile picture API.
        /// </summary>
        /// <returns>The profile picture API.</returns>
        /// <param name="profilePicData">Profile pic data.</param>
        Task<string> UpdateProfilePictureAPI(ProfilePicture profilePicData);

        /// <summary>
        /// Gets the unregistered categories data.
        /// </summary>
        /// <returns>The unregistered categories data.</returns>
        Task<List<Category>> GetUnRegisteredCategoriesData();

        /// <summary>
        /// Registers the course via API call.
        /// </summary>
        /// <returns>The course.</returns>
        /// <param name="courseData">Course data.</param>
        Task<EnumHelper.Status> RegisterCourse(Course courseData);

        /// <summary>
        /// Gets the certificate from service.
        /// </summary>
        /// <returns>The certificate from service.</returns>
        Task<string> GetCertificateFromService(int CourseId);

        /// <summary>
        /// Gets the certificates achieved.
        /// </summary>
        void GetCertificatesAchieved();

        /// <summary>
        /// Gets all notifications for user.
        /// </summary>
        /// <returns>The all notifications for user.</returns>
        /// <param name="adminOnlyNotifications">If set to <c>true</c> admin only notifications.</param>
        /// <param name="retrieveAnnouncementsOnly">If set to <c>true</c> retrieve announcements only.</param>
        Task<List<Notification>> GetAllNotificationsForUser(bool adminOnlyNotifications, bool retrieveAnnouncementsOnly);

        /// <summary>
        /// Gets the notifications for user.
        /// </summary>
        /// <returns>The notifications for user.</returns>
        /// <param name="createdBefore">Created before.</param>
        /// <param name="adminOnlyNotifications">If set to <c>true</c> admin only notifications.</param>
        /// <param name="retrieveAnnouncementsOnly">If set to <c>true</c> retrieve announcements only.</param>
        Task<NotificationServiceResponseEntity> GetNotificationsForUser(DateTime createdBefore, bool adminOnlyNotifications, bool retrieveAnnouncementsOnly);

        /// <summary>
        /// Updates the notification status.
        /// </summary>
        /// <returns>The notification status.</returns>
        /// <param name="notificationStatusUpdates">Notification status updates.</param>
        Task<List<NotificationStatusUpdateResponse>> UpdateNotificationStatus(List<NotificationStatusUpdate> notificationStatusUpdates);

    }
}
