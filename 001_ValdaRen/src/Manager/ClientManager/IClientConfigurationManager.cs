using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.Model.CKBModels;
using ValdaRen.Model.T;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Single facade over every client-side manager. It extends IClientLoginManager, so one
    /// implementation covers sign-in as well as courses, lessons, quizzes, jobs, forums,
    /// notifications, profile and offline sync. Most members mirror a method on a narrower manager
    /// interface but add an explicit listener argument in place of that manager's event.
    /// Listener-taking methods report results through the callback rather than a return value, and
    /// each has a matching UnRegister method that callers should use when the view goes away.
    /// </summary>
    public interface IClientConfigurationManager : IClientLoginManager
    {
        /// <summary>
        /// Get quiz questions from database as well as from service
        /// </summary>
        /// <param name="quizId">quiz Identifier</param>
        /// <param name="callback">Response Handler<ClientConstants.QuizQuestionsResponseListener</param>
        void GetQuizQuestions(int quizId, ClientConstants.QuizQuestionsResponseListener callback);

        /// <summary>
        /// Remove callback for get quiz questions
        /// </summary>
        /// <param name="callback">Response Handler<ClientConstants.QuizQuestionsResponseListener</param>
        void UnRegisterGetQuizQuestions(ClientConstants.QuizQuestionsResponseListener callback);

        /// <summary>
        /// Get course meta content from service
        /// </summary>
        /// <param name="courseId">course id</param>
        /// <returns></returns>
        Task<CourseMetaContent> GetCourseMetaContent(int courseId);

        /// <summary>
        /// Submit the user responses for quiz
        /// </summary>
        /// <param name="quizId">quiz Identifier for which the answer is to be submitted</param>
        /// <param name="submitAnswers">List of choices made by user for each question</param>
        /// <returns>Success or failure result (It also has Properties (response string and response code if exsits) if user tries to submit again or unexpected behavour )</returns>
        Task<SubmitQuizResponse> SubmitAnswersToQuiz(int quizId, List<SubmitAnswer> submitAnswers, double completionPercentage, int quizType);

        /// <summary>
        /// To save user response for quiz attempt
        /// </summary>
        /// <param name="quizId">Quiz Identifier for which answer is submitted</param>
        /// <param name="submitAnswer">List of choices made by user for each question</param>
        /// <returns>Success or Faliure</returns>
        EnumHelper.Status SaveUserQuizAttempt(int quizId, List<SubmitAnswer> submitAnswer, double completionPercentage);

        /// <summary>
        /// To update questions marks of exam
        /// </summary>
        /// <param name="score">Score for quiz that is submitted</param>
        /// <param name="quizId">Quiz Identifier for which answer is submitted</param>
        void UpdateLocalUserScore(double score, int quizId);

        /// <summary>
        /// To update user's current exam attempts locally if we get attempts response as 0 from service then this method is called
        /// </summary>
        /// <param name="userAttempts">User Attempts count send by server</param>
        /// <param name="quizId">Quiz identifier</param>
        void UpdateExamAttempts(int userAttempts, int quizId);

        /// <summary>
        /// Uploading user profile image on AWS
        /// </summary>
        /// <see cref="AWSExamUploadService"/>
        /// <param name="quizId">Quiz identifier for which user image is uploaded</param>
        /// <returns>Success or Failure result</returns>
        Task<EnumHelper.Status> UploadUserImageOnExamQuiz(int quizId);

        /// <summary>
        /// To get number of quiz questions by quiz identifier
        /// </summary>
        /// <param name="quizId">Quiz Identifier</param>
        /// <returns>Total number of questions</returns>
        int GetNumberOfQuizQuestions(int quizId);

        /// <summary>
        /// To delete temporary user images uploaded during exam or quiz attempt.
        /// </summary>
        void DeleteTempUserImagesForExam();

        /// <summary>
        /// Get all jobs based on start position and count
        /// </summary>
        /// <param name="start">starting position</param>
        /// <param name="count">count of jobs to be requested</param>
        /// <param name="callback">Response Handler<ClientConstants.JobResponseListener</param>
        Task GetAllJobs(int start, int count,ClientConstants.JobResponseListener callback);

        /// <summary>
        /// Get details of a job based on its id
        /// </summary>
        /// <param name="id">Job ID</param>
        /// <returns></returns>
        List<Job> GetJobDetails(int Id);

        /// <summary>
        /// Sends a job apply API call, pushes to offline queue if API call fails
        /// </summary>
        /// <param name="selectedJob">Job to be applied</param>
        /// <returns>Status Enum</returns>
        Task<EnumHelper.JobApplyStatus> ApplyJob(Job selectedJob);

        /// <summary>
        /// API exposed to client to register and unregister for job notification
        /// </summary>
        /// <param name="callBack">Response callBack</param>
        /// <returns></returns>
        void RegisterJobResponseListener(ClientConstants.JobResponseListener callBack);
        
        /// <summary>
        /// UnRegister for Job response
        /// </summary>
        /// <param name="callBack">Response callBack</param>
        /// <returns></returns>
        void UnregisterJobResponseListener(ClientConstants.JobResponseListener callBack);

        /// <summary>
        /// Gets user configuration{IST Membership," learningFlowType" and "Most recent Course" }
        /// </summary>
        /// <returns></returns>
        Task<ClientConstants.ClientConfigUserResponse> GetUserStatus();

        /// <summary>
        /// Gets registered Courses of a user.
        /// </summary>
        /// <param name="callback">Response Handler<ClientConstants.CourseResponseListener</param>
        /// <returns></returns>
        Task<bool> GetRegisteredCourses(ClientConstants.CourseResponseListener callback);

        /// <summary>
        /// This method downloads course
        /// </summary>
        void DownloadCourse();

        /// <summary>
        /// UnRegister for Course response
        /// </summary>
        /// <param name="callBack">Response callback</param>
        /// <returns></returns>
        void UnRegisterCourseListener(ClientConstants.CourseResponseListener callback);

        /// <summary>
        /// Sets organisation code for matching courses to register in Course class
        /// </summary>
        /// <param name="course">Course</param>
        /// <param name="OrganizationValue">Organisation Code</param>
        /// <returns></returns>
        void SetCourseDetails(Course course, int OrganizationValue);
        /// <summary>
        /// List overload of SetCourseDetails. It applies the same organisation value to every
        /// course in the list, so all courses passed in one call are tied to a single organisation.
        /// </summary>
        void SetCourseDetails(List<Course> courses, int OrganizationValue);
        /// <summary>
        /// Update course completion percentage.
        /// </summary>
        /// <remarks>Gets Courses from DB.</remarks>
        /// <param name="list">List of course item details</param>
        /// <returns>CourseCompletionPercentageResponse</returns> 
        Task<CourseCompletionPercentageResponse> UpdateCourseModuleStatus(ModulesList list);

        /// <summary>
        /// Gets registered Courses from DB.
        /// </summary>
        /// <param name="callback">Response Handler<ClientConstants.CourseResponseListener</param>
        /// <returns></returns>
        Task<bool> GetRegisteredLocalCourses(ClientConstants.CourseResponseListener callback);

        /// <summary>
        /// Gets Course details by ID from DB.
        /// </summary>
        /// <param name="courseId">course PRIMARY KEY</param>
        Course GetCourseDetails(int courseId);

        /// <summary>
        /// UnRegister for Lesson response
        /// </summary>
        /// <param name="callBack">Response callback</param>
        /// <returns></returns>
        void UnRegisterLessonListener(ClientConstants.LessonResponseListener callback);

        /// <summary>
        /// To get all the lessons that are downloaded
        /// </summary>
        /// <param name="callback">Response Handler<ClientConstants.DownloadLessonsResponseListener</param>
        void GetAllDownloadedLessons(ClientConstants.DownloadLessonsResponseListener callBack);

        /// <summary>
        /// UnRegister for Download Lesson response
        /// </summary>
        /// <param name="callback">Response Handler<ClientConstants.DownloadLessonsResponseListener</param>
        void UnRegisterDownloadLessonResponseListener(ClientConstants.DownloadCourseItemResponseListener callback);

        /// <summary>
        /// To download a lesson
        /// </summary>
        /// <param name="lessonContentBlobUrl">Lesson Url for Downloading Lesson Content</param>
        /// <param name="_courseId">Course PRIMARY KEY</param>
        /// <param name="lessonName">Lesson Name</param>
        /// <param name="callBack">Response Handler<ClientConstants.LessonDownloadListener</param>
        /// <param name="progressCallback">Progress Response Handler<ClientConstants.LessonDownloadProgressListener</param>
        /// <returns>Downloading In Progress</returns>
        bool DownloadLesson(Lesson lesson, int _courseId, string lessonName, ClientConstants.LessonDownloadListener callBack, ClientConstants.LessonDownloadProgressListener progressCallback);

        /// <summary>
        /// Register for lesson download response
        /// </summary>
        /// <remarks>The callback method results in the Download lesson state being changed in the view</remarks>
        void RegisterDownloadListener(ClientConstants.LessonDownloadListener callBack);

        /// <summary>
        /// UnRegister for Lesson Download response
        /// </summary>
        /// <param name="callBack">Response callback</param>
        /// <returns></returns>
        void UnregisterDownloadListener(ClientConstants.LessonDownloadListener callBack);

        /// <summary>
        /// Register for lesson download progress change
        /// </summary>
        /// <remarks>The callback method results in the lesson download progress change in the view</remarks>
        void RegisterDownloadProgressListener(ClientConstants.LessonDownloadProgressListener callBack);

        /// <summary>
        /// UnRegister for lesson download progress change
        /// </summary>
        /// <param name="callBack">Response</param>
        void UnregisterDownloadProgressListener(ClientConstants.LessonDownloadProgressListener callBack);
        
        /// <summary>
        /// To open and play a lesson
        /// </summary>
        /// <param name="lessonFilePath">Lesson Url</param>
        /// <param name="_courseId">Course PRIMARY KEY</param>
        /// <param name="lessonContentType">Lesson Url for Downloading Lesson Content[to check if it is video(just to open the file through default video player)</param>
        /// <param name="callBack">Response Handler<ClientConstants.LessonPlayListener</param>
        /// <returns>True if the file is downloaded locally</returns>
        bool OpenLesson(int lessonId, string lessonUrl, string lessonName, ClientConstants.LessonPlayListener callBack);

        /// <summary>
        /// UnRegister for lesson play views
        /// </summary>
        /// <param name="callBack">call back object to be unsubscribed</param>
        void UnregisterLessonPlayerListener(ClientConstants.LessonPlayListener callBack);

        /// <summary>
        /// To store lesson details
        /// </summary>
        /// <param name="Lesson">Lesson Object to store</param>
        /// /// <param name="lessonId">Lesson Unity primary key</param>
        void SetLessonDetails(Lesson Lesson, int lessonId);
        /// <summary>
        /// List overload of SetLessonDetails. It takes a single lessonId for the whole list rather
        /// than one per lesson, matching the single-object overload's signature.
        /// </summary>
        void SetLessonDetails(List<Lesson> LessonList, int lessonId);

        /// <summary>
        /// Gets whether the specified lesson is being downloaded right now
        /// </summary>
        /// <param name="lessonId">Lesson Id</param>
        /// <returns>Is lesson downloading</returns>
        bool IsLessonDownloading(int lessonId);

        /// <summary>
        /// Add lesson to be downloaded to the downloading cache
        /// </summary>
        /// <param name="lessonId">Lesson Id</param>
        void AddToDownloadingCache(int lessonId);

        /// <summary>
        /// Remove from downloading cache
        /// </summary>
        /// <param name="lessonId">Lesson Id</param>
        void RemoveFromDownloadingCache(int lessonId);

        /// <summary>
        /// To get the secondary contentss of the lesson
        /// </summary>
        /// <param name="lessonId">Lesson Identifier</param>
        /// <param name="callBack">Response Handler<ClientConstants.LessonSecondaryContentResponseListener</param>
        void GetSecondaryContentOfLesson(int lessonId, ClientConstants.LessonSecondaryContentResponseListener callBack);

        /// <summary>
        /// To set list of secondary contents belonging to a lesson
        /// </summary>
        /// <param name="secondaryContentList">List of Secondary Content</param>
        /// /// <param name="lessonId">Lesson Unity primary key</param>
        void SetSecondaryContentDetails(List<SecondaryContent> secondaryContentList, int lessonId);

        /// <summary>
        /// To delete downloaded lesson
        /// </summary>
        /// <param name="lessonFilePath">Path of lesson file to be deleted</param>
        void DeleteDownloadedLesson(Lesson lesson, ClientConstants.LessonDeleteListener callBack);

        /// <summary>
        /// Gets valid SAS link for lesson blob
        /// </summary>
        /// <remarks>Expires after validity period</remarks>
        /// <param name="lessonBlobUrl">Lesson blob url</param>
        /// <param name="lessonId">Lesson Primary id</param>
        /// <returns>Valid url with SAS </returns>
        Task<string> GetValidBlobUrl(string lessonBlobUrl, int lessonId);
        
        /// <summary>
        /// To open and play a lesson
        /// </summary>
        /// <param name="lessonId">Lesson id</param>
        /// <param name="lessonUrl">Lesson Url</param>
        /// <param name="_courseId">Course PRIMARY KEY</param>
        /// <param name="courseDBPrimaryKey">Course PRIMARY KEY</param>
        /// <param name="callBack">Response Handler<ClientConstants.LessonPlayListener</param>
        /// <returns>True if the file is downloaded locally</returns>
        Task<bool> OpenLesson(int lessonId, string lessonUrl, int courseDBPrimaryKey, string lessonName, ClientConstants.LessonPlayListener callBack);

        /// <summary>
        /// Update Token data for Course. LearningEngine requires the token, timestamp and source params while completing a video
        /// </summary>
        /// <param name="courseId"></param>
        /// <param name="token"></param>
        /// <param name="timestamp"></param>
        void UpdateCourseToken(int courseId, string token, double timestamp);

        /// <summary>
        /// To get course token during lesson play
        /// </summary>
        /// <param name="course">Course Object</param>
        Task GetVideoLessonCourseToken(Course course);

        /// <summary>
        /// Get lesson name
        /// </summary>
        /// <param name="lessonId"></param>
        /// <returns></returns>
        string GetLessonName(int lessonId);

        /// <summary>
        /// Get list of all categories
        /// </summary>
        void GetAllCategories();

        /// <summary>
        /// To get details of a category by its 
        /// </summary>
        /// <param name="id">Category Id</param>
        void GetCategoryDetails(int id);

        /// <summary>
        /// To store details of a category
        /// </summary>
        /// <param name="category">Category details</param>
        void SetCategoryDetails(Category category);

        /// <summary>
        /// To store details of all categories
        /// </summary>
        /// <param name="categoryList">All Category details</param>
        void SetAllCategoryDetails(List<Category> categoryList);

        /// <summary>
        /// To get Course content: chapterwise syllabus of course
        /// </summary>
        /// <param name="courseId">Course Object</param>
        /// <param name="callback">Response Handler<ClientConstants.CourseItemsListener</param>
        void GetCourseContentFromService(Course courseId, ClientConstants.CourseItemsListener callback);

        /// <summary>
        /// To get all the course items (lessons) that are downloaded
        /// </summary>
        /// <param name="callback">Response Handler<ClientConstants.DownloadCourseItemResponseListener</param>
        void GetAllDownloadedCourseItems(ClientConstants.DownloadCourseItemResponseListener callBack);

        /// <summary>
        /// To delete downloaded lesson
        /// </summary>
        /// <param name="courseItem">Course item to be deleted</param>
        /// <param name="callBack">callback for delete status</param>
        void DeleteDownloadedCourseItem(CourseItem courseItem, ClientConstants.CourseItemDeleteListener callBack);

        /// <summary>
        /// UnRegister for Course Item response
        /// </summary>
        /// <param name="callback">Response callback</param>
        /// <returns></returns>
        void UnRegisterCourseItemListener(ClientConstants.CourseItemsListener callback);

        /// <summary>
        /// Register for Course Item response
        /// </summary>
        /// <param name="callBack">Response callback</param>
        /// <returns></returns>
        void RegisterCourseItemListener(ClientConstants.CourseItemsListener callback);
        /// <summary>
        /// Merge Local course item moddule status with Server to take whichever is higher
        /// </summary>
        /// <remarks>Populates local DB.</remarks>
        /// <returns>true if the course items merge successfully from the service</returns>
        Task<EnumHelper.Status> SyncOfflineLessonAndQuiz();
        
        /// <summary>
        /// To get forum data
        /// </summary>
        /// <param name="lessonId">Lesson Identifier</param>
        /// <returns>{ForumComment} Objects</returns>
        void GetForumCommentsForLesson(int lessonId, ClientConstants.ForumsDataListener callback);

        /// <summary>
        /// To submit a forum comment
        /// </summary>
        /// <param name="lessonId">Lesson Identifier</param>
        /// <param name="postMessage">Comment</param>
        /// <param name="parentPost">Parent Post</param>
        /// <returns>{ForumComment} Objects</returns>
        void SubmitForumCommentForLesson(int lessonId,string postMessage, string parentPost, ClientConstants.SubmitForumsDataListener callback);

        /// <summary>
        /// UnRegister for Forum response
        /// </summary>
        /// <param name="callback">Response callback</param>
        /// <returns></returns>
        void UnRegisterForumDataListener(ClientConstants.ForumsDataListener callback);

        /// <summary>
        /// UnRegister for Forum response
        /// </summary>
        /// <param name="callback">Response callback</param>
        /// <returns></returns>
        void UnRegisterSubmitForumDataListener(ClientConstants.SubmitForumsDataListener callback);

        /// <summary>
        /// Gets Courses data based on category.
        /// </summary>
        /// <param name="callback">Response Handler<ClientConstants.UnregisteredCourseDataResponseListener</param>
        /// <returns></returns>
        void GetUnregisteredCategoriesData(ClientConstants.UnregisteredCourseDataResponseListener callback);

        /// <summary>
        /// Get course search results from CKB
        /// </summary>
        /// <param name="searchString">Text to search for</param>
        /// <returns>Search results</returns>
        Task<CKBSearchResponse> GetCKBSearchResults(string searchString);

        /// <summary>
        /// UnRegister for Categories response
        /// </summary>
        /// <param name="callback">Response Handler<ClientConstants.UnregisteredCourseDataResponseListener</param>
        /// <returns></returns>
        void UnregisterCategoriesListener(ClientConstants.UnregisteredCourseDataResponseListener callback);

        /// <summary>
        /// Course registration service call for unregistered course
        /// </summary>
        /// <remarks>It will register same course against no of 'belogstotrack' users.</remarks>
        /// <param name="courseId">Course data for registartion.</param>
        /// <param name="callback">Response Handler<ClientConstants.UnregisteredCourseDataResponseListener</param>
        Task<EnumHelper.Status> RegisterCourse(Course courseData, ClientConstants.UnregisteredCourseDataResponseListener callback);

        /// <summary>
        /// Create tables in local DB
        /// </summary>
        void InitializeDataBase();

        /// <summary>
        /// Gets course certificate url
        /// </summary>
        /// <param name="courseObj">Course for getting achievement certificate</param>
        /// <returns>Tuple{Success/Failure, Url if success ,Failure Message if failure}</returns>
        Task<Tuple<EnumHelper.Status,string>> GetCertificateFromService(Course courseObj);

        /// <summary>
        /// Gets all course certificates for achieved courses
        /// </summary>
        void GetCertificatesAchieved();

        /// <summary>
        /// Update state against all notifications in the list
        /// </summary>
        /// <remarks>Offline Notification handling</remarks>
        /// <param name="notificationId">List of Notifications to be updated with status</param>
        void UpdateNotificationStatus(List<Notification> notifications);

        /// <summary>
        /// Get combined notifications + announcements
        /// </summary>
        /// <param name="createdBefore">created before paramter for paginating results</param>
        /// <param name="callback">callback to return notifications</param>
        void GetNotifications(DateTime createdBefore, ClientConstants.NotificationDataListener callback);

        /// <summary>
        /// Get Announcements
        /// </summary>
        /// <param name="createdBefore">created before paramter for paginating results</param>
        /// <param name="callback">callback to return announcements</param>
        void GetAnnouncements(DateTime createdBefore, ClientConstants.AnnouncementDataListener callback);

        /// <summary>
        /// Sync pending updates before exiting register screen
        /// </summary>
        /// <returns>Status.Success if notifications are synced</returns>
        Task<EnumHelper.Status> SyncOfflineNotifications();

        /// <summary>
        /// Get unread notification status
        /// </summary>
        /// <returns>NoChange/HasChanged</returns>
        void GetUnreadNotificationsStatus(ClientConstants.NotificationStatusListener callback);

        /// <summary>
        /// Get unread announcements status
        /// </summary>
        /// <returns>NoChange/HasChanged</returns>
        void GetUnreadAnnouncementsStatus(ClientConstants.AnnouncementStatusListener callback);

        /// <summary>
        /// Check if new notifications are available or not
        /// </summary>
        /// <returns>Yes/No </returns>
        void GetNewNotifications(ClientConstants.NotificationStatusListener callback);

        /// <summary>
        /// Check if new announcements are available or not
        /// </summary>
        /// <returns>Yes/No </returns>
        void GetNewAnnouncements(ClientConstants.AnnouncementStatusListener callback);

        /// <summary>
        /// Removes a listener passed to GetNotifications. A listener left registered keeps
        /// receiving notification pages after its view is gone.
        /// </summary>
        void UnregisterNotificationsListener(ClientConstants.NotificationDataListener callback);

        /// <summary>
        /// Removes a listener passed to GetAnnouncements. Announcements use their own listener
        /// type, so it must be unregistered separately from the notifications listener.
        /// </summary>
        void UnregisterAnnouncementsListener(ClientConstants.AnnouncementDataListener callback);

		///<summary>
		///It syncs offline data like quiz and course item status
		///</summary>
		///<returns>sync status</returns>
		Task<EnumHelper.Status> SyncOfflineData();

        /// <summary>
        /// Get user profile details
        /// </summary>
        /// <param name="callback">callback action with status as argument(optional)</param>
        /// <returns>list of user profile details</returns>
        Task<Tuple<List<UserProfileItem>, EnumHelper.Status>> GetUserProfileDetailsFromService(Action<EnumHelper.Status> callback = null);

        /// <summary>
        /// Update user details on the server
        /// </summary>
        /// <param name="profileElem">list of user profile details to be updated</param>
        /// <returns>sync status</returns>
        Task<EnumHelper.Status> UpdateUserProfileDetailsAPI(List<UserProfileItem> profileElem);

        /// <summary>
        /// Fetch user profile details from user table
        /// </summary>
        /// <returns>list of user profile details</returns>
        List<UserProfileItem> GetUserProfileDetailsFromDB();

        /// <summary>
        /// To delete user data and update new data from db and service
        /// </summary>
        /// <param name="userProfileItems"></param>
        /// <returns></returns>
        void SaveAndUpdateUserProfileDetailsInDB(List<UserProfileItem> userProfileItems);

        /// <summary>
        /// To update profile picture in api
        /// </summary>
        /// <param name="profilePicData">Profile picture data object</param>
        /// <returns></returns>
        Task<string> UpdateProfilePictureAPI(ProfilePicture profilePicData);

        /// <summary>
        /// This method used to get all the courses from DB
        /// </summary>
        /// <returns>course collection</returns>
        List<Course> GetAllCoursesFromDB();

        /// <summary>
        /// This method used to check after how many seconds we can download the next course from queue
        /// </summary>
        /// <returns></returns>
        int CheckShouldAllowDownloadCourseFromDB();

        /// <summary>
        /// To add one course into Download Queue
        /// </summary>
        /// <param name="courseId"></param>
        /// <returns></returns>
        bool AddCourseToDownloadQueue(int courseId);

        /// <summary>
        /// Counterpart of AddCourseToDownloadQueue. It takes the queue entry rather than a course
        /// id, so the caller must already hold the DownloadQueue row it wants removed.
        /// </summary>
        bool RemoveCourseEntryFromDownloadQueue(DownloadQueue course);
    }
}
