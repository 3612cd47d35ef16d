using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections.Generic;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Provides an interface for all local db manager access
    /// </summary>
    /// <remarks>The Configuration manager is a composition of its component managers</remarks>
    public interface IDBConfigurationManager : IDBLoginManager, IDBCourseContentManager, IDBUserCourseManager, IDBUserManager
    {
        #region Quiz
        /// <summary>
        /// To get all the quizzes belonging to a course
        /// </summary>
        /// <param name="courseId">Course Identifier</param>
        /// <returns>List of Quizzes belonging to a course</returns>
        List<Quiz> GetAllQuizzes(int courseId);

        /// <summary>
        /// To store all the quizzes belonging to a course
        /// </summary>
        /// <param name="quizzes">List of Quizzes Info belonging to a course</param>
        /// <param name="courseId">Course id to which the quizzes belong</param>
        void InsertOrUpdateQuizzes(List<Quiz> quizzes, int courseId);

        /// <summary>
        /// To get all questions for a quiz
        /// </summary>
        /// <param name="quizId">Quiz identifier</param>
        /// <returns>Questions with answerOptions info for a quiz</returns>
        List<Question> GetQuizQuestions(int quizId);

        /// <summary>
        /// To store all the questions for a quiz
        /// </summary>
        /// <param name="quizQuestions">List of Questions with answer option for a quiz</param>
        /// <param name="quizId">Quiz Identifier to which the questions belongs</param>
        void InsertOrUpdateQuizQuestions(List<Question> quizQuestions, int quizId);

        /// <summary>
        /// To delete list of quizzes
        /// </summary>
        /// <param name="quizList">List of Quizzes To be deleted</param>
        void DeleteQuizzes(List<Quiz> quizList);

        /// <summary>
        /// To delete list of questions
        /// </summary>
        /// <param name="questionList">List of Questions to be deleted</param>
        void DeleteQuestions(List<Question> questionList);

        /// <summary>
        /// To update questions marks of exam
        /// </summary>
        /// <param name="score">Score for quiz that is submitted</param>
        /// <param name="quizId">Quiz Identifier for which answer is submitted</param>
        void UpdateLocalUserScore(double score,int quizId);

        /// <summary>
        /// To update user's current exam attempts locally if we get attempts response as 0 from service then this method is called
        /// </summary>
        /// <param name="userAttempts">User Attempts count send by server</param>
        /// <param name="quizId">Quiz identifier</param>
        void UpdateExamAttempts(int userAttempts, int quizId);

        /// <summary>
        /// To get number of quiz questions by quiz identifier
        /// </summary>
        /// <param name="quizId">Quiz Identifier</param>
        /// <returns>Total number of questions</returns>
        int GetNumberOfQuizQuestions(int quizId);

        /// <summary>
        /// To save user response for quiz attempt
        /// </summary>
        /// <param name="quizId">Quiz Identifier for which answer is submitted</param>
        /// <param name="submitAnswer">List of choices made by user for each question</param>
        void SaveUserQuizAttempt(int quizId, List<SubmitAnswer> submitAnswer, double completionPercentage);

        /// <summary>
        /// To get all the quizzes that haven't been synced
        /// </summary>
        /// <param name="courseItems">List of course items that contain modified items</param>
        /// <returns>List of Quizzes that haven't been synced</returns>
        Dictionary<int, List<SubmitAnswer>> GetAllNotSyncedCourseQuiz(List<CourseItem> courseItems);
        #endregion Quiz

        #region ISTRolePlay
        /// <summary>
        /// Gets all jobs from DB
        /// </summary>
        /// <returns>List of jobs</returns>
        List<Job> GetAllJobs();

        /// <summary>
        /// Gets the job details for a given id from DB
        /// </summary>
        /// <param name="Id">Job ID</param>
        /// <returns>Job Details</returns>
        List<Job> GetJobDetails(int Id);

        /// <summary>
        /// Gets the locally downloaded jobs
        /// </summary>
        /// <returns>List of downloaded jobs</returns>
        List<Job> GetAllDownloadedJobs();

        /// <summary>
        /// Update job details to the DB
        /// </summary>
        /// <param name="Job">job to be pushed to DB</param>
        /// <param name="CourseValue">DB primary key of the course this job belongs to</param>
        void SetJobDetails(Model.Job Job, int CourseValue);

        /// <summary>
        /// Update job details to the DB
        /// </summary>
        /// <param name="lessonList"> List of lessons to be pushed to DB</param>
        void SetJobDetails(List<Job> JobList);

        /// <summary>
        /// Delete list of jobs from the DB
        /// </summary>
        /// <param name="jobsList">jobs to delete</param>
        void DeleteJobs(List<Job> JobsList);

        /// <summary>
        /// Update the job's status fields to DB
        /// </summary>
        /// <param name="jobsList">jobs to update</param>
        void UpdateJobs(List<Job> JobsList);
        #endregion ISTRolePlay

        #region Course
        /// <summary>
        /// To get all course details
        /// </summary>
        /// <returns>List of Courses</returns>
        List<Course> GetAllCourses();

        /// <summary>
        /// To get course details
        /// </summary>
        /// <param name="Id">Course primary id</param>
        /// <returns>Course based on primary id</returns>
        Course GetCourseDetails(int Id);

        /// <summary>
        /// To get course details by category
        /// </summary>
        /// <param name="Id">Course id</param>
        /// <returns>Course based on course id</returns>
        Course GetCourseDetailsByCategory(int courseId);

        /// <summary>
        /// To set course as last opened
        /// </summary>
        void SetCourseComplete();
        /// <summary>
        /// To set that the course is downloaded
        /// </summary>
        void DownloadCourse();

        /// <summary>
        /// It checks data exist based on courseId.else it inserts data.
        /// </summary>
        /// <param name="course">Course</param>
        /// <param name="OrganizationValue">This is OrganizationId of a user to register for course</param>
        /// <returns></returns>
        void SetCourseDetails(Course course, int OrganizationValue);

        /// <summary>
        /// It checks data exist based on courseId.else it inserts data.
        /// </summary>
        /// <param name="courseList">course list</param>
        /// <param name="OrganizationValue">This is OrganizationId of a user to register for course</param>
        /// <returns></returns>
        void SetCourseDetails(List<Course> courses, int OrganizationValue);
        /// <summary>
        /// To delete course in local Database. It does soft delete on server i.e not sending these courses
        /// for registering that user
        /// </summary>
        /// <param name="deleteList">List of course that is not registered now</param>
        /// <returns></returns>
        void DeleteCourses(List<Course> deleteList);

        /// <summary>
        /// To get course details by its primary key
        /// </summary>
        /// <param name="_courseId">course primary key</param>
        /// <returns></returns>
        Course GetCourseDetailsByPrimaryKey(int _courseId);

        /// <summary>
        /// To update certificate url for course
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="timestamp">Timestamp</param>
        void UpdateCourseToken(int courseId, string token, double timestamp);
        /// <summary>
        /// Map Course To Organization
        /// </summary>
        /// <param name="list">course list</param>
        /// <param name="OrganizationValue">This is OrganizationId of a user to register for course</param>
        void SetCategoryCourseDetails(List<CategoryCourse> categoryCourses, int OrganizationValue);

        /// <summary>
        /// Update Course Certificate
        /// </summary>
        /// <param name="courseObj">course object</param>
        void UpdateCourseCertificate(Course courseObj);
        #endregion Course

        #region Lesson
        /// <summary>
        /// To get all the lessons belonging to a course
        /// </summary>
        /// <param name="courseId">Course primary key</param>
        /// <returns>Lessons List belonging to a course</returns>
        List<Lesson> GetAllLessons(int courseId);

        /// <summary>
        /// To get the details of the lessons
        /// </summary>
        /// <param name="Id">Lesson Id</param>
        /// <returns>List have only one (or 0) element of type Lesson with given id</returns>
        List<Lesson> GetLessonDetails(int Id);

        /// <summary>
        /// To get all the lessons that are downloaded
        /// </summary>
        /// <returns>List of Lessons downloaded locally</returns>
        List<Lesson> GetAllDownloadedLessons();

        /// <summary>
        /// Gets all the secondary contents of the lesson
        /// </summary>
        /// <param name="lessonId">Lesson Identifier</param>
        /// <returns>List of Secondary Contents belonging to a lesson</returns>
        List<SecondaryContent> GetSecondaryContentOfLesson(int lessonId);

        /// <summary>
        /// Stores all the secondary contents of the lesson
        /// </summary>
        /// <param name="lessonId">Lesson Identifier</param>
        /// <param name="List<SecondaryContent>">List of Secondary Contents belonging to a lesson</param>
        void SetSecondaryContentDetails(List<SecondaryContent> secondaryContentList, int lessonId);

        /// <summary>
        /// To update the last open lesson
        /// </summary>
        void SetLessonComplete();

        /// <summary>
        /// To store details of a lesson(It checks data exist based on courseId)
        /// </summary>
        /// <param name="Lesson">Lesson Object to Store</param>
        /// <param name="courseId">Course PRIMARY KEY of Lesson to Store</param>
        /// <param name="lessonId">Lesson DB {primary key] of Lesson to Store</param>
        void SetLessonDetails(Lesson Lesson, int lessonId);
        /// <summary>
        /// List overload. The one lessonId applies to the whole list.
        /// </summary>
        void SetLessonDetails(List<Lesson> LessonList, int lessonId);

        /// <summary>
        /// To delete downloaded lesson
        /// </summary>
        /// <param name="lesson">Lesson Object To Delete</param>
        void DeleteDownloadedLesson(Lesson lesson);

        /// <summary>
        /// To delete list of lessons
        /// </summary>
        /// <param name="lessonList">List of Lessons To be deleted</param>
        void DeleteLessons(List<Lesson> lessonList);

        /// <summary>
        /// Provide lesson name given id
        /// </summary>
        /// <param name="lessonId"></param>
        /// <returns></returns>
        string GetLessonName(int lessonId);
        #endregion Lesson

        #region Category

        /// <summary>
        /// To get all the categories
        /// </summary>
        void GetAllCategories();

        /// <summary>
        /// To get the details of the category
        /// </summary>
        /// <param name="Id">Category Id</param>
        void GetCategoryDetails(int Id);

        /// <summary>
        /// Store Category to local DB
        /// </summary>
        /// <param name="category"></param>
        void SetCategoryDetails(Category category);

        /// <summary>
        /// Store all categories to local DB
        /// </summary>
        /// <param name="categoryList"></param>
        void SetAllCategoryDetails(List<Category> categoryList);

        /// <summary>
        /// To update category as well as category course tables in local DB
        /// </summary>
        /// <param name="insertList">list of categories to be inserted</param>
        /// <param name="updateList">list of categories to be updated</param>
        /// <param name="deleteList">list of catrgories to be deleted</param>
        /// <param name="deleteCategoryCourseList">list of category-course to be deleted</param>
        void SetCategoryDetails(List<Category> insertList, List<Category> updateList, List<Category> deleteList, List<CategoryCourse> deleteCategoryCourseList);
        
        #endregion Category

        #region Course content page
        /// <summary>
        /// Method to save course item(course, chapter, lesson and survey) in local database
        /// </summary>
        /// <param name="insertList">List of course item(course, chapter, lesson and survey) to insert</param>
        /// <param name="updateList">List of course item(course, chapter, lesson and survey) to update</param>
        /// <param name="deleteList">List of course item(course, chapter, lesson and survey) to delete</param>
        /// <param name="courseObj">Course object.</param>
        void SetAllCourseItems(List<CourseItem> insertList, List<CourseItem> updateList, List<CourseItem> deleteList, Course courseObj);

        /// <summary>
        /// To set the course's learning flow type
        /// </summary>
        /// <param name="courseId">Course ID</param>
        void SetLearningFlowType(Course courseId);

        /// <summary>
        /// To get course chapters and items(lessons,quizzes and surveys) of a given course
        /// </summary>
        /// <param name="courseObj">Course </param>
        /// <returns>Course contents that include chapters list + items (lesson and quiz)</returns>
        CourseContent GetCourseContent(Course courseObj);

        /// <summary>
        /// To get downloaded course items of lessons belonging to a course
        /// </summary>
        /// <returns>List of downloaded lesson items</returns>
        List<CourseItem> GetDownloadedCourseItemLessons();

        /// <summary>
        /// Clear syncflag from the local db.
        /// </summary>
        /// <param name="list">List of course Item Id.</param>
        /// <param name="type">type of course items</param>
        void ClearSyncState(List<int> list, EnumHelper.CourseItemType type);

        /// <summary>
        /// Gets all the unsynced Course Items(lesson and quizzes).
        /// </summary>
        /// <returns>List of unsynced course items.</returns>
        List<CourseItem> GetAllNotSyncedCourseItems();

        /// <summary>
        /// Stores watched percentage details.
        /// </summary>
        /// <param name="courseItemId">course Item Id</param>
        /// <param name="completionPercentage">watched Percentage</param>
        /// <param name="syncState">status of sync flag</param>
        /// <param name="type">course item type</param> 
        double UpdateCourseModuleStatus(int courseItemId, double completionPercentage, int syncState, EnumHelper.CourseItemType type);
        #endregion
        #region Forum
        ///<summary>
        ///This method will get all Course Items
        ///</summary>
        /// <param name="insertList">List of forum comments belonging to a lesson</param>
        /// <param name="updateList">List of forum comments belonging to a lesson</param>
        /// <param name="deleteList">List of forum comments belonging to a lesson</param> 
        /// <param name="replyDeleteList">List of reply objects</param> 
        /// <param name="lessonId">lesson to which these course items belong to</param>
        void SetAllForumComments(List<ForumComment> insertList, List<ForumComment> updateList, List<ForumComment> deleteList, List<Reply> replyDeleteList, int lessonId);

        ///<summary>
        ///This method will get all Course Items
        ///</summary>
        /// <param name="forumData">Forum comment</param>
        /// <param name="lessonId">lesson to which these course items belong to</param>
        void SetForumCommentForLesson(ForumComment forumData,int lessonId);

        ///<summary>
        ///To get forum comments for a lesson
        ///</summary>
        /// <param name="lessonId">lesson primary Key</param>
        /// <returns> list of Forum Comments</returns>
        List<ForumComment> GetForumCommentsForLesson(int lessonId);

        /// <summary>
        /// To get forum comment for a particular id, this is used to update  forum data
        /// </summary>
        /// <param name="forumCommentId"></param>
        /// <returns></returns>
        ForumComment GetForumCommentForLesson(string forumCommentId,int lessonId);
        #endregion Forum

        #region Analytics
        /// <summary>
        /// Stores UUID event for view events(lesson and quiz)
        /// </summary>
        /// <param name="analyticsViewEventKey">Analytics view event key object</param>
        void SaveAnalyticsViewEventKey(string analyticsViewEventKey);

        /// <summary>
        /// Gets all the UUID event for view events(lesson and quiz)
        /// </summary>
        /// <returns>list of AnalyticsViewEventKey objects</returns>
        List<AnalyticsEventKeyTracker> GetAllAnalyticsViewEventKeys();

        /// <summary>
        /// Remove analytics view event keys
        /// </summary>
        /// <param name="analyticsViewEventKeysList">synced keys to delete</param>
        void DeleteAnalyticsViewEventKey(List<AnalyticsEventKeyTracker> analyticsViewEventKeysList);
        #endregion
        #region CourseRegistration

        /// <summary>
        /// To get unregistered category list
        /// </summary>
        /// <param name="registrationStatus">course registration status</param>
        /// <returns>Category collection</returns>
        List<Category> GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus registrationStatus);

        /// <summary>
        /// To update course registration status
        /// </summary>
        /// <param name="courseData">course details</param>
        void RegisterCourse(Course courseData);
        #endregion
        #region Certificates

        /// <summary>
        /// Gets course certificate url
        /// </summary>
        /// <param name="courseObj">Course for getting achievement certificate</param>
        /// <returns>Tuple{Success/Failure, Url if success ,Failure Message if failure}</returns>
        void SaveCertificate(int state, string certificateUrl);

        /// <summary>
        /// Gets all course certificates for achieved courses
        /// </summary>
        void GetCertificatesAchieved();
        #endregion

        #region Notifications
        /// <summary>
        /// Clear sync flag from all the notifications in the list to SyncState.NoChange
        /// </summary>
        void ClearNotificationSyncState(List<int> syncedNotificationIds);

        /// <summary>
        /// To get all the notification ids that are to be synced to server
        /// </summary>
        /// <returns>List of notification IDs</returns>
        List<NotificationStatusUpdate> GetAllUnsyncedNotifications();

        /// <summary>
        /// Get combined notifications + announcements
        /// </summary>
        /// <param name="createdBefore">created before paramter for paginating results</param>
        /// <returns>List of Notifications</returns>
        List<Notification> GetNotifications(DateTime createdBefore, bool adminOnlyNotifications, bool retrieveAnnouncementsOnly, int limit);

        /// <summary>
        /// Insert/update notifications
        /// </summary>
        /// <param name="notificationInsertList">List of notifications to be inserted</param>
        /// <param name="notificationUpdateList">List of notifications to be updated in the table</param>
        void SetNotifications(List<Notification> notificationInsertList, List<Notification> notificationUpdateList);

        /// <summary>
        /// Remove notifications that are not new i.e. they are already present
        /// </summary>
        void DeleteNotifications(List<Notification> notificationDeleteList);

        /// <summary>
        /// Update sync state against single notification ID
        /// </summary>
        /// <param name="id">Notification ID</param>
        /// <param name="state">Sync State to be updated</param>
        /// <remarks>Call this method to update notification state offline, sync will be called on register before leaving the notifications screen</remarks>
        void SetNotificationSyncFlag(int id, int state);

        /// <summary>
        /// Update state against all notifications in the list
        /// </summary>
        /// <param name="notifications">List of Notifications to be updated with status</param>
        /// <param name="syncState">Status to be update: NoChange/Synced/Offline</param>
        void UpdateNotificationStatus(List<NotificationStatusUpdate> notifications, EnumHelper.SyncState syncState);

        /// <summary>
        /// Get unread notification status
        /// </summary>
        /// <param name="adminOnlyNotifications">is it "only" admin notification/announcement(not to be combined with user ones)</param>
        /// <param name="retrieveAnnouncementsOnly">do we need to look for normal notifications/announcements</param>
        /// <returns>NoChange/HasChanged</returns>
        bool GetUnreadNotificationStatus(bool adminOnlyNotifications, bool retrieveAnnouncementsOnly);
        #endregion

        /// <summary>
        /// This method will get the next download no of days after which you should download the course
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
        /// To remove course from download queue once it's complete
        /// </summary>
        /// <param name="course"></param>
        /// <returns></returns>
        bool RemoveCourseEntryFromDownloadQueue(DownloadQueue course);
    }
}
