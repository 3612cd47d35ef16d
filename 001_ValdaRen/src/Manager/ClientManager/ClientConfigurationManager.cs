/*
 * Gives the app one object for login and for most data work. When it is built, it picks one login
 * implementation and sends every login call to it. Most other calls go to shared singleton
 * managers for quizzes, jobs, courses, lessons, course content, forums, registration, the local
 * database, categories, certificates, notifications and the user profile. Results come back as
 * return values, Tasks, or listener delegates that the caller passes in. Each listener is
 * subscribed on the singleton's event before the request starts. Many managers get this instance's
 * login object before each request, and SyncOfflineData runs two sync steps one after the other.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.Model.CKBModels;
using ValdaRen.Model.T;

using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using static ValdaRen.Manager.ClientManager.ClientConstants;
using static ValdaRen.Helpers.EnumHelper;
using static ValdaRen.Helpers.StringConstants;


namespace ValdaRen.Manager.ClientManager
{
   /// <summary>
   /// Implements both the configuration and the login interfaces. Callers can hold it as an
   /// IClientLoginManager and reach the chosen provider through the login methods below, which only
   /// forward calls.
   /// </summary>
   public class ClientConfigurationManager : IClientConfigurationManager, IClientLoginManager
    {
        readonly HashSet<int> lessonsDownloadingCache = new HashSet<int>();
        /// <summary>
        /// Login provider chosen once in the constructor and never replaced. The login methods use
        /// it, and it is passed to the course, content, forum, registration, notification and user
        /// managers before their service calls.
        /// </summary>
        private readonly IClientLoginManager loginObject;
        /// <summary>
        /// Chooses the login provider from the static StringConstants.identityProviders value.
        /// </summary>
        public ClientConfigurationManager(LoginFlowType typeOfLogin)
        {
            // For the PHONE provider, a platform implementation registered with the Xamarin.Forms
            // DependencyService is used first, if there is one.
            if (StringConstants.identityProviders.Equals(IdentityProvider.PHONE))
            {
                loginObject = DependencyService.Get<IClientLoginManager>();
                // DependencyService.Get returns null when no platform class is registered. The
                // provider factory then supplies the login object, as it does for every other
                // identity provider.
                if (loginObject is null)
                {
                    ExternalAuthenticationProviders.AuthenticationProvider authenticationProvider = new ExternalAuthenticationProviders.AuthenticationProvider();
                    loginObject = authenticationProvider.GetLoginObject(StringConstants.identityProviders);
                }
            }
            else
            {
                // For any identity provider other than PHONE, the factory always builds the login
                // object and DependencyService is not consulted.
                ExternalAuthenticationProviders.AuthenticationProvider authenticationProvider = new ExternalAuthenticationProviders.AuthenticationProvider();
                loginObject = authenticationProvider.GetLoginObject(StringConstants.identityProviders);
            }
        }

        public void InitializeLogin()
        {
            // Passes the call to the chosen provider. The provider has to be initialised before
            // the token or login calls below are used on it.
            loginObject.InitializeLogin();
        }
        /// <summary>
        /// Awaits the provider's silent token request. Any exception it throws reaches the caller
        /// unchanged.
        /// </summary>
        public async Task AcquireLoginTokenWithoutUserInput()
        {
            await loginObject.AcquireLoginTokenWithoutUserInput();
        }

        /// <summary>
        /// Returns the provider's Task directly without awaiting it, so failures show up when the
        /// caller awaits the result.
        /// </summary>
        public Task<string> Login(object additionalParameters, string languageCode)
        {
            return loginObject.Login(additionalParameters, languageCode);
        }

        /// <summary>
        /// Awaits the provider's token refresh. Callers can use TokenRefreshRequired to decide
        /// whether a failed call warrants this.
        /// </summary>
        public async Task RefreshToken()
        {
            await loginObject.RefreshToken();
        }

        //Messaging
        public void GetMessages()
        {
        }

        public void ReceiveMessages()
        {
        }

        public void SendMessage()
        {
        }

        /// <summary>
        /// Lets the provider judge whether an exception from a service call means the token has to
        /// be refreshed.
        /// </summary>
        public bool TokenRefreshRequired(Exception ex)
        {
            return loginObject.TokenRefreshRequired(ex);
        }

        public void DeleteLocalFile(string localFilePath)
        {
        }

        #region Quiz
        /// <summary>
        /// Subscribes the callback first and requests second, so a response raised during
        /// GetQuizQuestions still reaches it. Each call adds the callback once more, and a delegate
        /// subscribed twice runs twice per event, so pair each call with
        /// UnRegisterGetQuizQuestions.
        /// </summary>
        public void GetQuizQuestions(int quizId, QuizQuestionsResponseListener callback)
        {
            var instance = ClientQuizManager.Instance;
            instance.ViewQuizQuestionsListener += callback;
            instance.GetQuizQuestions(quizId);
        }
        public void UnRegisterGetQuizQuestions(QuizQuestionsResponseListener callback)
        {
            // Removing a delegate that is not subscribed leaves the event unchanged, so calling
            // this more than once does no harm.
            ClientQuizManager.Instance.ViewQuizQuestionsListener -= callback;
        }

        /// <summary>
        /// Returns the quiz manager's Task as it is, passing along the answers, completion
        /// percentage and quiz type.
        /// </summary>
        public Task<SubmitQuizResponse> SubmitAnswersToQuiz(int quizId, List<SubmitAnswer> submitAnswers, double completionPercentage, int quizType)
        {
            return ClientQuizManager.Instance.SubmitAnswersToQuiz(quizId, submitAnswers, completionPercentage, quizType);
        }

        /// <summary>
        /// Synchronous call that returns the quiz manager's Status for saving the attempt.
        /// </summary>
        public Status SaveUserQuizAttempt(int quizId, List<SubmitAnswer> submitAnswer, double completionPercentage)
        {
            return ClientQuizManager.Instance.SaveUserQuizAttempt(quizId, submitAnswer, completionPercentage);
        }

        /// <summary>
        /// Forwards the score and quiz id to the quiz manager.
        /// </summary>
        public void UpdateLocalUserScore(double score, int quizId)
        {
            ClientQuizManager.Instance.UpdateLocalUserScore(score, quizId);
        }

        /// <summary>
        /// Forwards the attempt count and quiz id to the quiz manager.
        /// </summary>
        public void UpdateExamAttempts(int userAttempts, int quizId)
        {
            ClientQuizManager.Instance.UpdateExamAttempts(userAttempts, quizId);
        }

        /// <summary>
        /// Forwards to the quiz manager.
        /// </summary>
        public void DeleteTempUserImagesForExam()
        {
            ClientQuizManager.Instance.DeleteTempUserImagesForExam();
        }

        /// <summary>
        /// Returns the count the quiz manager reports for the quiz.
        /// </summary>
        public int GetNumberOfQuizQuestions(int quizId)
        {
            return ClientQuizManager.Instance.GetNumberOfQuizQuestions(quizId);
        }

        /// <summary>
        /// Returns the quiz manager's upload Task without awaiting it.
        /// </summary>
        public Task<Status> UploadUserImageOnExamQuiz(int quizId)
        {
            return ClientQuizManager.Instance.UploadUserImageOnExamQuiz(quizId);
        }
        #endregion Quiz

        #region Jobs
        /// <summary>
        /// Removes the callback before adding it back. Calling this repeatedly with the same
        /// delegate, for example once per page of results, therefore leaves it subscribed exactly
        /// once. With start 0 and count 20 called twice, the callback still fires once per
        /// response.
        /// </summary>
        public Task GetAllJobs(int start, int count, JobResponseListener callback)
        {
            ClientJobManager jobManager = ClientJobManager.Instance;
            jobManager.ViewJobListener -= callback;
            jobManager.ViewJobListener += callback;
            return jobManager.GetAllJobs(start, count);
        }
        /// <summary>
        /// Returns the job manager's list for the given id.
        /// </summary>
        public List<Job> GetJobDetails(int Id)
        {
            return ClientJobManager.Instance.GetJobDetails(Id);
        }
        /// <summary>
        /// Calls ApplyJob through the IClientJobManager interface on the shared job manager
        /// instance.
        /// </summary>
        public Task<JobApplyStatus> ApplyJob(Job selectedJob)
        {
            return ((IClientJobManager)ClientJobManager.Instance).ApplyJob(selectedJob);

        }
        /// <summary>
        /// Subscribes the job listener using the same remove-then-add step, so repeated
        /// registration never duplicates it.
        /// </summary>
        public void RegisterJobResponseListener(JobResponseListener callBack)
        {
            ClientJobManager jobManager = ClientJobManager.Instance;
            jobManager.ViewJobListener -= callBack;
            jobManager.ViewJobListener += callBack;
        }

        /// <summary>
        /// Detaches the job listener. Do this when the view goes away, because the singleton event
        /// keeps a reference to the delegate.
        /// </summary>
        public void UnregisterJobResponseListener(JobResponseListener callBack)
        {
            ClientJobManager.Instance.ViewJobListener -= callBack;
        }
        #endregion Jobs

        #region CourseManager

        /// <summary>
        /// Hands this instance's login object to the course singleton before the status request, so
        /// the request uses the provider chosen in the constructor.
        /// </summary>
        public Task<ClientConstants.ClientConfigUserResponse> GetUserStatus()
        {
            var instance = ClientCourseManager.Instance;
            instance.SetLoginObjectType(loginObject);
            return instance.GetUserStatus();
        }

        /// <summary>
        /// Sets the login object, then subscribes the listener exactly once, then starts the local
        /// lookup. Course data can arrive through the listener as well as through the returned bool
        /// Task.
        /// </summary>
        public Task<bool> GetRegisteredLocalCourses(CourseResponseListener callback)
        {
            var instance = ClientCourseManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.ViewCourseListener -= callback;
            instance.ViewCourseListener += callback;
            return instance.GetRegisteredLocalCourses();
        }

        /// <summary>
        /// Same order as the local variant: login object, single subscription, then the request for
        /// registered courses.
        /// </summary>
        public Task<bool> GetRegisteredCourses(CourseResponseListener callback)
        {
            var instance = ClientCourseManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.ViewCourseListener -= callback;
            instance.ViewCourseListener += callback;
            return instance.GetRegisteredCourses();
        }

        public void DownloadCourse()
        {
            ((IClientCourseManager)ClientCourseManager.Instance).DownloadCourse();
        }

        /// <summary>
        /// Detaches a listener added by either GetRegisteredCourses method.
        /// </summary>
        public void UnRegisterCourseListener(CourseResponseListener callback)
        {
            ClientCourseManager.Instance.ViewCourseListener -= callback;
        }

        /// <summary>
        /// Single-course overload, forwarded with the organisation value.
        /// </summary>
        public void SetCourseDetails(Course course, int OrganizationValue)
        {
            ClientCourseManager.Instance.SetCourseDetails(course, OrganizationValue);
        }

        /// <summary>
        /// List overload, forwarded with the same organisation value for every course in the list.
        /// </summary>
        public void SetCourseDetails(List<Course> courses, int OrganizationValue)
        {
            ClientCourseManager.Instance.SetCourseDetails(courses, OrganizationValue);
        }

        /// <summary>
        /// Returns the course manager's Task for the module status update.
        /// </summary>
        public Task<CourseCompletionPercentageResponse> UpdateCourseModuleStatus(ModulesList list)
        {
            return ClientCourseManager.Instance.UpdateCourseModuleStatus(list);
        }

        /// <summary>
        /// Forwards the course id, token and timestamp to the course manager.
        /// </summary>
        public void UpdateCourseToken(int courseId, string token, double timestamp)
        {
            ClientCourseManager.Instance.UpdateCourseToken(courseId, token, timestamp);
        }

        /// <summary>
        /// Returns the course manager's result for the id.
        /// </summary>
        public Course GetCourseDetails(int courseId)
        {
            return ClientCourseManager.Instance.GetCourseDetails(courseId);
        }

        #endregion CourseManager

        #region Lessons
        /// <summary>
        /// Retrieving all the downloaded Lessons in Local DB.
        /// </summary>
        public void GetAllDownloadedLessons(DownloadLessonsResponseListener callBack)
        {
            // Subscribes the callback once, using remove-then-add, before asking the lesson
            // manager for the stored lessons.
            var instance = ClientLessonManager.Instance;
            instance.ViewDownloadLessonsListener -= callBack;
            instance.ViewDownloadLessonsListener += callBack;
            instance.GetAllDownloadedLessons();
        }

        /// <summary>
        /// Retrieving all the downloaded course items in Local DB.
        /// </summary>
        public void GetAllDownloadedCourseItems(DownloadCourseItemResponseListener callBack)
        {
            // Uses the course content singleton rather than the lesson manager. Detach the
            // callback with UnRegisterDownloadLessonResponseListener.
            var instance = ClientCourseContentManager.Instance;
            instance.ViewDownloadCourseItemListener -= callBack;
            instance.ViewDownloadCourseItemListener += callBack;
            instance.GetDownloadedCourseItemLessons();
        }

        /// <summary>
        /// Sets isComplete param of a lesson to true.
        /// </summary>
        public void SetLessonComplete()
        {
            // Forwards to the lesson manager.
            ClientLessonManager.Instance.SetLessonComplete();
        }
        /// <summary>
        /// Single-lesson overload, forwarded with the lesson id.
        /// </summary>
        public void SetLessonDetails(Lesson Lesson, int lessonId)
        {
            ClientLessonManager.Instance.SetLessonDetails(Lesson, lessonId);
        }
        /// <summary>
        /// List overload, forwarded with the lesson id.
        /// </summary>
        public void SetLessonDetails(List<Lesson> LessonList, int lessonId)
        {
            ClientLessonManager.Instance.SetLessonDetails(LessonList, lessonId);
        }

        /// <summary>
        /// Download lesson media through the lesson manager.
        /// Registers listeners LessonDownloadListener and LessonDownloadProgressListener of Lesson Download UI.
        /// </summary>
        public bool DownloadLesson(Lesson lesson, int _courseId, string lessonName, LessonDownloadListener callBack, LessonDownloadProgressListener progressCallBack)
        {
            // Both the completion listener and the progress listener are subscribed once each
            // before the download starts, so early progress events are not missed. The bool comes
            // straight from the lesson manager.
            var instance = ClientLessonManager.Instance;
            instance.ViewDownloadListener -= callBack;
            instance.ViewDownloadListener += callBack;
            instance.ViewDownloadProgressListener -= progressCallBack;
            instance.ViewDownloadProgressListener += progressCallBack;
            return instance.DownloadLesson(lesson, _courseId, lessonName);
        }

        /// <summary>
        /// Opens the Lesson through the lesson manager.
        /// Registers the LessonPlayListener.
        /// </summary>
        public bool OpenLesson(int lessonId, string lessonUrl, string lessonName, LessonPlayListener callBack)
        {
            // Subscribes the play listener once, then returns the lesson manager's synchronous
            // result.
            var instance = ClientLessonManager.Instance;
            instance.ViewPlayListener -= callBack;
            instance.ViewPlayListener += callBack;
            return instance.OpenLesson(lessonId, lessonUrl, lessonName);
        }
        public void UnRegisterLessonListener(LessonResponseListener callback)
        {
            // Only detaches from ViewLessonListener; the download, progress and play listeners
            // have their own unregister methods.
            ClientLessonManager.Instance.ViewLessonListener -= callback;
        }

        #endregion Lessons

        #region Course Content

        /// <summary>
        /// Detaches from the course content singleton's item event.
        /// </summary>
        public void UnRegisterCourseItemListener(CourseItemsListener callback)
        {
            ClientCourseContentManager.Instance.ViewCourseItemsListener -= callback;
        }

        /// <summary>
        /// Uses the remove-then-add step, so a page can register each time it appears without
        /// stacking handlers.
        /// </summary>
        public void RegisterCourseItemListener(CourseItemsListener callback)
        {
            var instance = ClientCourseContentManager.Instance;
            instance.ViewCourseItemsListener -= callback;
            instance.ViewCourseItemsListener += callback;
        }

        /// <summary>
        /// Detaches the callback added by GetAllDownloadedCourseItems.
        /// </summary>
        public void UnRegisterDownloadLessonResponseListener(DownloadCourseItemResponseListener callback)
        {
            ClientCourseContentManager.Instance.ViewDownloadCourseItemListener -= callback;
        }

        #endregion Course Content

        #region Lesson Downloader

        /// <summary>
        /// Subscribes the download listener once on the lesson manager.
        /// </summary>
        public void RegisterDownloadListener(LessonDownloadListener callBack)
        {
            var instance = ClientLessonManager.Instance;
            instance.ViewDownloadListener -= callBack;
            instance.ViewDownloadListener += callBack;
        }

        /// <summary>
        /// Detaches the download listener from the lesson manager.
        /// </summary>
        public void UnregisterDownloadListener(LessonDownloadListener callBack)
        {
            ClientLessonManager.Instance.ViewDownloadListener -= callBack;
        }

        /// <summary>
        /// Subscribes the progress listener on the lesson manager and also hands it to the platform
        /// IOpenUrl service.
        /// </summary>
        public void RegisterDownloadProgressListener(LessonDownloadProgressListener callBack)
        {
            var instance = ClientLessonManager.Instance;
            instance.ViewDownloadProgressListener -= callBack;
            instance.ViewDownloadProgressListener += callBack;
            // DependencyService.Get returns null when no IOpenUrl implementation is registered,
            // and the call would then throw a NullReferenceException.
            DependencyService.Get<IOpenUrl>().UpdateDownloadProgressListener(callBack);
        }

        /// <summary>
        /// Removes the listener from the lesson manager's event only.
        /// </summary>
        public void UnregisterDownloadProgressListener(LessonDownloadProgressListener callBack)
        {
            ClientLessonManager.Instance.ViewDownloadProgressListener -= callBack;
        }

        /// <summary>
        /// Un subscribing ILesson LessonPlayListener.
        /// </summary>
        public void UnregisterLessonPlayerListener(LessonPlayListener callBack)
        {
            // Detaches a listener added by either OpenLesson overload.
            ClientLessonManager.Instance.ViewPlayListener -= callBack;
        }

        /// <summary>
        /// Answers from the lesson manager's downloading state, which AddToDownloadingCache and
        /// RemoveFromDownloadingCache maintain.
        /// </summary>
        public bool IsLessonDownloading(int lessonId)
        {
            return ClientLessonManager.Instance.IsLessonDownloading(lessonId);
        }

        /// <summary>
        /// Marks the lesson id in the lesson manager's downloading state.
        /// </summary>
        public void AddToDownloadingCache(int lessonId)
        {
            ClientLessonManager.Instance.AddToDownloadingCache(lessonId);
        }
        /// <summary>
        /// Clears the lesson id from the lesson manager's downloading state, so IsLessonDownloading
        /// reflects the change.
        /// </summary>
        public void RemoveFromDownloadingCache(int lessonId)
        {
            ClientLessonManager.Instance.RemoveFromDownloadingCache(lessonId);
        }

        /// <summary>
        /// Get SecondaryContent of a Lesson through the lesson manager.
        /// Registers the LessonSecondaryContentResponseListener of Lesson Download UI.
        /// </summary>
        public void GetSecondaryContentOfLesson(int lessonId, LessonSecondaryContentResponseListener callBack)
        {
            // Subscribes the callback once before asking for the lesson's secondary content.
            var instance = ClientLessonManager.Instance;
            instance.ViewSecondaryContentListener -= callBack;
            instance.ViewSecondaryContentListener += callBack;
            instance.GetSecondaryContentOfLesson(lessonId);
        }
        /// <summary>
        /// Set lesson secondary Content details through the lesson manager.
        /// </summary>
        public void SetSecondaryContentDetails(List<SecondaryContent> secondaryContentList, int lessonId)
        {
            // Forwards the list together with the lesson id it belongs to.
            ClientLessonManager.Instance.SetSecondaryContentDetails(secondaryContentList, lessonId);
        }

        /// <summary>
        /// Delete the Downloaded Content of a Lesson.
        /// </summary>
        public void DeleteDownloadedLesson(Lesson lesson, LessonDeleteListener callBack)
        {
            // Subscribes the delete listener once, then starts the deletion. The outcome is
            // reported through the listener rather than returned.
            var instance = ClientLessonManager.Instance;
            instance.ViewDeleteDownloadedLessonListener -= callBack;
            instance.ViewDeleteDownloadedLessonListener += callBack;
            instance.DeleteDownloadedLesson(lesson);
        }

        /// <summary>
        /// Returns a valid url which can be used to play a lesson.
        /// This can be called directly for opening a lesson.
        /// </summary>
        /// <param name="lessonBlobUrl">Lesson Url From Service</param>
        /// <returns>A Valid Url for Lesson.</returns>
        public async Task<string> GetValidBlobUrl(string lessonBlobUrl, int lessonId)
        {
            // Awaits the lesson manager, so any exception it throws surfaces here.
            return await ClientLessonManager.Instance.GetValidBlobUrl(lessonBlobUrl, lessonId);
        }

        /// <summary>
        /// Opens the Lesson through the lesson manager.
        /// Need to provide the LessonPlay Listner to get success or failure for lesson open.
        /// </summary>
        public async Task<bool> OpenLesson(int lessonId, string lessonUrl, int courseDBPrimaryKey, string lessonName, LessonPlayListener callBack)
        {
            // Async overload that also passes the course's database key. The play listener is
            // subscribed once before the awaited open.
            var instance = ClientLessonManager.Instance;
            instance.ViewPlayListener -= callBack;
            instance.ViewPlayListener += callBack;
            return await instance.OpenLesson(lessonId, lessonUrl, lessonName, courseDBPrimaryKey);
        }

        /// <summary>
        /// This method returns the lesson name of a given lesson
        /// </summary>
        public string GetLessonName(int lessonId)
        {
            // Returns the lesson manager's name for the id.
            return ClientLessonManager.Instance.GetLessonName(lessonId);
        }

        #endregion Lesson Downloader

        #region Course Item Downloader

        public void GetCourseContentFromService(Course courseObj, CourseItemsListener callback)
        {
            // Sets the login object and subscribes the items listener once before asking for the
            // course content. Items arrive through the listener.
            var instance = ClientCourseContentManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.ViewCourseItemsListener -= callback;
            instance.ViewCourseItemsListener += callback;
            instance.GetCourseContent(courseObj);
        }

        public void DeleteDownloadedCourseItem(CourseItem courseItem, CourseItemDeleteListener callBack)
        {
            
        }

        public void SetCourseItemDetails(List<CourseItem> insertList, List<CourseItem> updateList, List<CourseItem> deleteList, Course courseObj)
        {
            // Passes the insert, update and delete lists together with their course to the content
            // manager in one call.
            ClientCourseContentManager.Instance.SetCourseItemDetails(insertList, updateList, deleteList, courseObj);
        }

        public Task<Status> SyncOfflineLessonAndQuiz()
        {
            // Gives the content singleton this instance's login object before the sync.
            // SyncOfflineData relies on this method for its first step.
            var instance = ClientCourseContentManager.Instance;
            instance.SetLoginObjectType(loginObject);
            return instance.SyncOfflineLessonAndQuiz();
        }
        #endregion Course Item Downloader

        #region Forums

        public void GetForumCommentsForLesson(int lessonId, ForumsDataListener callback)
        {
            // Sets the login object, subscribes once, then requests the comments. Comments come
            // back through the listener.
            var instance = ClientForumManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.ForumDataListener -= callback;
            instance.ForumDataListener += callback;
            instance.GetForumCommentsForLesson(lessonId);
        }

        public void UnRegisterForumDataListener(ForumsDataListener callback)
        {
            // Detaches the forum data listener.
            ClientForumManager.Instance.ForumDataListener -= callback;
        }

        public void SubmitForumCommentForLesson(int lessonId, string postMessage, string parentPost, SubmitForumsDataListener callback)
        {
            // Same order for posting: login object, single subscription, then submission with the
            // parent post value.
            var instance = ClientForumManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.SubmitForumDataListener -= callback;
            instance.SubmitForumDataListener += callback;
            instance.SubmitForumCommentForLesson(lessonId, postMessage, parentPost);
        }

        public void UnRegisterSubmitForumDataListener(SubmitForumsDataListener callback)
        {
            // Detaches the submit listener.
            ClientForumManager.Instance.SubmitForumDataListener -= callback;
        }

        #endregion Forums

        public async Task GetVideoLessonCourseToken(Course course)
        {
            // Awaits the course manager's token request for the course.
            await ClientCourseManager.Instance.GetVideoLessonCourseToken(course);
        }

        #region Course Registration
        public void GetUnregisteredCategoriesData(UnregisteredCourseDataResponseListener callback)
        {
            // Sets the login object and subscribes the listener once before requesting the
            // unregistered category data.
            var instance = ClientCourseRegistrationManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.ViewUnregisteredCourseDataListener -= callback;
            instance.ViewUnregisteredCourseDataListener += callback;
            instance.GetUnregisteredCategoriesData();
        }

        public void UnregisterCategoriesListener(UnregisteredCourseDataResponseListener callback)
        {
            // Detaches the listener used by both GetUnregisteredCategoriesData and RegisterCourse.
            ClientCourseRegistrationManager.Instance.ViewUnregisteredCourseDataListener -= callback;
        }

        public Task<Status> RegisterCourse(Course courseData, UnregisteredCourseDataResponseListener callback)
        {
            // Subscribes the same listener type as the category request, so the registration
            // outcome can reach the listener as well as the returned Status.
            var instance = ClientCourseRegistrationManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.ViewUnregisteredCourseDataListener -= callback;
            instance.ViewUnregisteredCourseDataListener += callback;
            return instance.RegisterCourse(courseData);
        }
        #endregion Course Registration
        #region Database Creation

        public void InitializeDataBase()
        {
            // Forwards database setup to the database singleton.
            ClientDBManager.Instance.InitializeDataBase();
        }

        #endregion Database Creation

        #region Courses
        public void SetCategoryDetails(Category category)
        {
            // Forwards the single category to the category manager.
            ClientCategoryManager.Instance.SetCategoryDetails(category);
        }
        
        public void GetAllCategories()
        {
            // Forwards to the category manager.
            ClientCategoryManager.Instance.GetAllCategories();
        }

        /// <summary>
        /// Forwards the id to the category manager.
        /// </summary>
        public void GetCategoryDetails(int Id)
        {
            ClientCategoryManager.Instance.GetCategoryDetails(Id);
        }

        /// <summary>
        /// Forwards the whole list to the category manager.
        /// </summary>
        public void SetAllCategoryDetails(List<Category> categoryList)
        {
            ClientCategoryManager.Instance.SetAllCategoryDetails(categoryList);
        }
        #endregion Courses

        #region Certificates

        public async Task<Tuple<Status, string>> GetCertificateFromService(Course courseObj)
        {
            // Awaits the certificate manager and returns its pair of Status and string.
            return await ClientCertificateManager.Instance.GetCertificateFromService(courseObj);
        }

        public void GetCertificatesAchieved()
        {
            // Forwards to the certificate manager.
            ClientCertificateManager.Instance.GetCertificatesAchieved();
        }

        #endregion Certificates

        #region Notifications
        public void GetAnnouncements(DateTime createdBefore, AnnouncementDataListener callback)
        {
            // Sets the login object, subscribes once, then requests announcements created before
            // the given time. Passing the oldest time already loaded pages backwards.
            var instance = ClientNotificationManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.AnnouncementListener -= callback;
            instance.AnnouncementListener += callback;
            instance.GetAnnouncements(createdBefore);

        }
        public void GetNewAnnouncements(AnnouncementStatusListener callback)
        {
            // Shares AnnouncementStatusListener with GetUnreadAnnouncementsStatus. Remove-then-add
            // keeps one subscription when both are called with the same delegate.
            var instance = ClientNotificationManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.AnnouncementStatusListener -= callback;
            instance.AnnouncementStatusListener += callback;
            instance.GetNewAnnouncements();
        }

        public void GetNewNotifications(NotificationStatusListener callback)
        {
            // Shares NotificationStatusListener with GetUnreadNotificationsStatus, and uses the
            // same single-subscription step.
            var instance = ClientNotificationManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.NotificationStatusListener -= callback;
            instance.NotificationStatusListener += callback;
            instance.GetNewNotifications();
        }

        public void GetNotifications(DateTime createdBefore, NotificationDataListener callback)
        {
            // Same paging pattern as GetAnnouncements, applied to notifications.
            var instance = ClientNotificationManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.NotificationListener -= callback;
            instance.NotificationListener += callback;
            instance.GetNotifications(createdBefore);
        }

        public void GetUnreadAnnouncementsStatus(AnnouncementStatusListener callback)
        {
            // Subscribes the status listener once before asking for the unread announcement state.
            var instance = ClientNotificationManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.AnnouncementStatusListener -= callback;
            instance.AnnouncementStatusListener += callback;
            instance.GetUnreadAnnouncementsStatus();
        }

        public void GetUnreadNotificationsStatus(NotificationStatusListener callback)
        {
            // Subscribes the status listener once before asking for the unread notification state.
            var instance = ClientNotificationManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.NotificationStatusListener -= callback;
            instance.NotificationStatusListener += callback;
            instance.GetUnreadNotificationsStatus();
        }

        public async Task<Status> SyncOfflineNotifications()
        {
            // Sets the login object, then awaits the notification sync. SyncOfflineData runs this
            // second.
            var instance = ClientNotificationManager.Instance;
            instance.SetLoginObjectType(loginObject);
            return await instance.SyncOfflineNotifications();
        }

        public void UpdateNotificationStatus(List<Notification> notifications)
        {
            // Sets the login object before passing the notifications for the status update.
            var instance = ClientNotificationManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.UpdateNotificationStatus(notifications);
        }

        public void UnregisterNotificationsListener(NotificationDataListener callback)
        {
            // Detaches the listener added by GetNotifications.
            ClientNotificationManager.Instance.NotificationListener -= callback;
        }
        public void UnregisterAnnouncementsListener(AnnouncementDataListener callback)
        {
            // Detaches the listener added by GetAnnouncements.
            ClientNotificationManager.Instance.AnnouncementListener -= callback;
        }

        

        #endregion Notifications
        public async Task<Status> SyncOfflineData()
        {
            // Stays Failure when the device reports no connection, and neither sync is attempted
            // in that case.
            Status status = Status.Failure;
            if (CrossConnectivity.Current.IsConnected)
            {
                // The lesson and quiz sync is awaited in full before the notification sync starts,
                // so the two never run at the same time.
                Status lessonQuizSyncStatus = await SyncOfflineLessonAndQuiz();
                Status notificationSyncStatus = await SyncOfflineNotifications();
                
                // Combines the two Status values with a bitwise AND, which keeps only the bits
                // both results share. When both syncs return the same Status, the result is that
                // same value.
                status = lessonQuizSyncStatus & notificationSyncStatus;
            }
            return status;
        }

        #region UserProfile

        public async Task<Tuple<List<UserProfileItem>, Status>> GetUserProfileDetailsFromService(Action<Status> callback)
        {
            // Sets the login object, then awaits the profile request. The callback is passed
            // through to the user manager, and the result pairs the items with a Status.
            var instance = ClientUserManager.Instance;
            instance.SetLoginObjectType(loginObject);
            return await instance.GetUserProfileDetailsFromService(callback);
        }

        public async Task<Status> UpdateUserProfileDetailsAPI(List<UserProfileItem> currentUser)
        {
            // Sets the login object before the awaited profile update.
            var instance = ClientUserManager.Instance;
            instance.SetLoginObjectType(loginObject);
            return await instance.UpdateUserProfileDetailsAPI(currentUser);
        }

        public List<UserProfileItem> GetUserProfileDetailsFromDB()
        {
            // Reads profile items from the local database through the user manager, after setting
            // the login object.
            var instance = ClientUserManager.Instance;
            instance.SetLoginObjectType(loginObject);
            return instance.GetUserProfileDetailsFromDB();
        }

        public void SaveAndUpdateUserProfileDetailsInDB(List<UserProfileItem> userProfileItems)
        {
            // Sets the login object before the user manager saves or updates the items in the
            // database.
            var instance = ClientUserManager.Instance;
            instance.SetLoginObjectType(loginObject);
            instance.SaveAndUpdateUserProfileDetailsInDB(userProfileItems);
        }

        public Task<string> UpdateProfilePictureAPI(ProfilePicture profilePicData)
        {
            // Returns the user manager's upload Task without awaiting it.
            var instance = ClientUserManager.Instance;
            instance.SetLoginObjectType(loginObject);
            return instance.UpdateProfilePictureAPI(profilePicData);
        }
        #endregion UserProfile

        #region MetaContent

        public Task<CourseMetaContent> GetCourseMetaContent(int courseId)
        {
            // Sets the login object, then returns the Task of the course manager's
            // GetCourseMetaDataAsync.
            var instance = ClientCourseManager.Instance;
            instance.SetLoginObjectType(loginObject);
            return instance.GetCourseMetaDataAsync(courseId);
        }

        #endregion MetaContent

        #region HelpCenter

        public async Task<CKBSearchResponse> GetCKBSearchResults(string searchString)
        {
            // Awaits the course manager's search for the given string.
            return await ClientCourseManager.Instance.GetCKBSearchResults(searchString);
        }

        #endregion HelpCenter

        public List<Course> GetAllCoursesFromDB()
        {
            // Returns the course manager's list read from the local database.
            return ClientCourseManager.Instance.GetAllCoursesFromDB();
        }

        public int CheckShouldAllowDownloadCourseFromDB()
        {
            // Returns the int the course manager reports from the database.
            return ClientCourseManager.Instance.CheckShouldAllowDownloadCourseFromDB();
        }

        public bool AddCourseToDownloadQueue(int courseId)
        {
            // Returns the course manager's bool for queuing the course id.
            return ClientCourseManager.Instance.AddCourseToDownloadQueue(courseId);
        }

        public bool RemoveCourseEntryFromDownloadQueue(DownloadQueue course)
        {
            // Returns the course manager's bool for removing the queue entry.
            return ClientCourseManager.Instance.RemoveCourseEntryFromDownloadQueue(course);
        }
    }
}
