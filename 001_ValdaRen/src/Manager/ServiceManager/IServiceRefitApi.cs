using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaRen.Model;
using ValdaRen.Model.ExternalAuthentication;
using Refit;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Interface for the call end-points through REFIT
    /// </summary>
    interface IServiceRefitApi
    {
        // G E T   A L L   O R G A N I S A T I O N
        [Get("/organizations/AllOrganizations")]
        Task<List<Category>> GetOrganisations();

        // G E T    O F F E R   B Y    O R G  I D
        [Get("/organizations/{orgId}/Offers")]
        Task<List<Offer>> GetOffersByOrgId([AliasAs("orgId")] int orgId);

        /// <summary>
        /// AliasAs binds the offerID parameter to the {offerId} placeholder, so an offer id fills
        /// the segment after organizations.
        /// </summary>
        [Get("/organizations/{offerId}/OfferProducts")]
        Task<List<Course>> GetCourcesByOfferID([AliasAs("offerId")] int offerID);

        // G E T    U S E R  C O U R S E S
        [Headers("Content-Type: application/json")]
        [Get("/{MyCoursesUri}")]
        Task<System.Net.Http.HttpResponseMessage> GetUserCourses(string MyCoursesUri, [Header("Authorization")] String access_token);

        //G E T    C O U R S E    M E T A D A T A
        [Headers("Content-Type: application/json")]
        [Get("/{MyCourseDetails}/{courseId}/Metadata")]
        Task<System.Net.Http.HttpResponseMessage> GetCourseMetaData(string MyCourseDetails, [AliasAs("courseId")] int courseId, [Header("Authorization")] String access_token);

        // G E T    U S E R   P R O F I L E   F I E L D S
        [Headers("Content-Type: application/json")]
        [Get("/{GetProfileFieldsUri}")]
        Task<System.Net.Http.HttpResponseMessage> GetUserProfileFields(string GetProfileFieldsUri, [Header("Authorization")] String access_token);

        /// <summary>
        /// Refit reads the attributes above, wherever the comment sits between them and the method.
        /// </summary>
        [Headers("Content-Type: application/json")]
        [Get("/{GetProfileDataUri}")]
        //G E T   U S E R   P R O F I L E   D A T A
        Task<System.Net.Http.HttpResponseMessage> GetUserProfileDetails(string GetProfileDataUri, [Header("Authorization")] String access_token);

        //U P D A T E    U S E R    P R O F I L E   D E T A I L S
        [Headers("Content-Type: application/json")]
        [Put("/{UpdateProfileUri}")]
        Task<System.Net.Http.HttpResponseMessage> UpdateUserProfileDetails(string UpdateProfileUri, [Header("Authorization")] String access_token, [Body] string body);

        //U P D A T E    U S E R    P R O F I L E   P I C T U R E
        [Multipart]
        [Post("/{UpdateProfilePicture}")]
        Task<System.Net.Http.HttpResponseMessage> UpdateUserProfilePicture(string UpdateProfilePicture, [Header("Authorization")] String access_token, [AliasAs("profileImageKey")] StreamPart stream);
              

        //U P L O A D    U S E R    I M A G E    O N    E X A M    Q U I Z
        [Multipart]
        [Post("/{UploadUserImageOnExamQuiz}/{quizId}/UserImages")]
        Task<System.Net.Http.HttpResponseMessage> UploadUserImageOnExamQuiz(string UploadUserImageOnExamQuiz, [AliasAs("quizId")] int quizId, [Header("Authorization")] String access_token,StreamPart stream);

        // C K B    S E A R C H
        [Headers("Content-Type: application/json")]
        [Get("/{searchApi}?search={searchTerm}")]
        Task<System.Net.Http.HttpResponseMessage> GetCKBSearchResults(string searchApi,[AliasAs("searchTerm")] string searchTerm, [Header("Authorization")] string access_token);

        // A P P L Y    F O R   J O B
        [Headers("Content-Type: application/json")]
        [Post("/{BasicJobApplicationApi}")]
        Task<System.Net.Http.HttpResponseMessage>ApplyJob(string BasicJobApplicationApi, [Header("Authorization")] String access_token, [Body] string body);

        // G E T   C O U R S E   Q U I Z E S
        [Get("/{CourseQuizzesApi}/{courseId}")]
        Task<string> GetCourseQuizzes(string CourseQuizzesApi, [AliasAs("courseId")] int courseId);

        // G E T    Q U I Z    Q U E S T I O N S
        [Get("/{QuizQuestionsApi}/{quizId}")]
        Task<string> GetQuizQuestions(string QuizQuestionsApi, [AliasAs("quizId")] int quizId, [Header("Authorization")] string access_token);

        // S U B M I T   A N S W E R   T O   Q U I Z
        [Headers("Content-Type: application/json")]
        [Post("/{SubmitAnswersApi}/{kcid}/answer")]
        Task<System.Net.Http.HttpResponseMessage> SubmitAnswersToQuiz(string SubmitAnswersApi, [AliasAs("kcid")] int kcid, [Header("Authorization")] string access_token, [Body] string body);

        // U P D A T E    C O U R S E    M O D U L E    S T A T U S
        [Headers("Content-Type: application/json")]
        [Put("/{UpdateCourseModuleApi}")]
        Task<System.Net.Http.HttpResponseMessage>UpdateCourseModuleStatus(string UpdateCourseModuleApi, [Header("Authorization")] string access_token, [Body] string body);

        //G E T    C O U R S E    C O N T E N T
        [Headers("Content-Type: application/json")]
        [Get("/{CourseItemUri}/{courseId}/Content")]
        Task<string> GetCourseItems(string CourseItemUri, [AliasAs("courseId")] int courseId, [Header("Authorization")] string access_token);

        // G E T    F O R U M    C O M M E N T S    F O R   L E S S O N
        [Get("/{ForumCommentApi}/{lessonId}/forums")]
        Task<System.Net.Http.HttpResponseMessage> GetForumCommentsForLesson(string ForumCommentApi, [AliasAs("lessonId")] int lessonId, [Header("Authorization")] String access_token);

        // S U B M I T    F O R U M    C O M M E N T    F O R   L E S S O N
        [Headers("Content-Type: application/json")]
        [Post("/{SubmitForumCommentApi}/{lessonId}/forums")]
        Task<System.Net.Http.HttpResponseMessage> SubmitForumCommentForLesson(string SubmitForumCommentApi, [AliasAs("lessonId")] int lessonId, [Header("Authorization")] String access_token, [Body] string body);

        // G E T    L E S S O N    V A L I D     B L O B    U R L
        [Headers("Content-Type: application/json")]
        [Post("/{ValidateUriApi}/{lessonId}/sasurl")]
        Task<System.Net.Http.HttpResponseMessage> GetValidBlobUrl(string ValidateUriApi, int lessonId, [Header("Authorization")] string access_token, [Body] string body);

        // G E T    A L L    L E S S O N    V A L I D     B L O B    U R L
        [Get("/{ValidateAllLessonUrlApi}/{courseId}/Lesson")]
        Task<System.Net.Http.HttpResponseMessage> GetAllLessonValidBlobUrl(string ValidateAllLessonUrlApi, [AliasAs("courseId")] int courseId, [Header("Authorization")] string access_token);

        // D O W N L O A D    V I D E O   L E S S O N    C O U R S E    S E C U R E    T O K E N
        [Get("/{VideoLessonSecureTokenApi}/{courseId}/Token")]
        Task<System.Net.Http.HttpResponseMessage> GetVideoLessonSecureToken(string VideoLessonSecureTokenApi, [AliasAs("courseId")] int courseId, [Header("Authorization")] String access_token);

        // T R A C K     A N A L Y T I C S
        [Headers("Content-Type: application/json")]
        [Post("/{SubmitPageViewEventApi}")]
        Task<System.Net.Http.HttpResponseMessage> SubmitPageViewEventAnalytics(string SubmitPageViewEventApi, [Header("Authorization")] string access_token, [Body] string body);

        // R E F R E S H    T O K E N
        [Headers]
        [PostAttribute("/{RefreshTokenEndpoint}/{identityProvider}")]
        Task<System.Net.Http.HttpResponseMessage> RefreshToken(string RefreshTokenEndpoint, [Body] string refreshToken, string identityProvider);

        // G E T    A L L    M O D U L E     C O U R S E    D A T A
        [Get("/{AllModulesCoursesDataUri}")]
        Task<System.Net.Http.HttpResponseMessage> GetAllModuleCourses(string AllModulesCoursesDataUri, [Header("Authorization")] String access_token);

        // G E T    C O U R S E s   D A T A
        [Get("/{CoursesDataUri}")]
        Task<System.Net.Http.HttpResponseMessage> GetCoursesData(string CoursesDataUri, [AliasAs("RegistrationStatus")] string RegistrationStatus, [Header("Authorization")] String access_token);

        // R E G I S T E R    C O U R S E
        [Post("/{RegisterCourseApi}/{courseId}/Register")]
        Task<System.Net.Http.HttpResponseMessage> RegisterCourse(string RegisterCourseApi, [AliasAs("courseId")] int courseId, [Header("Authorization")] String access_token);


        // G E T    C E R T I F I C A T E  
        [Headers("Content-Type: application/json")]
        [Get("/{GetCertificateApi}/{courseId}/Certificate")]
        Task<System.Net.Http.HttpResponseMessage> GetCertificate(string GetCertificateApi, [AliasAs("courseId")] int courseId, [Header("Authorization")] String access_token);

        // U P D A T E     N O T I F I C A T I O N    S T A T U S
        [Headers("Content-Type: application/json")]
        [Put("/{UpdateNotificationsApi}")]
        Task<System.Net.Http.HttpResponseMessage> UpdateNotificationStatus(string UpdateNotificationsApi, [Header("Authorization")] string access_token, [Body] string body);

        // G E T    N O T I F I C A T I O N S
        [Get("/{GetNotificationsApi}?createdBefore={createdBefore}&adminNotificationOnly={adminNotificationOnly}&retrieveAnnouncementOnly={retrieveAnnouncementOnly}")]
        Task<System.Net.Http.HttpResponseMessage> GetNotifications(string GetNotificationsApi, [Header("Authorization")] string access_token, [AliasAs("createdBefore")] string createdBefore, [AliasAs("adminNotificationOnly")] bool adminNotificationOnly, [AliasAs("retrieveAnnouncementOnly")] bool retrieveAnnouncementOnly);
    }
}
