/*
 * Single entry point for service work, forwarding each request to the matching lazily created
 * singleton manager and returning that manager's result unchanged. The targets cover certificates,
 * user profile, quizzes, jobs, courses, lessons, organizations, course content, forum,
 * registration and notifications. It holds no state of its own, so calls can come in any order,
 * and each one reads the target's Instance at call time. Token refresh is the one case that builds
 * a new manager per call, because the authentication manager is bound to one identity provider.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.Model.CKBModels;
using ValdaRen.Model.ExternalAuthentication;
using ValdaRen.Model.T;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ServiceManager
{
    public class ServiceConfigurationManager : IServiceConfigurationManager, IServiceCourseContentManager, IServiceLoginManager
    {
        public async Task<string> GetCertificateFromService(int courseId)
        {
            // Casting to the interface selects the member the target exposes through that
            // interface. Explicit implementations such as ApplyJob and DownloadCourse are
            // reachable only this way.
            return await ((IServiceCertificateManager)ServiceCertificateManager
                   .Instance).GetCertificateFromService(courseId);
        }
        public void GetCertificatesAchieved()
        {
            ((IServiceCertificateManager)ServiceCertificateManager
                .Instance).GetCertificatesAchieved();
        }

        /// <summary>
        /// User profile reads and writes pass straight through to ServiceUserManager.Instance with
        /// no change to arguments or result.
        /// </summary>
        public async Task<List<UserProfileItem>> GetUserProfileDetailsFromAPI()
        {
            return await ((IServiceUserManager)ServiceUserManager.Instance).GetUserProfileDetailsFromAPI();
        }
        public async Task<EnumHelper.Status> UpdateUserDetailsAPI(List<UserProfileItem> userProfile)
        {
            return await ((IServiceUserManager)ServiceUserManager.Instance).UpdateUserDetailsAPI(userProfile);
        }
        public async Task<String> UpdateProfilePictureAPI(ProfilePicture profilePicData)
        {
            return await ((IServiceUserManager)ServiceUserManager.Instance).UpdateProfilePictureAPI(profilePicData);
        }

        /// <summary>
        /// Quiz answers and exam images go to ServiceQuizManager, which hands both to the REST
        /// service unchanged.
        /// </summary>
        public async Task<SubmitQuizResponse> SubmitAnswersToQuiz(int quizId, List<SubmitAnswer> submitAnswers)
        {

            return await ((IServiceQuizManager)ServiceQuizManager.Instance).SubmitAnswersToQuiz(quizId, submitAnswers);
        }
        public async Task<EnumHelper.Status> UploadUserImageOnExamQuiz(int quizId, List<Stream> imageDataStreamList)
        {
            return await ((IServiceQuizManager)ServiceQuizManager.Instance).UploadUserImageOnExamQuiz(quizId, imageDataStreamList);
        }

        

        /// <summary>
        /// Jobs are requested by start offset and count, and ServiceJobManager reads them from the
        /// LinkedIn service rather than the REST service.
        /// </summary>
        public async Task<List<Job>> GetAllJobs(int start, int count)
        {
            return await ((IServiceJobManager)ServiceJobManager.Instance).GetAllJobs(start, count);
        }

        public List<Lesson> GetJobDetails(int Id)
        {
            return ((IServiceJobManager)ServiceJobManager.Instance).GetJobDetails(Id);
        }

        public void SetJobDetails(Job Job, int CourseValue)
        {
            ((IServiceJobManager)ServiceJobManager.Instance).SetJobDetails(Job, CourseValue);
        }

        public void SetJobDetails(List<Job> Job, int CourseValue)
        {
            ((IServiceJobManager)ServiceJobManager.Instance).SetJobDetails(Job, CourseValue);
        }
        /// <summary>
        /// ServiceJobManager implements ApplyJob explicitly, so this cast is what makes the call
        /// possible.
        /// </summary>
        public async Task<EnumHelper.JobApplyStatus> ApplyJob(Job selectedJob)
        {
            return await ((IServiceJobManager)ServiceJobManager
                .Instance).ApplyJob(selectedJob);
        }

        /*
         * Start course related code
         * 
         * */
        public async Task<List<Course>> GetAllCourses()
        {
            return await ((IServiceCourseManager)ServiceCourseManager.Instance).GetAllCourses();
        }
        public async Task<List<Category>> GetRegisteredCategoriesData()
        {
            return await ((IServiceCourseManager)ServiceCourseManager
                   .Instance).GetRegisteredCategoriesData();
        }

        public async Task<CKBSearchResponse>GetCKBSearchResults(string searchString)
        {
            return await ((IServiceCourseManager)ServiceCourseManager.Instance)
                   .GetCKBSearchResults(searchString);
        }

        public void GetCourseDetails()
        {
            ((IServiceCourseManager)ServiceCourseManager
                .Instance).GetCourseDetails();
        }
        public void SetCourseComplete()
        {
            ((IServiceCourseManager)ServiceCourseManager
                .Instance).SetCourseComplete();
        }
        /// <summary>
        /// Explicit implementation: this member is visible only through an
        /// IServiceConfigurationManager reference, not on the class itself. It forwards to
        /// ServiceCourseManager's own explicit DownloadCourse.
        /// </summary>
        void IServiceConfigurationManager.DownloadCourse()
        {
            ((IServiceCourseManager)ServiceCourseManager
                .Instance).DownloadCourse();
        }

        public async Task<CourseModuleResponseList> UpdateCourseModuleStatus(ModulesList list)
        {
            return await ((IServiceCourseManager)ServiceCourseManager
                .Instance).UpdateCourseModuleStatus(list);
        }

        /// <summary>
        /// The target member has a different name: this forwards to GetCourseMetaDataAsync.
        /// </summary>
        public async Task<CourseMetaContent> GetCourseMetaContent(int courseId)
        {
            return await ((IServiceCourseManager)ServiceCourseManager
                .Instance).GetCourseMetaDataAsync(courseId);
        }

        public async Task<string> GetVideoLessonCourseToken(int courseId)
        {
            try
            {
                return await ((IServiceCourseManager)ServiceCourseManager
                    .Instance).GetVideoLessonCourseToken(courseId);
            }
            catch (Exception)
            {
                // throw; rethrows the original exception, so the caller sees the course manager's
                // exception type and stack trace.
                throw;
            }
        }

        /*
         * End course related code
         * */

        /**
         * 
         * Start lessons related code
         * **/

        public List<Lesson> GetLessonDetails(int Id)
        {
           return ((IServiceLessonManager)ServiceLessonManager.Instance).GetLessonDetails(Id);
        }

        public List<Lesson> GetAllDownloadedLessons()
        {
            return ((IServiceLessonManager)ServiceLessonManager.Instance).GetAllDownloadedLessons();
        }

        public void SetLessonComplete()
        {
            ((IServiceLessonManager)ServiceLessonManager.Instance).SetLessonComplete();
        }

        public void DownloadLesson(int Id)
        {
            ((IServiceLessonManager)ServiceLessonManager.Instance).DownloadLesson(Id);
        }

        /// <summary>
        /// Non-async forwards like this one hand back the target's task as is, so a failure still
        /// shows up when the caller awaits it.
        /// </summary>
        public Task<string> GetValidBlobUrl(string lessonBlobUrl, int lessonId)
        {
            return ((IServiceLessonManager)ServiceLessonManager.Instance).GetValidBlobUrl(lessonBlobUrl,lessonId);
        }

        public async Task<List<Lesson>> GetAllLessonValidBlobUrl(int courseId)
        {
            return await ((IServiceLessonManager)ServiceLessonManager.Instance).GetAllLessonValidBlobUrl(courseId);
        }
        public void GetAllOrganizations()
        {
            ((IServiceOrgManager)ServiceOrganizationManager.Instance)
                .GetAllOrganizations();
        }

        public void GetOrganizationDetails(int Id)
        {
            ((IServiceOrgManager)ServiceOrganizationManager
                .Instance).GetOrganizationDetails(Id);
        }

        public void SetOrganizationDetails(Category organization)
        {
            ((IServiceOrgManager)ServiceOrganizationManager
                .Instance).SetOrganizationDetails(organization);
        }

        /// <summary>
        /// Course content comes from ServiceCourseContentManager, which asks the REST service for
        /// the whole content of the given course object.
        /// </summary>
        public Task<CourseContent> GetAllCourseContent(Course courseObj)
        {
            return ((IServiceCourseContentManager)ServiceCourseContentManager.Instance).GetAllCourseContent(courseObj);
        }

        /// <summary>
        /// Returns top-level comments, each with its replies nested, as assembled by
        /// ServiceForumManager.
        /// </summary>
        public Task<List<ForumComment>> GetForumCommentsForLesson(int lessonId)
        {
            return ((IServiceForumManager)ServiceForumManager.Instance).GetForumCommentsForLesson(lessonId);
        }

        public Task<ForumComment> SubmitForumCommentForLesson(int lessonId, string postMessage, string parentPost)
        {

            return ((IServiceForumManager)ServiceForumManager.Instance).SubmitForumCommentForLesson(lessonId, postMessage, parentPost);
        }
        /// <summary>
        /// Replies take the same submit path as comments in ServiceForumManager. Only the shape of
        /// the returned object differs.
        /// </summary>
        public Task<Reply> SubmitReplyCommentForLesson(int lessonId, string postMessage, string parentPost)
        {
            return ((IServiceForumManager)ServiceForumManager.Instance).SubmitReplyCommentForLesson(lessonId, postMessage, parentPost);
        }

        /// <summary>
        /// Parameter order here is provider then token. The provider goes to the constructor of a
        /// new ServiceAuthenticationManager, and only the token goes to its RefreshToken.
        /// </summary>
        public Task<TokenRefreshResponse> RefreshToken(EnumHelper.IdentityProvider identityProvider, string refreshToken)
        {
            IServiceAuthenticationManager authenticationManager =
                   (new ServiceAuthenticationManager(identityProvider));
            return authenticationManager.RefreshToken(refreshToken);
        }

        public Task<List<Category>> GetUnRegisteredCategoriesData()
        {
            // Maps to the registration manager's GetAllUnRegisteredCourses.
            return ((IServiceCourseRegistrationManager)ServiceCourseRegistrationManager.Instance).GetAllUnRegisteredCourses();
        }

        public Task<EnumHelper.Status> RegisterCourse(Course courseData)
        {
            return ((IServiceCourseRegistrationManager)ServiceCourseRegistrationManager.Instance).RegisterCourse(courseData);
        }
        public async Task<List<Notification>> GetAllNotificationsForUser
            (bool adminOnlyNotifications, bool retrieveAnnouncementsOnly)
        {
            // Both flags pass untouched to the notification manager and on to the REST service.
            return await ((IServiceNotificationManager)ServiceNotificationManager.Instance).GetAllNotificationsForUser
                (adminOnlyNotifications, retrieveAnnouncementsOnly);
        }


        public async Task<NotificationServiceResponseEntity> GetNotificationsForUser(DateTime createdBefore
            , bool adminOnlyNotifications, bool retrieveAnnouncementsOnly)
        {
            // createdBefore is passed along with the two flags. The result is a
            // NotificationServiceResponseEntity rather than a bare list.
            return await ((IServiceNotificationManager)ServiceNotificationManager.Instance).GetNotificationsForUser
                (createdBefore, adminOnlyNotifications, retrieveAnnouncementsOnly);
        }


        public async Task<List<NotificationStatusUpdateResponse>> UpdateNotificationStatus
            (List<NotificationStatusUpdate> notificationStatusUpdates)
        {
            // Sends the whole batch of status updates in one call and returns the REST service's
            // response list.
            return await ((IServiceNotificationManager)ServiceNotificationManager.Instance)
                .UpdateNotificationStatus(notificationStatusUpdates);
        }
    }
}
