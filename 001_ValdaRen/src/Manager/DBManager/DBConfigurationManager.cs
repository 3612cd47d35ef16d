/*
 * Serves as one entry point for local database work: it opens and closes the connection, reads,
 * stores and deletes the user profile itself, and forwards quiz, job, course, lesson, category,
 * course-item, forum, analytics, registration, certificate, notification and download-queue calls
 * to the singleton manager for each area. An instance comes from CreateDBConfiguration, which also
 * stores it in the static dbConfigMgr. The connection methods and the profile read and delete go
 * through that static field, so they use the access layer of the most recently created instance. A
 * DBManagerError from the access layer is rethrown unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using Newtonsoft.Json;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Implements the configuration, login, course-content, user-course and user interfaces in one
    /// class, so a caller holding any of them reaches the same forwarding methods.
    /// </summary>
    internal class DBConfigurationManager
        : IDBConfigurationManager, IDBLoginManager, IDBCourseContentManager
        , IDBUserCourseManager, IDBUserManager

    {
        internal const string LOG_TAG = "DBConfigurationManager ";

        /// <summary>
        /// Overwritten on every call to CreateDBConfiguration. CloseDatabaseConnection,
        /// OpenDatabaseConnection, GetUserProfileDetailsFromDB and DeleteUserProfileDetailsFromDB
        /// read their access layer through this field rather than through this.
        /// </summary>
        internal static DBConfigurationManager dbConfigMgr;


        /// <summary>
        /// Set to DBAccessLayer.Instance by CreateDBConfiguration.
        /// InsertOrUpdateUserProfileDetailsInDB reads this instance's value directly, while the
        /// methods that go through dbConfigMgr read the value on the latest created instance.
        /// </summary>
        public DBAccessLayer dbAccessLayer { get; set; }
        /// <summary>
        /// Private so that instances are made only by CreateDBConfiguration, which fills in
        /// dbAccessLayer.
        /// </summary>
        private DBConfigurationManager()
        {
        }

        /// <summary>
        /// Not a cached singleton: each call builds a new instance, replaces dbConfigMgr with it
        /// and returns it.
        /// </summary>
        public static DBConfigurationManager CreateDBConfiguration()
        {
            dbConfigMgr = new DBConfigurationManager();
            dbConfigMgr.dbAccessLayer = DBAccessLayer.Instance;
            return dbConfigMgr;
        }
        /// <summary>
        /// To close database connection to local
        /// </summary>
        public void CloseDatabaseConnection()
        {
            // The bare rethrow passes the original DBManagerError and its stack trace to the
            // caller.
            try
            {
                dbConfigMgr.dbAccessLayer.CloseDatabaseConnection();
            }
            catch (DBManagerError)
            {
                throw;
            }
        }


        /// <summary>
        ///  open database connection to local
        /// </summary>
        public void OpenDatabaseConnection()
        {
            try
            {
                // Opens the connection on the access layer reached through dbConfigMgr, with the
                // same rethrow pattern as CloseDatabaseConnection.
                dbConfigMgr.dbAccessLayer.OpenDatabaseConnection();
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public List<UserProfileItem> GetUserProfileDetailsFromDB()
        {
            // The access layer's result always replaces this empty list, because a DBManagerError
            // is rethrown and never reaches the return.
            List<UserProfileItem> userDetails = new List<UserProfileItem>();
            try
            {
                userDetails = dbConfigMgr.dbAccessLayer.GetUserDetailsFromDB();
            }
            catch (DBManagerError)
            {
                throw;
            }
            return userDetails;
        }

        /// <summary>
        /// Stores profile items as one UserProfileModel row. A full list is saved as given; a
        /// single item with no ProfileFields.UniqueId entry is first merged into the stored profile.
        /// </summary>
        public void InsertOrUpdateUserProfileDetailsInDB(List<UserProfileItem> userProfileItems)
        {
            try
            {
                // Builds the row from the items as given. ProfileFields holds the list,
                // ProfileFieldsJson holds its Newtonsoft.Json text, and UniqueIdentifier holds the
                // string form of the Value of the first item whose MappingId equals
                // ProfileFields.UniqueId. A null list makes FirstOrDefault throw
                // ArgumentNullException here, which the DBManagerError catch does not handle.
                UserProfileModel insertOrUpdateUserProfileData = new UserProfileModel()
                {
                    ProfileFields = userProfileItems,
                    ProfileFieldsJson = JsonConvert.SerializeObject(userProfileItems),
                    UniqueIdentifier = userProfileItems.FirstOrDefault(x => x.MappingId == (int)EnumHelper.ProfileFields.UniqueId)?.Value?.ToString()
                };

                // When an identifier is found, the row is stored exactly as built, without reading
                // the stored profile.
                if (string.IsNullOrWhiteSpace(insertOrUpdateUserProfileData.UniqueIdentifier))
                {
                    // Only a single-item update is merged. Lists of two or more items without a
                    // ProfileFields.UniqueId entry are stored as given, with no identifier.
                    if (userProfileItems?.Count == 1)
                    {
                        // Reads the stored profile through this instance's dbAccessLayer so that
                        // the single incoming item can be merged into the full field list.
                        List<UserProfileItem> allUserProfileItems = dbAccessLayer.GetUserDetailsFromDB();

                        // Matches on MappingId only. If several stored items share that MappingId,
                        // only the first one changes.
                        UserProfileItem itemToBeUpdated = allUserProfileItems?.FirstOrDefault(x => x.MappingId == userProfileItems[0].MappingId);
                        // A field that is not stored yet is appended, and a null stored list is
                        // replaced by a new list holding just that item. itemToBeUpdated then
                        // refers to the incoming item itself, so the assignment below writes to
                        // that same object.
                        if (itemToBeUpdated == null)
                        {
                            allUserProfileItems = allUserProfileItems ?? new List<UserProfileItem>();
                            allUserProfileItems.Add(userProfileItems[0]);
                            itemToBeUpdated = userProfileItems[0];
                        }

                        // For a "Multiselect" field, Value is copied into a new List<string>, so
                        // the saved item does not share the caller's list instance. If a
                        // Multiselect Value is not a List<string>, the as cast yields null and the
                        // List<string> constructor throws ArgumentNullException, which the
                        // DBManagerError catch does not handle.
                        if (userProfileItems[0].Type == "Multiselect")
                        {
                            itemToBeUpdated.Value = new List<string>(userProfileItems[0].Value as List<string>);
                        }
                        else
                        {
                            itemToBeUpdated.Value = userProfileItems[0].Value;
                        }

                        // Example: the stored items are {ProfileFields.UniqueId, "A1"} and {m,
                        // "x"}, and the incoming single item is {m, "y"}. Item m becomes "y", and
                        // the merged two-item list becomes both ProfileFields and the source of
                        // the JSON.
                        insertOrUpdateUserProfileData.ProfileFields = allUserProfileItems;
                        insertOrUpdateUserProfileData.ProfileFieldsJson = JsonConvert.SerializeObject(allUserProfileItems);
                        // Recomputed from the merged list, so the example above yields "A1". If
                        // the stored profile has no UniqueId item either, this stays null.
                        insertOrUpdateUserProfileData.UniqueIdentifier = allUserProfileItems?.FirstOrDefault(x => x.MappingId == (int)EnumHelper.ProfileFields.UniqueId)?.Value?.ToString();
                    }
                }

                // Every path through the method ends here with one UserProfileModel row, holding
                // whichever list ProfileFields refers to at this point.
                dbAccessLayer.insert("UserProfileModel", insertOrUpdateUserProfileData);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void DeleteUserProfileDetailsFromDB(List<UserProfileItem> deleteUserData)
        {
            try
            {
                // Passes the items under the name "UserProfileModel" to the access layer reached
                // through dbConfigMgr.
                dbConfigMgr.dbAccessLayer.delete("UserProfileModel", deleteUserData);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        /// <summary>
        /// The quiz calls, down to GetAllNotSyncedCourseQuiz, pass their arguments unchanged to
        /// DBQuizManager.Instance and return its results as they are.
        /// </summary>
        public void DeleteQuizzes(List<Quiz> quizList)
        {
            DBQuizManager.Instance.DeleteQuizzes(quizList);
        }

        public void DeleteQuestions(List<Question> questionList)
        {
            DBQuizManager.Instance.DeleteQuestions(questionList);
        }

        public void UpdateLocalUserScore(double score, int quizId)
        {
            DBQuizManager.Instance.UpdateLocalUserScore(score, quizId);
        }

        public void UpdateExamAttempts(int userAttempts, int quizId)
        {
            DBQuizManager.Instance.UpdateExamAttempts(userAttempts, quizId);
        }

        public int GetNumberOfQuizQuestions(int quizId)
        {
            return DBQuizManager.Instance.GetNumberOfQuizQuestions(quizId);
        }

        public List<Quiz> GetAllQuizzes(int courseId)
        {
            return DBQuizManager.Instance.GetAllQuizzes(courseId);
        }

        public void InsertOrUpdateQuizzes(List<Quiz> quizzes, int courseId)
        {
            DBQuizManager.Instance.InsertOrUpdateQuizzes(quizzes, courseId);
        }

        public List<Question> GetQuizQuestions(int quizId)
        {
            return DBQuizManager.Instance.GetQuizQuestions(quizId);
        }

        public void InsertOrUpdateQuizQuestions(List<Question> quizQuestions, int quizId)
        {
            DBQuizManager.Instance.InsertOrUpdateQuizQuestions(quizQuestions, quizId);
        }

        public void SaveUserQuizAttempt(int quizId, List<SubmitAnswer> submitAnswer, double completionPercentage)
        {
            DBQuizManager.Instance.SaveUserQuizAttempt(quizId, submitAnswer, completionPercentage);
        }

        public Dictionary<int, List<SubmitAnswer>> GetAllNotSyncedCourseQuiz(List<CourseItem> courseItems)
        {
            return DBQuizManager.Instance.GetAllNotSyncedCourseQuiz(courseItems);
        }

        /// <summary>
        /// The job calls forward to DBJobManager.Instance with the same arguments.
        /// </summary>
        public List<Job> GetAllJobs()
        {
            return DBJobManager.Instance.GetAllJobs();
        }

        public List<Job> GetJobDetails(int Id)
        {
            return DBJobManager.Instance.GetJobDetails(Id);
        }

        public List<Job> GetAllDownloadedJobs()
        {
            return DBJobManager.Instance.GetAllDownloadedJobs();
        }

        public void SetJobDetails(Job Job, int CourseValue)
        {
            DBJobManager.Instance.SetJobDetails(Job, CourseValue);
        }

        public void SetJobDetails(List<Job> JobList)
        {
            DBJobManager.Instance.SetJobDetails(JobList);
        }

        public void DeleteJobs(List<Job> JobsList)
        {
            DBJobManager.Instance.DeleteJobs(JobsList);
        }

        public void UpdateJobs(List<Job> JobsList)
        {
            DBJobManager.Instance.UpdateJobs(JobsList);
        }

        /// <summary>
        /// The course calls go to DBCourseManager.Instance, and so do the learning-flow and
        /// download-queue methods further down.
        /// </summary>
        public List<Course> GetAllCourses()
        {
            return DBCourseManager.Instance.GetAllCourses();
        }

        public Course GetCourseDetails(int Id)
        {
            return DBCourseManager.Instance.GetCourseDetails(Id);
        }

        public Course GetCourseDetailsByCategory(int courseId)
        {
            return DBCourseManager.Instance.GetCourseDetailsByCategory(courseId);
        }

        public Course GetCourseDetailsByPrimaryKey(int _courseId)
        {
            return DBCourseManager.Instance.GetCourseDetailsByPrimaryKey(_courseId);
        }

        public void SetCourseComplete()
        {
            DBCourseManager.Instance.SetCourseComplete();
        }

        public void DownloadCourse()
        {
            DBCourseManager.Instance.DownloadCourse();
        }

        public void SetCourseDetails(Course course, int OrganizationValue)
        {
            DBCourseManager.Instance.SetCourseDetails(course, OrganizationValue);
        }

        public void SetCourseDetails(List<Course> courses, int OrganizationValue)
        {
            DBCourseManager.Instance.SetCourseDetails(courses, OrganizationValue);
        }

        public void SetCategoryCourseDetails(List<CategoryCourse> categoryCourses, int OrganizationValue)
        {
            DBCourseManager.Instance.SetCategoryCourseDetails(categoryCourses, OrganizationValue);
        }

        public void DeleteCourses(List<Course> deleteList)
        {
            DBCourseManager.Instance.DeleteCourses(deleteList);
        }

        public void UpdateCourseToken(int courseId, string token, double timestamp)
        {
            DBCourseManager.Instance.UpdateCourseToken(courseId, token, timestamp);
        }

        public void UpdateCourseCertificate(Course courseObj)
        {
            DBCourseManager.Instance.UpdateCourseCertificate(courseObj);
        }


        /// <summary>
        /// The lesson and secondary-content calls go to DBLessonManager.Instance.
        /// </summary>
        public List<Lesson> GetAllLessons(int courseId)
        {
            return DBLessonManager.Instance.GetAllLessons(courseId);
        }

        public List<Lesson> GetLessonDetails(int Id)
        {
            return DBLessonManager.Instance.GetLessonDetails(Id);
        }

        public List<Lesson> GetAllDownloadedLessons()
        {
            return DBLessonManager.Instance.GetAllDownloadedLessons();
        }

        public List<SecondaryContent> GetSecondaryContentOfLesson(int lessonId)
        {
            return DBLessonManager.Instance.GetSecondaryContentOfLesson(lessonId);
        }

        public void SetSecondaryContentDetails(List<SecondaryContent> secondaryContentList, int lessonId)
        {
            DBLessonManager.Instance.SetSecondaryContentDetails(secondaryContentList, lessonId);
        }

        public void SetLessonComplete()
        {
            DBLessonManager.Instance.SetLessonComplete();
        }
        
        public void SetLessonDetails(Lesson Lesson, int lessonId)
        {
            DBLessonManager.Instance.SetLessonDetails(Lesson, lessonId);
        }

        public void SetLessonDetails(List<Lesson> LessonList, int lessonId)
        {
            DBLessonManager.Instance.SetLessonDetails(LessonList, lessonId);
        }

        public void DeleteDownloadedLesson(Lesson lesson)
        {
            DBLessonManager.Instance.DeleteDownloadedLesson(lesson);
        }

        public void DeleteLessons(List<Lesson> lessonList)
        {
            DBLessonManager.Instance.DeleteLessons(lessonList);
        }

        public string GetLessonName(int lessonId)
        {
            return DBLessonManager.Instance.GetLessonName(lessonId);
        }


        /// <summary>
        /// The category calls go to DBCategoryManager.Instance, which hands the setter lists on to
        /// DBAccessLayer.
        /// </summary>
        public void GetAllCategories()
        {
            DBCategoryManager.Instance.GetAllCategories();
        }

        public void GetCategoryDetails(int Id)
        {
            DBCategoryManager.Instance.GetCategoryDetails(Id);
        }

        public void SetCategoryDetails(Category category)
        {
            DBCategoryManager.Instance.SetCategoryDetails(category);
        }
        public void SetAllCategoryDetails(List<Category> categoryList)
        {
            DBCategoryManager.Instance.SetAllCategoryDetails(categoryList);
        }
        public void SetCategoryDetails(List<Category> insertList, List<Category> updateList, List<Category> deleteList, List<CategoryCourse> deleteCategoryCourseList)
        {
            DBCategoryManager.Instance.SetCategoryDetails(insertList, updateList, deleteList, deleteCategoryCourseList);
        }


        /// <summary>
        /// Forwards to DBCourseItemManager.SetCourseItemDetails, passing the insert, update and
        /// delete lists and the owning Course in one call.
        /// </summary>
        public void SetAllCourseItems(List<CourseItem> insertList, List<CourseItem> updateList, List<CourseItem> deleteList, Course courseObj)
        {
            DBCourseItemManager.Instance.SetCourseItemDetails(insertList,updateList,deleteList,courseObj);
        }

        /// <summary>
        /// Handled by DBCourseManager, not by the course-item manager, even though it sits among
        /// the course-item calls.
        /// </summary>
        public void SetLearningFlowType(Course courseObj)
        {
            DBCourseManager.Instance.SetLearningFlowType(courseObj);
        }


        public CourseContent GetCourseContent(Course courseObj)
        {
            return DBCourseItemManager.Instance.GetCourseContent(courseObj);
        }

        public List<CourseItem> GetDownloadedCourseItemLessons()
        {
            return DBCourseItemManager.Instance.GetDownloadedCourseItemLessons();
        }

        public void ClearSyncState(List<int> list, EnumHelper.CourseItemType type)
        {
            // Passes the id list and the CourseItemType through DBCourseItemManager to the access
            // layer's ClearSyncState.
            DBCourseItemManager.Instance.ClearSyncState(list,type);
        }
        
        public List<CourseItem> GetAllNotSyncedCourseItems()
        {
            return DBCourseItemManager.Instance.GetAllNotSyncedCourseItems();
        }

        /// <summary>
        /// Returns the double from the access layer's UpdateCourseModuleStatus unchanged, by way of
        /// DBCourseItemManager.
        /// </summary>
        public double UpdateCourseModuleStatus(int courseItemId, double completionPercentage, int syncState, EnumHelper.CourseItemType type)
        {
            return DBCourseItemManager.Instance.UpdateCourseModuleStatus(courseItemId,completionPercentage,syncState,type);
        }


        /// <summary>
        /// Forum comments go to DBForumManager.Instance, keyed by an int lesson id. A single
        /// comment is looked up by a string forumCommentId.
        /// </summary>
        public List<ForumComment> GetForumCommentsForLesson(int lessonId)
        {
            return DBForumManager.Instance.GetForumCommentsForLesson(lessonId);
        }

        /// <summary>
        /// Inserts, updates and deletes comments, and deletes replies, for one lesson in a single
        /// forwarded call.
        /// </summary>
        public void SetAllForumComments(List<ForumComment> insertList, List<ForumComment> updateList, List<ForumComment> deleteList, List<Reply> replyDeleteList, int lessonId)
        {
            DBForumManager.Instance.SetAllForumComments(insertList, updateList, deleteList, replyDeleteList, lessonId);
        }

        public ForumComment GetForumCommentForLesson(string forumCommentId, int lessonId)
        {
           return DBForumManager.Instance.GetForumCommentForLesson(forumCommentId, lessonId);
        }

        public void SetForumCommentForLesson(ForumComment forumData, int lessonId)
        {
            DBForumManager.Instance.SetForumCommentForLesson(forumData, lessonId);
        }


        /// <summary>
        /// Analytics view-event keys go to DBTrackAnalyticsManager.Instance.
        /// </summary>
        public void SaveAnalyticsViewEventKey(string analyticsViewEventKey)
        {
            DBTrackAnalyticsManager.Instance.SaveAnalyticsViewEventKey(analyticsViewEventKey);
        }

        public List<AnalyticsEventKeyTracker> GetAllAnalyticsViewEventKeys()
        {
            // The target methods are named GetAllAnalyticsViewEventsKeys and
            // DeleteAnalyticsViewEventKeys, which differ from the names exposed here.
            return DBTrackAnalyticsManager.Instance.GetAllAnalyticsViewEventsKeys();
        }

        public void DeleteAnalyticsViewEventKey(List<AnalyticsEventKeyTracker> analyticsViewEventKeyList)
        {
            DBTrackAnalyticsManager.Instance.DeleteAnalyticsViewEventKeys(analyticsViewEventKeyList);
        }


        /// <summary>
        /// The registration calls go to DBCourseRegistrationManager.Instance, and the status value
        /// is passed through unchanged.
        /// </summary>
        public List<Category> GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus registrationStatus)
        {
            return DBCourseRegistrationManager.Instance.GetCategoriesByRegistrationStatus(registrationStatus);
        }

        public void RegisterCourse(Course courseData)
        {
            DBCourseRegistrationManager.Instance.RegisterCourse(courseData);
        }


        /// <summary>
        /// The certificate calls go to DBCertificateManager.Instance.
        /// </summary>
        public void SaveCertificate(int state, string certificateUrl)
        {
            DBCertificateManager.Instance.SaveCertificate(state, certificateUrl);
        }

        public void GetCertificatesAchieved()
        {
            DBCertificateManager.Instance.GetCertificatesAchieved();
        }


        /// <summary>
        /// The notification calls go to DBNotificationManager.Instance, with their arguments in the
        /// same order.
        /// </summary>
        public void ClearNotificationSyncState(List<int> syncedNotificationIds)
        {
            DBNotificationManager.Instance.ClearNotificationSyncState(syncedNotificationIds);
        }

        public List<NotificationStatusUpdate> GetAllUnsyncedNotifications()
        {
            return DBNotificationManager.Instance.GetAllUnsyncedNotifications();
        }

        public List<Notification> GetNotifications(System.DateTime createdBefore, bool adminOnlyNotifications, bool retrieveAnnouncementsOnly, int limit)
        {
            return DBNotificationManager.Instance.GetNotifications(createdBefore,adminOnlyNotifications, retrieveAnnouncementsOnly,limit);
        }

        public void SetNotifications(List<Notification> notificationInsertList, List<Notification> notificationUpdateList)
        {
            DBNotificationManager.Instance.SetNotifications(notificationInsertList, notificationUpdateList);
        }

        public void DeleteNotifications(List<Notification> notificationDeleteList)
        {
            DBNotificationManager.Instance.DeleteNotifications(notificationDeleteList);
        }

        public void SetNotificationSyncFlag(int id, int state)
        {
            DBNotificationManager.Instance.SetNotificationSyncFlag(id, state);
        }

        /// <summary>
        /// syncState is an EnumHelper.SyncState here, while SetNotificationSyncFlag takes its state
        /// as a plain int.
        /// </summary>
        public void UpdateNotificationStatus(List<NotificationStatusUpdate> notifications, EnumHelper.SyncState syncState)
        {
            DBNotificationManager.Instance.UpdateNotificationStatus(notifications,syncState);
        }

        public bool GetUnreadNotificationStatus(bool adminOnlyNotifications, bool retrieveAnnouncementsOnly)
        {
            return DBNotificationManager.Instance.GetUnreadNotificationStatus(adminOnlyNotifications, retrieveAnnouncementsOnly);
        }


        /// <summary>
        /// Returns the int from DBCourseManager unchanged; the meaning of its values is decided
        /// there.
        /// </summary>
        public int CheckShouldAllowDownloadCourseFromDB()
        {
             return DBCourseManager.Instance.CheckShouldAllowDownloadCourseFromDB();
        }

        /// <summary>
        /// Both download-queue calls return the bool reported by DBCourseManager without further
        /// checks.
        /// </summary>
        public bool AddCourseToDownloadQueue(int courseId)
        {
            return DBCourseManager.Instance.AddCourseToDownloadQueue(courseId);
        }

        public bool RemoveCourseEntryFromDownloadQueue(DownloadQueue course)
        {
            return DBCourseManager.Instance.RemoveCourseEntryFromDownloadQueue(course);
        }

    }
}
