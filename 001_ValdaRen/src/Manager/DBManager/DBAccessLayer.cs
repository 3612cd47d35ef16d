using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.DBManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using Xamarin.Forms;

namespace ValdaRen.Manager.DBManager
{
    public sealed partial class DBAccessLayer
    {
        #region constant
        /// <summary>
        /// Prefix that HandleDBException puts in front of every error message, so messages from
        /// this class can be told apart in logs.
        /// </summary>
        internal const string LOG_TAG = "DBAccessLayer: ";
        #endregion

        #region Variables and properties

        /// <summary>
        /// One static lock shared by every writer in both halves of this partial class. A C# lock
        /// can be taken again by the thread that already holds it, so helpers that lock while their
        /// caller holds the lock do not block themselves, for example InsertUpdateCourseItemsList
        /// calling InsertAllCourseItems.
        /// </summary>
        private static readonly object collisionLock = new object();
        /// <summary>
        /// A Lazy&lt;T&gt; built from a factory runs it once, even when several threads read
        /// Instance at the same moment. If the constructor throws, Lazy keeps that exception and
        /// rethrows it on every later read, so a failed open is not retried through Instance.
        /// </summary>
        private static readonly Lazy<DBAccessLayer> DBLayer = new Lazy<DBAccessLayer>(() => new DBAccessLayer());

        public static DBAccessLayer Instance
        {
            get
            {
                // The first read here runs the private constructor, which opens the database,
                // creates the tables and applies any migration before the instance is handed out.
                return DBLayer.Value;
            }
        }

        /// <summary>
        /// The single connection every method uses. openDatabase assigns it and
        /// OpenDatabaseConnection assigns a fresh one. Since the field is public, callers can also
        /// run statements on it directly, outside collisionLock.
        /// </summary>
        public SQLiteConnection database;
        #endregion


        #region Constructor
        /// <summary>
        /// Private, so Instance is the only way to get an object and the open-create-migrate
        /// sequence runs once per process unless OpenDatabaseConnection is called.
        /// </summary>
        private DBAccessLayer()
        {
            //Intialize the Lobs Database here.
            IntializeDatabase();
        }
        #endregion
        #region Methods

        #region private methods used for database transactions
        /// <summary>
        /// Never returns normally: it always throws, so code after a call to it in a catch block
        /// runs only on success. The message becomes LOG_TAG + message + ": " + ex.Message, plus
        /// the stack trace when there is one, e.g. "DBAccessLayer: Error reading Quiz:
        /// &lt;text&gt;\nStackTrace: ...". The new error's inner exception is ex.InnerException, so
        /// ex itself survives only as text. A helper that already called this and fails inside
        /// another method's try block is wrapped again by the outer catch, one prefix per level.
        /// </summary>
        private void HandleDBException(string message, Exception ex)
        {
            message = LOG_TAG + message + ": " + ex.Message + "\n";
            // An exception that was created but never thrown has no stack trace. That is the case
            // for the new Exception() passed by the "Missing ... Id" checks, so only the message
            // line is written then.
            if (ex.StackTrace != null)
            {
                message += "StackTrace: " + ex.StackTrace + "\n";
            }
            throw new DBManagerError(message, ex.InnerException);
        }

        /// <summary>
        /// Intializes the database, called only if this is the first time database is being created.
        /// </summary>
        private void IntializeDatabase()
        {
            // openDatabase already turns its own failures into DBManagerError; this catch wraps
            // that error once more, with "Error Intializing Database" in front.
            try
            {
                openDatabase();
            }
            catch (Exception ex)
            {
                HandleDBException("Error Intializing Database", ex);
            }
        }

        /// <summary>
        /// Opens the database
        /// </summary>
        /// <returns>The database connection object</returns>
        private SQLiteConnection OpenDBConnection()
        {
            SQLiteConnection connection = null;
            try
            {
                // DependencyService returns the ISQLite implementation registered by the platform
                // project, which decides the database file and how it is opened. A failure in the
                // lookup or in GetConnection is reported as "Error opening Database".
                connection = DependencyService.Get<ISQLite>().GetConnection();
            }
            catch(Exception ex)
            {
                HandleDBException("Error opening Database", ex);
            }
            // Because HandleDBException throws, null comes back here only if the platform's
            // GetConnection itself returns null.
            return connection;
        }

        /// <summary>
        /// Creates all the tables used for the POC
        /// </summary>
        /// <param name="conn">Database connection object.</param>
        private void CreateMECTables(SQLiteConnection conn)
        {
            try
            {
                // All tables are created inside one transaction, so on a first start they appear
                // together. With sqlite-net, CreateTable on a table that already exists only adds
                // the columns the model has gained and keeps the rows. That is why this can run on
                // every open, and why dropping, renaming or retyping a column needs its own step
                // in onUpgrade.
                conn.BeginTransaction();
                conn.CreateTable(typeof(Category), CreateFlags.None);
                conn.CreateTable<Course>();
                conn.CreateTable<CategoryCourse>();
                conn.CreateTable<CourseItem>();
                conn.CreateTable<Lesson>();
                conn.CreateTable<Quiz>();
                conn.CreateTable<Question>();
                conn.CreateTable<Job>();
                conn.CreateTable<JobCourse>();
                conn.CreateTable<SecondaryContent>();
                conn.CreateTable<ForumComment>();
                conn.CreateTable<Reply>();
                conn.CreateTable<AnalyticsEventKeyTracker>();
                conn.CreateTable<Notification>();
                conn.CreateTable<UserProfileModel>();
                conn.CreateTable<DownloadQueue>();
                // The tables exist from here on, before CheckNotifyDatabaseUpgrade runs, so every
                // migration step works against tables already shaped like the current models.
                conn.Commit();
            }
            catch (Exception ex)
            {
                HandleDBException("Error creating database tables", ex);
            }
        }

        /// <summary>
        /// Closes the database.
        /// </summary>
        public void CloseDatabaseConnection()
        {
            try
            {
                // Later calls on database fail until OpenDatabaseConnection assigns a new
                // connection. If no connection was ever opened, database is null and the resulting
                // error goes through HandleDBException.
                database.Close();
            }
            catch (Exception ex)
            {
                HandleDBException("Error creating database tables", ex);
            }
        }

        /// <summary>
        /// Opens the database.
        /// </summary>
        public void OpenDatabaseConnection()
        {
            // Runs the whole open path again: a new connection is stored in database, CreateTable
            // runs for every model, and the version check follows. On a database already at
            // DATABASE_VERSION that check finds nothing to migrate.
            IntializeDatabase();
        }

        /// <summary>
        /// Code for upgrading the database from one version to another
        /// </summary>
        /// <param name="db"></param>
        /// <param name="oldVersion"></param>
        /// <param name="newVersion"></param>
        private void onUpgrade(SQLiteConnection db, int oldVersion, int newVersion)
        {
            // Every step from oldVersion + 1 up to newVersion runs in order, so a device that
            // skipped releases still gets each change in between. For oldVersion 5 and newVersion
            // 9, i takes 6, 7, 8 and 9, running UpdateLogin, the category and profile moves, the
            // profile v2 move and the assessment move. A version with no case, such as 3, passes
            // without change.
            for (int i = oldVersion + 1; i <= newVersion; i++)
            {
                switch (i)
                {
                    case 2:
                        {
                            UpdateJobTable(db);
                            break;
                        }
                    // Step 4 rebuilds the course content tables from the old lesson and quiz
                    // layout; the later steps that read CourseItem, Lesson, Quiz or Question work
                    // on the tables it produced.
                    case 4:
                        {
                            HandleDBMigrationChanges(db);
                            break;
                        }

                    case 5:
                        {
                            UpdateForumTable(db);
                            break;
                        }
                    case 6:
                        {
                            UpdateLogin(db);
                            break;
                        }
                    // Both handlers read a table and then drop it, so each one reads before its
                    // own drop; the category move runs first.
                    case 7:
                        {
                            HandleDBChangesForCategoryCourses(db);
                            HandleDBChangesForUserProfile(db);
                            break;
                        }
                    // Reads ProfileElement, which step 7 creates and fills, so this step depends
                    // on step 7 having run in this loop or in an earlier upgrade.
                    case 8:
                        {
                            HandleDBChangesForUserProfileV2(db);
                            break;
                        }
                    // Rebuilds the Question table from its own stored rows; see
                    // HandleDBChangesForCourseAssessments.
                    case 9:
                        {
                            HandleDBChangesForCourseAssessments(db);
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Updates the login data from v1.2
        /// </summary>
        /// <param name="db"></param>
        private void UpdateLogin(SQLiteConnection db)
        {
            // No table changes in this step: it only removes the stored user token through
            // AccountStoreHelper, and the connection argument is not used.
            var helper = AccountStoreHelper.GetAccountStoreHelper();
            helper.RemoveUserTokenFromAccount();
        }
        /// <summary>
        /// Drops the comments and reply tables and creates new tables
        /// </summary>
        /// <param name="db"></param>
        private void UpdateForumTable(SQLiteConnection db)
        {
            try
            {
                // Dropping and recreating discards every stored comment and reply; both tables
                // come back empty with the current columns.
                database.DropTable<ForumComment>();
                database.DropTable<Reply>();
                //Create tables here.
                database.CreateTable<ForumComment>();
                database.CreateTable<Reply>();
            }
            catch (Exception ex)
            {
                HandleDBException("Error updating Forum Comment and Reply Tables", ex);
            }
        }

        /// <summary>
        /// Updates the job table
        /// </summary>
        /// <param name="db"></param>
        private void UpdateJobTable(SQLiteConnection db)
        {
            // Dropping Job discards every stored job, including the ApplyStatus values that
            // insertCourseJobs keeps only on the device; the table is recreated empty with the
            // current columns.
            try
            {
                //Account for the table changes and update
                database.DropTable<Job>();
                //Create tables here.
                database.CreateTable<Job>();
            }
            catch (Exception ex)
            {
                HandleDBException("Error updating Job Table", ex);
            }
        }

        /// <summary>
        /// Gets the local primary key of the quiz that belongs to the given server quiz id.
        /// </summary>
        /// <param name="quizServerId"></param>
        /// <returns>The local quiz id, -1 if not found.</returns>
        private int GetLocalQuizId(int quizServerId)
        {
            // Maps a server quiz Id to the local Quiz key in two lookups. First it finds the
            // CourseItem of type Quiz whose Id is quizServerId. Then it finds the Quiz whose
            // CourseItemId is that item's _courseItemid. Example: server quiz 17 → item with
            // _courseItemid 4 → quiz with CourseItemId 4 and _id 9 → returns 9.
            int localQuizId = -1;
            try
            {
                // If several quiz items share this Id, the first one SQLite returns is used.
                CourseItem courseItem = database.Table<CourseItem>().Where(ci => ci.ItemType == (int)EnumHelper.CourseItemType.Quiz && ci.Id == quizServerId).FirstOrDefault();
                if (courseItem != null)
                {
                    Quiz quiz = database.Table<Quiz>().Where(q => q.CourseItemId == courseItem._courseItemid).FirstOrDefault();
                    if (quiz != null)
                    {
                        localQuizId = quiz._id;
                    }
                    else
                    {
                        // Both missing-row cases throw and the catch below wraps them again, so
                        // the caller gets a DBManagerError when either row is absent.
                        throw new DBManagerError(AppResource.DatabaseOperationFailure, new Exception(AppResource.DatabaseOperationFailure));
                    }
                }
                else
                {
                    throw new DBManagerError(AppResource.DatabaseOperationFailure, new Exception(AppResource.DatabaseOperationFailure));
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error getting local quiz id from server quiz id", ex);
            }
            return localQuizId;
        }

        /// <summary>
        /// This method encapsulates the logic for updating the UserAnswer field 
        /// in the database; this field specifies the user answer to a course assessment question
        /// </summary>
        /// <param name="quizId"></param>
        /// <param name="submitAnswers"></param>
        public void UpdateUserAnswer(int quizId, List<SubmitAnswer> submitAnswers)
        {
            try
            {
                // The local key is resolved once, before the loop. The lookup throws if the quiz
                // is not stored, so no answer is written for an unknown quiz.
                int quizLocalId = GetLocalQuizId(quizId);

                // An empty list writes nothing. A null list fails on the foreach and is reported
                // as "Error updating Question table".
                foreach (SubmitAnswer answer in submitAnswers)
                {
                    // Matching on both the question's server Id and the local quiz key keeps an
                    // answer off a question with the same Id in another quiz. Each statement runs
                    // on its own, without collisionLock or a transaction, so a failure part way
                    // keeps the answers already written.
                    string query = "UPDATE Question SET UserAnswer = ?  WHERE Question.Id == ? AND Question.QuizId == ?;";
                    // Query<Question> serves only to execute the UPDATE; the empty result list is
                    // discarded.
                    database.Query<Question>(query, new object[] { answer.Answer, answer.QuestionId, quizLocalId });
                }
            }
            catch (Exception ex)
            {

                HandleDBException("Error updating Question table", ex);
            }
        }

        /// <summary>
        /// Stores the answers and then marks the quiz item with the given completion and sync state
        /// SyncState.NotSynced, which the later sync reads back through GetAllNotSyncedCourseItems.
        /// </summary>
        public void SaveUserQuizAttempt(int quizId, List<SubmitAnswer> submitAnswers, double completionPercentage)
        {
            try
            {
                // Answers are written first; if that throws, the completion status stays as it
                // was. The item is then marked NotSynced through UpdateCourseModuleStatus, which
                // only raises the stored percentage and never lowers it.
                UpdateUserAnswer(quizId, submitAnswers);
                UpdateCourseModuleStatus(quizId, completionPercentage, (int)EnumHelper.SyncState.NotSynced, EnumHelper.CourseItemType.Quiz);
            }
            catch (Exception ex)
            {
                HandleDBException("Error SaveUserQuizAttempt", ex);
            }
        }

        /// <summary>
        /// Method drops the old tables and recreates the new tables scheme. 
        /// </summary>
        /// <param name="db"></param>
        private void CheckNotifyDatabaseUpgrade(SQLiteConnection db)
        {
            // The version check, every migration step and the version bump run inside one
            // transaction. The steps' own inserts commit it as they go, so the new user_version is
            // written last: a failed migration leaves the old version, and the migration runs again.
            try
            {
                database.BeginTransaction();
                // SQLite keeps user_version in the file header and reports 0 for a file that never
                // set it. That is the value right after CreateMECTables made a new database.
                int dbVersion = db.CreateCommand("PRAGMA user_version").ExecuteScalar<int>();
                // A fresh file (version 0) skips migration, because its tables were just created
                // in the current shape. Example: version 0 → no steps, version written; version 5
                // → steps 6 up to DATABASE_VERSION, then version written. A file already at or
                // above DATABASE_VERSION is left alone.
                if (dbVersion > 0 && dbVersion < DatabaseConstants.DATABASE_VERSION)
                {
                    onUpgrade(db, dbVersion, DatabaseConstants.DATABASE_VERSION);
                }
                if (dbVersion < DatabaseConstants.DATABASE_VERSION) // The latest version of the app expects a dbVersion of DATABASE_VERSION, if not migrate changes.
                {
                    // DATABASE_VERSION is the schema version this code targets. Raising it needs a
                    // matching case in onUpgrade for every step in between.
                    var pragmaStatement = string.Format("PRAGMA user_version={0}", DatabaseConstants.DATABASE_VERSION);
                    db.CreateCommand(pragmaStatement).ExecuteNonQuery();
                }
                // Commits whatever the steps' own commits left open, including the new
                // user_version; it is reached only when every step succeeded.
                database.Commit();
            }
            catch (System.Exception ex)
            {
                HandleDBException("Error execute PRAGMA", ex);
            }
        }
        #endregion

        #region GET Operations

        /// <summary>
        /// Opens the database, Creates tables and 
        /// upgrade the database depending on old db version.
        /// </summary>
        private void openDatabase()
        {
            try
            {
                // The order is fixed. The connection must exist before tables are created, and the
                // tables must exist before the migration steps read and rebuild them.
                database = OpenDBConnection();
                CreateMECTables(database);
                //Upgrades the database.
                CheckNotifyDatabaseUpgrade(database);
            }
            catch (Exception ex)
            {
                HandleDBException("Error open database", ex);
            }
        }

        #endregion

        #region Insert - Update - Delete Operations

        /// <summary>
        /// This method provides a template for inserting into database.
        /// If the table name is not matching any of the table names 
        /// then this function will throw LocalDBError do catch the exception
        /// and log in manage layer.
        /// </summary>
        /// <param name="tableName">table-name</param>
        /// <param name="dbObject">the db object</param>
        public int insert(string tableName, object dbObject)
        {
            // -1 comes back for a null object and for a tableName that matches no case, since the
            // switch has no default; nothing is written then.
            int numberOfRows = -1;
            if (dbObject == null)
            {
                return numberOfRows;
            }
            try
            {
                // tableName is compared exactly and case-sensitively with the case labels.
                lock (collisionLock)
                {
                    switch (tableName)
                    {
                        case "Course":
                            {
                                // The object must be of the type that tableName names. Any other
                                // type fails this cast and is reported as "Error insert into
                                // Course table".
                                var course = (Course)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    // Upsert keyed by server Id: exactly one stored row means
                                    // update, any other count means insert. Update finds its row
                                    // by the primary key _id, so in the update branch the incoming
                                    // object must already carry the stored _id. With _id 0 it
                                    // matches no row and numberOfRows comes back 0.
                                    var CourseList = GetCourseDataById(course.Id);
                                    if (CourseList.Count == 1)
                                    {
                                        numberOfRows = database.Update(course);
                                    }
                                    else
                                    {
                                        numberOfRows = database.Insert(course);
                                    }
                                });
                                // With sqlite-net, RunInTransaction already commits when it is the
                                // outermost transaction, and Commit then finds nothing open. When
                                // a caller already holds a transaction, as during a migration,
                                // RunInTransaction runs as a savepoint and this Commit ends the
                                // caller's transaction as well.
                                database.Commit();
                            }
                            break;
                        case "Question":
                            {
                                // There is no lookup by Id here, so every call adds a new row.
                                var question = (Question)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    numberOfRows = database.Insert(question);
                                });
                                database.Commit();
                            }
                            break;
                        // The same upsert by server Id as for Course, with the same need for the
                        // stored _id in the update branch.
                        case "Category":
                            {
                                var organization = (Category)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    var organizationList = GetCategoryDataById(organization.Id);
                                    if (organizationList.Count == 1)
                                    {
                                        numberOfRows = database.Update(organization);
                                    }
                                    else
                                    {
                                        numberOfRows = database.Insert(organization);
                                    }
                                });
                                database.Commit();
                            }
                            break;
                        case "CategoryCourse":
                            {
                                // Plain insert of a join row, with no check for an existing link.
                                var OrgCourse = (CategoryCourse)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    numberOfRows = database.Insert(OrgCourse);
                                });
                                database.Commit();
                            }
                            break;
                        case "UserProfileModel":
                            {
                                var profileObjects = (UserProfileModel)dbObject;
                                database.RunInTransaction(() => {
                                    // InsertOrReplace replaces any row with the same primary key,
                                    // so repeated saves of one profile keep a single row. Its row
                                    // count is not stored in numberOfRows, so this case returns -1
                                    // even on success.
                                    database.InsertOrReplace(profileObjects);
                                });
                                database.Commit();
                            }
                            break;

                        case "Notification":
                            {
                                var notification = (Notification)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    // A stored row matches either by local _id or by server
                                    // NotificationId. When the two keys match different rows, the
                                    // first one returned is used.
                                    var notificationList = GetNotificationByPrimaryKeyOrServerKey(notification._id, notification.NotificationId);
                                    if (notificationList != null && notificationList.Count > 0)
                                    {
                                        Notification dbNotification =  notificationList.FirstOrDefault();
                                        // When the comparator ranks the stored status above the
                                        // incoming one (result > 0), the stored status is written
                                        // back. A copy from the server therefore cannot move a
                                        // notification back in the comparator's order.
                                        if(UtilityHelper.NotificationStatusComparator((EnumHelper.NotificationStatus)dbNotification.Status, (EnumHelper.NotificationStatus)notification.Status) > 0)
                                        {
                                            notification.Status = dbNotification.Status;
                                        }
                                        // Copying the stored _id makes Update hit the row that was
                                        // found, even when the incoming object arrived without a
                                        // local key.
                                        notification._id = dbNotification._id;
                                        numberOfRows = database.Update(notification);
                                    }
                                    else
                                    {
                                        // No stored row under either key, so the notification is
                                        // added as new.
                                        numberOfRows = database.Insert(notification);
                                    }
                                });
                                database.Commit();
                            }
                            break;
                        case "DownloadQueue":
                            {
                                var downloadQueueObject = (DownloadQueue)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    // As in the profile case: replaced by primary key, and the
                                    // method returns -1 for this table.
                                    database.InsertOrReplace(downloadQueueObject);
                                });
                                database.Commit();
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error insert into " + tableName + " table", ex);
            }
            return numberOfRows;
        }

        /// <summary>
        /// This method provides a template for deleting into database.
        /// If the table name is not matching any of the table names 
        /// then this function will throw LocalDBError do catch the exception.
        /// </summary>
        /// <param name="tableName">table-name</param>
        /// <param name="dbObject">the db object</param>
        public void delete(string tableName, object dbObject)
        {
            // Each list case expects a List of that model and deletes every row by primary key
            // inside one transaction; if one delete throws, RunInTransaction rolls back the
            // deletes already made in that batch. UserProfileModel and DownloadQueue take a single
            // object instead. An unknown tableName deletes nothing and raises no error.
            try
            {
                lock (collisionLock)
                {
                    switch (tableName)
                    {
                        case "Course":
                            {
                                // A null or differently typed dbObject fails here or in the
                                // foreach. The error is reported as "Error delete into Course
                                // table".
                                var courseList = (List<Course>)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    foreach (var course in courseList)
                                    {
                                        // Delete matches by primary key. A row that is already
                                        // gone raises no error; the call just changes nothing.
                                        database.Delete(course);
                                    }
                                });
                                database.Commit();
                            }
                            break;
                        case "Lesson":
                            {
                                var lessonList = (List<Lesson>)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    foreach (var lesson in lessonList)
                                    {
                                        database.Delete(lesson);
                                    }
                                });
                                database.Commit();
                            }
                            break;
                        case "Quiz":
                            {
                                var quizList = (List<Quiz>)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    foreach (var quiz in quizList)
                                    {
                                        database.Delete(quiz);
                                    }
                                });
                                database.Commit();
                            }
                            break;
                        case "Question":
                            {
                                var questionList = (List<Question>)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    foreach (var question in questionList)
                                    {
                                        database.Delete(question);
                                    }
                                });
                                database.Commit();
                            }
                            break;
                        case "Job":
                            {
                                var jobList = (List<Job>)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    foreach (var job in jobList)
                                    {
                                        database.Delete(job);
                                    }
                                });
                                database.Commit();
                            }
                            break;
                        case "AnalyticsEventKeyTracker":
                            {
                                var pageViewEventList = (List<AnalyticsEventKeyTracker>)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    foreach (var pageEvent in pageViewEventList)
                                    {
                                        database.Delete(pageEvent);
                                    }
                                });
                                database.Commit();
                            }
                            break;
                        case "UserProfileModel":
                            {
                                // A single object, not a list, for this table and for
                                // DownloadQueue below.
                                var profileModel = (UserProfileModel)dbObject;
                                database.RunInTransaction(() => {
                                    database.Delete(profileModel);
                                });
                                database.Commit();

                            }
                            break;
                        case "DownloadQueue":
                            {
                                var downloadQueueModel = (DownloadQueue)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    database.Delete(downloadQueueModel);
                                });
                                database.Commit();
                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error delete into " + tableName + " table", ex);
            }
        }

        /// <summary>
        /// This method provides a template for updating into database.
        /// </summary>
        /// <param name="tableName">table-name</param>
        /// <param name="dbObject">the db object</param>
        public void update(string tableName, object dbObject)
        {
            // Only Job and Course lists are handled; other names change nothing. Each Update
            // writes every mapped column of the row whose _id matches, so each object must carry
            // its stored _id.
            try
            {
                lock (collisionLock)
                {
                    switch (tableName)
                    {
                        case "Job":
                            {
                                var jobList = (List<Job>)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    foreach (var job in jobList)
                                    {
                                        database.Update(job);
                                    }
                                });
                                database.Commit();
                            }
                            break;
                        case "Course":
                            {
                                var courseList = (List<Course>)dbObject;
                                database.RunInTransaction(() =>
                                {
                                    foreach (var course in courseList)
                                    {
                                        database.Update(course);
                                    }
                                });
                                database.Commit();
                            }
                            break;

                    }
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error update into " + tableName + " table", ex);
            }
        }

        #endregion
        #endregion

        #region Database Migration Operations

        #region UserProfile Migration
        /// <summary>
        /// Migration step 7. Turns the single row of the old UserProfile table into key/value rows
        /// in ProfileElement, then drops UserProfile. The table is read through raw SQL into the
        /// private UserProfileTemp type, whose properties mirror the old columns.
        /// </summary>
        public void HandleDBChangesForUserProfile(SQLiteConnection db)
        {
            List<UserProfileTemp> UserList;
            UserProfileTemp currentUser = new UserProfileTemp();
            try
            {
                UserList = null;
                currentUser = new UserProfileTemp();
                database.RunInTransaction(() =>
                {
                    // ProfileElement is created first, so it exists even when there is no user to
                    // migrate; step 8 reads it later.
                    database.CreateTable<ProfileElement>();
                    // Getting the existing UserModel data
                    string query = "SELECT * FROM UserProfile";
                    // If no UserProfile table exists, this SELECT fails and the whole step is
                    // reported as an error, so the stored version is not raised.
                    var collections = database.Query<UserProfileTemp>(query);
                    UserList = collections.ToList();
                    // Only the first row is migrated. With no rows, currentUser is null and only
                    // the drop below runs.
                    currentUser = UserList.FirstOrDefault();
                    int displayOrder = 1;
                    // Check if the user exists, if the user doesnt do not attempt the migration
                    if (currentUser != null)
                    {

                        // Create a list of POProfileFields
                        List<ProfileElement> profiles = new List<ProfileElement>();
                        Dictionary<string, string> userProps = new Dictionary<string, string>();
                        // Every public property of UserProfileTemp becomes one entry, and null
                        // values are stored as empty strings. There are seven properties and
                        // IsComplete is skipped below, so six ProfileElement rows are written,
                        // numbered 1 to 6 in the order GetProperties returns them.
                        foreach (var v in currentUser.GetType().GetProperties())
                        {
                            string propName = v.Name;
                            object propValue = v.GetValue(currentUser, null);
                            string valueString = propValue == null ? string.Empty : propValue.ToString();
                            userProps.Add(propName, valueString);
                        }
                        foreach (var key in userProps.Keys)
                        {
                            // nameof gives the plain property name "IsComplete", the same form as
                            // the dictionary keys taken from PropertyInfo.Name.
                            if (key != nameof(currentUser.IsComplete))
                            {
                                // Only the UniqueId entry is marked not editable. Every entry gets
                                // MappingId -1 here, and DisplayOrder grows by one per entry kept.
                                var profileElement = new ProfileElement
                                {
                                    Key = key,
                                    Value = userProps[key],
                                    Editable = !(key == nameof(currentUser.UniqueId)),
                                    MappingId = -1,
                                    DisplayOrder = displayOrder++
                                };

                                profiles.Add(profileElement);
                            }
                        }

                        foreach (var p in profiles)
                        {
                            // Migrate the User profile
                            database.Insert(p);
                        }

                    }

                    // Drop the previous table
                    string queryDrop = "DROP TABLE UserProfile";
                    // The old table is dropped whether or not a user was found; Query serves only
                    // to execute the DROP.
                    database.Query<UserProfileTemp>(queryDrop);
                });

                // The profile-completion flag in Settings is cleared only after this commit; if
                // any earlier statement threw, the flag keeps its value.
                database.Commit();
                // Reset the profile completion flag.
                Settings.IsProfileCompleted = false;
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetUserDetailsFromDB database", ex);
            }
        }

        /// <summary>
        /// Gets the UserProfileObjects from the Database
        /// </summary>
        /// <returns></returns>
        public List<UserProfileItem> GetUserDetailsFromDB()
        {
            List<UserProfileItem> UserList = new List<UserProfileItem>();
            try
            {
                // Only the first UserProfileModel row is read; its ProfileFieldsJson holds the
                // whole field list as JSON.
                var profileModel = database.Table<UserProfileModel>().FirstOrDefault();
                // No row, or blank JSON, gives an empty list, not null. JSON that does not parse
                // as a list of UserProfileItem throws and is reported as "Error
                // GetUserDetailsFromDB database".
                if(profileModel != null && !string.IsNullOrWhiteSpace(profileModel.ProfileFieldsJson))
                {
                    UserList.AddRange(JsonConvert.DeserializeObject<List<UserProfileItem>>(profileModel.ProfileFieldsJson));
                }
               
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetUserDetailsFromDB database", ex);
            }
            return UserList;
        }
        #endregion

        #region Migration helpers
        private List<Course> GetCoursesFromAllOrganizations()
        {
            List<Course> CourseList = null;
            string queryString = "SELECT * FROM Course";
            try
            {
                // Every Course row, whatever category it belongs to; the public wrapper below
                // returns this list.
                CourseList = database.Query<Course>(queryString).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetCoursesFromAllOrganizations database", ex);
            }
            return CourseList;
        }
        #endregion

        #region LocalDataStore operations

        #region GET Operations

        public List<Lesson> GetLessonsByCourse(int CourseValue)
        {
            // Only the listed Lesson columns are read; any other property of the returned lessons
            // keeps its default value. The join goes from Lesson.CourseId to the course's local
            // _id, while the filter uses the course's server Id.
            string fields = "lesson._id,lesson.Id,lesson.ThumbUrl,lesson.Name,lesson.LessonContentUrl,lesson.LessonDownloadUrl,lesson.isCompleted,lesson.isLocal,lesson.LocalPath,lesson.BytesReceived,lesson.TotalBytesToReceive,lesson.ProgressPercentage,lesson.LessonSizeOnDisk,lesson.isExam,lesson.ServerCourseId,lesson.VideoTextTracks,lesson.TextTracksLocal";
            string queryString = "SELECT " + fields + " FROM Lesson lesson INNER JOIN Course course ON lesson.CourseId = course._id WHERE course.Id = ?";
            // There is no try block here, so a SQLite error reaches the caller as it is, not as
            // DBManagerError.
            return database.Query<Lesson>(queryString, CourseValue).ToList();
        }

        public List<SecondaryContent> GetSecondaryContentOfLesson(int lessonId)
        {
            // lessonId is compared with SecondaryContent.lessonId as stored; errors here are not
            // wrapped either.
            string queryString = "SELECT * FROM SecondaryContent secondaryContent WHERE secondaryContent.lessonId = ?";
            return database.Query<SecondaryContent>(queryString, lessonId).ToList();
        }

        #endregion
        #region Category-Course CRUD operations

        private List<Category> GetCategoryDataById(int Id)
		{
			List<Category> organizationList = null;
			try
			{
				// Returns every row with this server Id. Callers treat a count of exactly one as
				// stored and any other count as not stored.
				organizationList = database.Table<Category>().Where(v => v.Id == Id).ToList();
			}
			catch (Exception ex)
			{
				HandleDBException("Error GetCategoryDataById database",ex);
			}
			return organizationList;
		}

        public List<Course> GetAllNotSyncedCourses()
        {
            List<Course> CourseList = null;
            // A course is pending while its EntitiesSyncCounter is above
            // StringConstants.ResetCourseCounter. UpdateCourseEntitiesSyncCounter raises the
            // counter when an item leaves the synced state, and ResetCourseEntitiesSyncCounter
            // lowers it, to no less than 0, after ClearSyncState.
            string queryString = "SELECT * FROM Course where EntitiesSyncCounter > ? ";
            try
            {
                CourseList = database.Query<Course>(queryString, StringConstants.ResetCourseCounter);
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetNotSyncedCourses database", ex);
            }
            return CourseList;
        }

        private List<CourseItem> GetAllNotSyncedCourseItems(Course course)
        {
            List<CourseItem> CourseItemList = null;
            try
            {
                // GetCourseContent loads every item of the course with its lesson or quiz data;
                // only the items still marked NotSynced are kept.
                CourseItemList = GetCourseContent(course).CourseItems;
                // ?. keeps a null CourseItems as null instead of failing, and the public overload
                // below skips null results.
                CourseItemList = CourseItemList?.Where(c => c.SyncStateEnum == (int)EnumHelper.SyncState.NotSynced).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllNotSyncedCourseItems database", ex);
            }
            return CourseItemList;
        }

        /// <summary>
        /// For each quiz item the key is the item's server Id and the value is the stored answers
        /// of its questions. Every item must be a stored quiz: GetLocalQuizId throws for anything
        /// else, which fails the whole call. Two items with the same Id make Dictionary.Add throw,
        /// which is reported the same way.
        /// </summary>
        public Dictionary<int, List<SubmitAnswer>> GetAllNotSyncedCourseQuiz(List<CourseItem> courseItems)
        {
            Dictionary<int, List<SubmitAnswer>> courseItemQuiz = new Dictionary<int, List<SubmitAnswer>>();
            try
            {
                foreach (var courseItem in courseItems)
                {
                    int localQuizId = GetLocalQuizId(courseItem.Id);

                    List<SubmitAnswer> QuizQuestionList = null;
                    // The aliases rename UserAnswer and Id to Answer and QuestionId, the property
                    // names sqlite-net maps onto SubmitAnswer.
                    string queryString = "SELECT UserAnswer As Answer, Id As QuestionId FROM Question where QuizId == ? ";
                    QuizQuestionList = database.Query<SubmitAnswer>(queryString, localQuizId);

                    courseItemQuiz.Add(courseItem.Id, QuizQuestionList);
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllNotSyncedCourseQuiz database", ex);
            }
            return courseItemQuiz;
        }

        /// <summary>
        /// Returns the pending items of every pending course, in course order. A failure on any
        /// course fails the whole call instead of returning a partial list.
        /// </summary>
        public List<CourseItem> GetAllNotSyncedCourseItems()
        {
            List<CourseItem> CourseItemList = new List<CourseItem>();
            try
            {
                List<Course> CoursesList = GetAllNotSyncedCourses();
                foreach (Course Course in CoursesList)
                {
                    List<CourseItem> courseItems = GetAllNotSyncedCourseItems(Course);
                    if (courseItems != null)
                        CourseItemList.AddRange(courseItems);
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllNotSyncedCourseItems database", ex);
            }
            return CourseItemList;
        }

        public List<Course> GetAllCoursesFromOrganizations()
        {
            List<Course> CourseList = null;
            try
            {
                // Errors from the private helper arrive already wrapped and are wrapped once more
                // here.
                CourseList = GetCoursesFromAllOrganizations();
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllCoursesFromOrganizations database", ex);
            }
            return CourseList;
        }

        public List<Lesson> GetAllDownloadedLesson()
        {
            List<Lesson> LessonList = null;
            // The table is named Lesson and the filter says lesson.isLocal. SQLite matches table
            // names without regard to case, so this reads the Lesson table. isLocal is compared
            // with the integer value of LessonStatus.Local.
            string queryString = "SELECT * FROM Lesson WHERE lesson.isLocal = ?";
            try
            {
                LessonList = database.Query<Lesson>(queryString, (int)EnumHelper.LessonStatus.Local);
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetCoursesFromAllOrganizations database", ex);
            }
            return LessonList;
        }
        public List<Course> GetCourseDataById(int Id)
        {
            List<Course> CourseList = null;
            try
            {
                // Id is the server identifier, as in the lookups GetLocalQuizId makes; _id, used
                // by GetCourseDataByPrimaryKey below, is the local auto-increment key.
                CourseList = database.Table<Course>().Where(v => v.Id == Id).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading courses", ex);
            }
            return CourseList;
        }
        public List<Course> GetCourseDataByPrimaryKey(int _courseId)
        {
            List<Course> CourseList = null;
            try
            {
                // Looks up by the local key, so at most one row comes back.
                CourseList = database.Table<Course>().Where(v => v._id == _courseId).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading courses", ex);
            }
            return CourseList;
        }

        public List<Lesson> GetLessonDataById(int Id)
        {
            List<Lesson> lessonList = null;
            try
            {
                // Lessons are found through GetCourseLessonDataById, which matches the CourseItem
                // of type Lesson whose Id is the argument. Id here is therefore the course item's
                // server Id, not a Lesson column.
                lessonList = GetCourseLessonDataById(Id);
                
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading courses", ex);
            }
            return lessonList;
        }

        public string GetLessonName(int lessonId)
        {
            string lessonName = string.Empty;
            try
            {
                // The name comes from the CourseItem's Title, not from the Lesson row; an unknown
                // Id gives an empty string.
                string queryString = "SELECT * FROM CourseItem ci WHERE ci.Id == ? AND ci.ItemType == ? ";
                CourseItem lesson = database.Query<CourseItem>(queryString, lessonId, (int)EnumHelper.CourseItemType.Lesson).FirstOrDefault();
                if(lesson != null)
                {
                    lessonName = lesson.Title;
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading lesson name", ex);
            }
            return lessonName;
        }

        public List<SecondaryContent> GetSecondaryDataByContentUrl(string contentUrl)
        {
            List<SecondaryContent> secondaryContentList = null;
            try
            {
                // Matches on the content URL alone, across every lesson.
                secondaryContentList = database.Table<SecondaryContent>().Where(v => v.contentUrl == contentUrl).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading secondary data of lesson", ex);
            }
            return secondaryContentList;
        }

        public List<Job> GetJobDataById(int Id)
        {
            List<Job> jobList = null;
            try
            {
                // Jobs by server Id; insertCourseJobs treats exactly one result as an existing
                // job.
                jobList = database.Table<Job>().Where(v => v.Id == Id).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading courses", ex);
            }
            return jobList;
        }

        #endregion
        #region POST Operations

        /// <summary>
        /// Service to inset course data.
        /// </summary>
        /// <param name="Course">courses Data to be inserted.</param>
        /// <param name="OrganizationValue">The OrganizationValue provided from constants class</param>
        public void insertCourseWithChildren(Course course, int OrganizationValue)
        {
            // This check sits outside the try block, so the "Missing Organization Id" error is
            // raised once, without the extra wrap the catch would add.
            if (OrganizationValue <= 0)
            {
                HandleDBException("Missing Organization Id", new Exception());
            }
            try
            {
                lock (collisionLock)
                {
                    Category organization = null;
                    List<Category> OrganizationList = GetCategoryDataById(OrganizationValue);
                    // The category must be stored exactly once under this server Id; with none or
                    // several, nothing is written and no error is raised. FindWithChildren reloads
                    // it by local key with its categoryCourses filled, and the plain row is used
                    // if that gives null.
                    if (OrganizationList.Count == 1)
                    {
                        Category tempOrganization = OrganizationList.ElementAt(0);
                        Category dbOrganization = database.FindWithChildren<Category>(tempOrganization._id);
                        if (dbOrganization == null)
                        {
                            organization = tempOrganization;
                        }
                        else
                        {
                            organization = dbOrganization;
                        }
                    }

                    if (organization != null)
                    {
                        database.RunInTransaction(() =>
                        {
                            // One new join object goes into the course's CategoryCourses, and the
                            // same object goes into the category's categoryCourses. After both
                            // writes, the course and the category are related through that single
                            // CategoryCourse.
                            CategoryCourse joins = new CategoryCourse();
                            course.CategoryCourses = new List<CategoryCourse>() { joins };
                            // The course is inserted as a new row; unlike the list overload, there
                            // is no lookup by server Id here.
                            database.InsertWithChildren(course);
                            
                            if (organization.categoryCourses == null)
                            {
                                // A category read without children can have a null list, so the
                                // list is created before the new link is added.
                                organization.categoryCourses = new List<CategoryCourse>();
                            }
                            organization.categoryCourses.Add(joins);
                            database.UpdateWithChildren(organization);
                          
                        });
                        database.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error insertCourseWithChildren database", ex);
            }

        }

        /// <summary>
        /// Inserts or updates the courses of the given category.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="categoryCoursesList"></param>
        public void InsertCategoryCoursesWithChildren(Category category, List<CategoryCourse> categoryCoursesList)
        {
            if (category == null)
            {
                // A null category fails before the try block. A null categoryCoursesList throws in
                // the foreach below and is wrapped as "Error insertCourseWithChildren database".
                HandleDBException("Missing Category", new Exception());
            }
            try
            {
                lock (collisionLock)
                {
                    // Parent lookup by server Id; when the category is not stored exactly once, no
                    // course is written and no error is raised. The lock is taken even when
                    // InsertAllCategories already holds it, which lock re-entry on the same thread
                    // allows.
                    var categoryParent = GetParentCategory(category.Id);
                    if (categoryParent != null)
                    {
                        foreach (var categoryCourse in categoryCoursesList)
                        {
                            InsertUpdateCategoryCourseData(categoryParent, categoryCourse);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error insertCourseWithChildren database", ex);
            }
        }

        private void InsertUpdateCategoryCourseData(Category category, CategoryCourse categoryCourse)
        {
            // The course to write travels inside the join object, and its server Id decides
            // between the insert and update branches.
            Course categoryCourseDataToInsertUpdate = categoryCourse.Course;
            List<Course> existingCourseData = GetCourseDataById(categoryCourseDataToInsertUpdate.Id);

            //insert
            if (existingCourseData.Count == 0)
            {
                // New course: this join becomes its only link. After the insert, the same join is
                // added to the category, so both sides point at it.
                categoryCourseDataToInsertUpdate.CategoryCourses = new List<CategoryCourse>() { categoryCourse };
                database.InsertWithChildren(categoryCourseDataToInsertUpdate);

                //Update category with new courses
                if (category.categoryCourses == null)
                {
                    category.categoryCourses = new List<CategoryCourse>();
                }
                category.categoryCourses.Add(categoryCourse);

                database.UpdateWithChildren(category);
            }
            //update
            else
            {
                Course categoryCourseExistingData = existingCourseData.ElementAt(0);
                // Existing course: FindWithChildren loads its stored links and items so they can
                // be carried onto the incoming object.
                Course dbCourse = database.FindWithChildren<Course>(categoryCourseExistingData._id);
                    
                if(dbCourse == null)
                {
                    // Without a loaded stored course, the incoming object takes only the stored
                    // key and starts with no links; the check below then adds one for this
                    // category.
                    categoryCourseDataToInsertUpdate._id = categoryCourseExistingData._id;
                    categoryCourseDataToInsertUpdate.CategoryCourses = new List<CategoryCourse>();
                }
                else
                {
                    // The stored link list and key are carried over, so UpdateWithChildren keeps
                    // the links the course already has instead of replacing them with the single
                    // incoming one.
                    categoryCourseDataToInsertUpdate.CategoryCourses = dbCourse.CategoryCourses;
                    categoryCourseDataToInsertUpdate._id = dbCourse._id;
                    // Stored course items are kept when there are any, since the incoming course
                    // may not carry them; with none stored, the incoming list is used.
                    if (dbCourse.CourseItemList != null && dbCourse.CourseItemList.Count > 0)
                    {
                        categoryCourseDataToInsertUpdate.CourseItemList = dbCourse.CourseItemList;
                    }
                }

                bool foundCategory = false;
                if (category.categoryCourses != null)
                {
                    foreach (var existingCategory in category.categoryCourses)
                    {
                               
                        // The category already lists this course when one of its links points at
                        // the course's local _id.
                        if (existingCategory.CourseId == categoryCourseDataToInsertUpdate._id)
                        {
                            foundCategory = true;
                            break;
                        }
                    }
                }
                //Even if the course already exists but if the association in the Category Course table doesn't exists
                //then add the Course to the category.
                if (!foundCategory)
                {
                    var newCategoryAssoc = new CategoryCourse();
                    // The join row is inserted first, so it has its own key before it is attached
                    // to the course and to the category.
                    database.Insert(newCategoryAssoc);
                    categoryCourseDataToInsertUpdate.CategoryCourses.Add(newCategoryAssoc);

                    database.UpdateWithChildren(categoryCourseDataToInsertUpdate);

                    //Update existing category with new courses only if that course is not associated with any category.
                    if (category.categoryCourses == null)
                    {
                        category.categoryCourses = new List<CategoryCourse>();
                    }
                    category.categoryCourses.Add(newCategoryAssoc);
                    database.UpdateWithChildren(category);
                     
                }
                else
                {
                    // The link already exists, so only the course's own columns and its current
                    // links are written.
                    database.UpdateWithChildren(categoryCourseDataToInsertUpdate);
                }
            }
        }
        /// <summary>
        /// The usual parent lookup: exactly one row with this server Id, reloaded with children
        /// when possible; otherwise null.
        /// </summary>
        private Category GetParentCategory(int categoryValue)
        {
            Category category = null;
            List<Category> parentCategoryList = GetCategoryDataById(categoryValue);
            //Check if the category is delted remotely.
            if (parentCategoryList.Count == 1)
            {
                Category tempCategory = parentCategoryList.ElementAt(0);
                Category dbOrganization = database.FindWithChildren<Category>(tempCategory._id);
                if (dbOrganization == null)
                {
                    category = tempCategory;
                }
                else
                {
                    category = dbOrganization;
                }
            }
            return category;
        }
        /// <summary>
        /// Inserts a list of courses
        /// </summary>
        /// <param name="ListCourses"></param>
        /// <param name="CategoryValue"></param>
        public void insertCourseWithChildren(List<Course> ListCourses, int CategoryValue)
        {
            // Checked before the try, so this error is raised without the catch's extra prefix.
            if (CategoryValue <= 0)
            {
                HandleDBException("Missing Organization Id", new Exception());
            }
            try
            {
                lock (collisionLock)
                {
                    Category organization = null;
                    List<Category> OrganizationList = GetCategoryDataById(CategoryValue);
                    if (OrganizationList.Count == 1)
                    {
                        Category tempOrganization = OrganizationList.ElementAt(0);
                        Category dbOrganization = database.FindWithChildren<Category>(tempOrganization._id);
                        if (dbOrganization == null)
                        {
                            organization = tempOrganization;
                        }
                        else
                        {
                            organization = dbOrganization;
                        }
                    }

                    if (organization != null)
                    {
                        // Each course gets its own transaction and Commit, so the courses written
                        // before a failing one stay stored.
                        foreach (var course in ListCourses)
                        {
                            // The stored copy is read outside the transaction lambda but under
                            // collisionLock, so no writer in this class that takes the lock
                            // changes it in between.
                            List<Course> CourseList = GetCourseDataById(course.Id);
                            database.RunInTransaction(() =>
                            {

                                // Not stored under its server Id: the course is inserted with one
                                // new link, the same way as in the single-course overload.
                                if (CourseList.Count == 0)
                                {
                                    course.CategoryCourses = new List<CategoryCourse>();
                                    CategoryCourse joins = new CategoryCourse();
                                    
                                    course.CategoryCourses.Add(joins);
                                    database.InsertWithChildren(course);
                                        
                                    if (organization.categoryCourses == null)
                                    {
                                        organization.categoryCourses = new List<CategoryCourse>();
                                    }
                                    organization.categoryCourses.Add(joins);
                                    database.UpdateWithChildren(organization);
                                    
                                }
                                else
                                {
                                    Course courseExistingData = CourseList.ElementAt(0);
                                    Course dbCourse = database.FindWithChildren<Course>(courseExistingData._id);
                                                                        
                                    if (dbCourse == null)
                                    {
                                        course.CategoryCourses = new List<CategoryCourse>();
                                    }
                                    else
                                    {
                                        // Keeping the stored links, key and non-empty item list
                                        // means UpdateWithChildren below rewrites the course
                                        // without dropping what it already had.
                                        course.CategoryCourses = dbCourse.CategoryCourses;
                                        course._id = dbCourse._id;
                                        if (dbCourse.CourseItemList != null && dbCourse.CourseItemList.Count > 0)
                                        {
                                            course.CourseItemList = dbCourse.CourseItemList;
                                        }                                        
                                    }

                                    bool foundCategory = false;
                                    if (organization.categoryCourses != null)
                                    {
                                        foreach (var existingCategory in organization.categoryCourses)
                                        {
                                            
                                            // A link to this category is found by the course's
                                            // local key; without one, a new join row is inserted
                                            // and added to both sides.
                                            if (existingCategory.CourseId == course._id)
                                            {
                                                foundCategory = true;
                                                break;
                                            }
                                        }
                                    }
                                    //Even if the course already exists but if the association in the Category Course table doesn't exists
                                    //then add the Course to the category.
                                    if (!foundCategory)
                                    {
                                        var newCategoryAssoc = new CategoryCourse();
                                        database.Insert(newCategoryAssoc);
                                        course.CategoryCourses.Add(newCategoryAssoc);   

                                        database.UpdateWithChildren(course);
                                        
                                        //Update existing category with new courses only if that course is not associated with any category.
                                        if (organization.categoryCourses == null)
                                        {
                                            organization.categoryCourses = new List<CategoryCourse>();
                                        }
                                        organization.categoryCourses.Add(newCategoryAssoc);
                                        database.UpdateWithChildren(organization);
                                        
                                    }
                                    else
                                    {
                                        database.UpdateWithChildren(course);
                                    }
                                }
                            });
                            database.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error insertCourseWithChildren database", ex);
            }

        }

        /// <summary>
        /// Checked before the try, so this error carries a single prefix.
        /// </summary>
        public void insertLessons(Lesson lesson, int CourseValue)
        {
            if (CourseValue <= 0)
            {
                HandleDBException("Missing Course Id", new Exception());
            }
            try
            {
                lock (collisionLock)
                {
                    Course course = null;
                    List<Course> courseList = GetCourseDataById(CourseValue);
                    // The course must be stored exactly once under CourseValue; otherwise the
                    // lesson is not written and no error is raised.
                    if (courseList.Count == 1)
                    {
                        Course tempCourseDao = courseList.ElementAt(0);
                        Course dbCourse = database.FindWithChildren<Course>(tempCourseDao._id);
                        if (dbCourse == null)
                        {
                            course = tempCourseDao;
                        }
                        else
                        {
                            course = dbCourse;
                        }
                    }
                    //Check if the Course is created.
                    if (course != null)
                    {
                        database.RunInTransaction(() =>
                        {
                            // The stored lesson is found through GetLessonDataById, which matches
                            // the lesson's CourseItem, so lesson.Id is read as the course item's
                            // server Id.
                            List<Lesson> lessonList = GetLessonDataById(lesson.Id);
                            int numberOfRows = 0;
                            if (lessonList.Count == 1)
                            {
                                // Update goes by primary key, so the stored _id and CourseId are
                                // copied onto the incoming lesson before it is written.
                                lesson._id = lessonList.First()._id;
                                lesson.CourseId = lessonList.First().CourseId;
                                numberOfRows = database.Update(lesson);
                            }
                            else
                            {
                                numberOfRows = database.Insert(lesson);
                            }
                            // The lesson is added to the course's CourseLessons, and the
                            // relationship saved with UpdateWithChildren, only when exactly one
                            // row was written.
                            if (numberOfRows == 1)
                            {
                                if (course.CourseLessons == null)
                                {
                                    course.CourseLessons = new List<Lesson>();
                                }
                                course.CourseLessons.Add(lesson);
                                database.UpdateWithChildren(course);
                            }
                        });
                        database.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error insertLessons database", ex);
            }
        }

        public void insertAllLessons(List<Lesson> lessonList, int CourseValue)
        {
            // A null list is not an error: nothing is written and secondary content is skipped.
            if (lessonList == null)
            {
                return;
            }
            if (CourseValue <= 0)
            {
                HandleDBException("Missing Course Id", new Exception());
            }

            try
            {
                lock (collisionLock)
                {
                    Course course = null;
                    List<Course> courseList = GetCourseDataById(CourseValue);
                    if (courseList.Count == 1)
                    {
                        Course tempCourseDao = courseList.ElementAt(0);
                        Course dbCourse = database.FindWithChildren<Course>(tempCourseDao._id);
                        if (dbCourse == null)
                        {
                            course = tempCourseDao;
                        }
                        else
                        {
                            course = dbCourse;
                        }
                    }
                    //Check if the Course is created.
                    if (course != null)
                    {
                        // One transaction and Commit per lesson, so a failure keeps the lessons
                        // before it.
                        foreach (var lesson in lessonList)
                        {
                            database.RunInTransaction(() =>
                            {
                                List<Lesson> dbLessonList = GetLessonDataById(lesson.Id);
                                int numberOfRows = 0;
                                if (dbLessonList.Count == 1)
                                {
                                    // Only when the stored and incoming lessons differ are the
                                    // stored keys, and possibly the download fields, copied onto
                                    // the incoming object.
                                    if (!dbLessonList.First().Compare(lesson))
                                    {
                                        lesson._id = dbLessonList.First()._id;
                                        lesson.CourseId = dbLessonList.First().CourseId;

                                        //Keep the downloaded values unless the server url changes.
                                        if (lesson.LessonDownloadUrl == dbLessonList.First().LessonDownloadUrl)
                                        {
                                            
                                            // The download state survives only while the download
                                            // URL is unchanged. Example: a stored lesson with
                                            // isLocal Local and a LocalPath, and the same URL
                                            // incoming, keeps both. A new URL leaves the incoming
                                            // values in place, so the stored path and text tracks
                                            // are not carried over.
                                            lesson.isLocal = dbLessonList.First().isLocal;
                                            lesson.LocalPath = dbLessonList.First().LocalPath;
                                            lesson.TextTracksLocal = dbLessonList.First().TextTracksLocal;
                                        }
                                        
                                    }
                                    // Both outcomes of Compare end in this Update, keyed by the
                                    // lesson's _id.
                                    numberOfRows = database.Update(lesson);
                                }
                                else
                                {
                                    numberOfRows = database.Insert(lesson);
                                }

                                // The lesson is linked to the course only when exactly one row was
                                // written.
                                if (numberOfRows == 1)
                                {
                                    if (course.CourseLessons == null)
                                    {
                                        course.CourseLessons = new List<Lesson>();
                                    }
                                    //Insert or Update the lessons to the list
                                    course.CourseLessons.Add(lesson);
                                    database.UpdateWithChildren(course);
                                }
                            });
                            database.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error insertAllLessons database", ex);
            }


            // Secondary content is written after the lessons, outside collisionLock; each call
            // takes the lock itself. This part runs only when the lesson pass did not throw, since
            // HandleDBException above always throws.
            try
            {
                foreach (var lesson in lessonList)
                {
                    // lesson.Id is passed as the parent key, and insertSecondaryContentList
                    // resolves it through the lesson's CourseItem.
                    insertSecondaryContentList(lesson.secondaryContent, lesson.Id);
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error insertAllLessons database", ex);
            }
        }

        public void insertSecondaryContentList(List<SecondaryContent> secondaryContentList, int lessonId)
        {
            // A null list is skipped silently; a key of 0 or less raises an error before anything
            // is read.
            if (secondaryContentList == null)
            {
                return;
            }
            if (lessonId <= 0)
            {
                HandleDBException("Missing lesson Id", new Exception());
            }
            try
            {
                lock (collisionLock)
                {
                    Lesson lesson = null;
                    List<Lesson> lessonList = GetLessonDataById(lessonId);
                    // The lesson must be found exactly once; otherwise nothing is written and no
                    // error is raised.
                    if (lessonList.Count == 1)
                    {
                        Lesson tempLesson = lessonList.ElementAt(0);
                        Lesson dbLesson = database.FindWithChildren<Lesson>(tempLesson._id);
                        if (dbLesson == null)
                        {
                            lesson = tempLesson;
                        }
                        else
                        {
                            lesson = dbLesson;
                        }
                    }
                    //Check if the Lesson is created.
                    if (lesson != null)
                    {
                        foreach (var secondaryContent in secondaryContentList)
                        {
                            database.RunInTransaction(() =>
                            {
                                // Matching is by contentUrl across all lessons, so content whose
                                // URL is already stored under another lesson updates that row.
                                List<SecondaryContent> secondaryContentListFromDatabase = GetSecondaryDataByContentUrl(secondaryContent.contentUrl);
                                int numberOfRows = 0;
                                if (secondaryContentListFromDatabase.Count == 1)
                                {
                                    // Update goes by the incoming object's _id, which is
                                    // copied from the stored row here.
                                    secondaryContent._id = secondaryContentListFromDatabase.First()._id;
                                    numberOfRows = database.Update(secondaryContent);
                                }
                                else
                                {
                                    numberOfRows = database.Insert(secondaryContent);
                                }
                                // The content is linked to the lesson through UpdateWithChildren
                                // only when exactly one row was written.
                                if (numberOfRows == 1)
                                {
                                    if (lesson.secondaryContent == null)
                                    {
                                        lesson.secondaryContent = new List<SecondaryContent>();
                                    }
                                    //Insert or Update the secondaryContent to the list
                                    lesson.secondaryContent.Add(secondaryContent);
                                    database.UpdateWithChildren(lesson);
                                }
                            });
                            database.Commit();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error insertSecondaryContent database", ex);
            }
        }
        /// <summary>
        /// Insert job data into DB
        /// </summary>
        /// <param name="JobList">List of jobs to Insert</param>
        public void insertCourseJobs(List<Job> JobList)
        {
            //Check if there is any job for the course
            if (JobList == null)
            {
                return;
            }

            // An empty list writes nothing, through the empty loop below.
            try
            {
                lock (collisionLock)
                {
                    // Lock while handling
                    //Insert all the jobs on the course.
                    foreach (var job in JobList)
                    {
                        // Each job has its own transaction and Commit under collisionLock, so a
                        // failure keeps the jobs already written.
                        database.RunInTransaction(() =>
                        {
                            List<Job> jobExisting = GetJobDataById(job.Id);
                            if (jobExisting.Count == 1)
                            {
                                //Job Exists, check if applyStatus needs to be maintained, Api does not maintain this data.
                                var existingJob = jobExisting.First();
                                // Copying the stored _id lets UpdateWithChildren write over the
                                // row that was found.
                                job._id = existingJob._id;
                                // ApplyStatus is kept only on the device. The server copy does not
                                // carry it (NotApplied), so it is then restored from the stored row
                                // before the update.
                                if (job.ApplyStatus == (int)EnumHelper.JobApplyStatus.NotApplied)
                                {
                                    job.ApplyStatus = existingJob.ApplyStatus;
                                }
                                // UpdateWithChildren writes the job's columns and its
                                // relationships as the incoming object holds them.
                                database.UpdateWithChildren(job);
                            }
                            else
                            {
                                // InsertOrReplaceWithChildren adds the job with its relationships;
                                // a row with the same primary key is replaced instead.
                                database.InsertOrReplaceWithChildren(job);
                            }

                        });
                        database.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error insertCourseJobs database", ex);
            }
        }

        /// <summary>
        /// Gets List of Jobs from database for the Course provided
        /// </summary>
        /// <param name="CourseValue">CourseId the JobList has to be retrieved for.</param>
        /// <returns>List</returns>
        public List<Job> GetJobsByCourse(int CourseValue)
        {
            // Only the listed columns are filled on the returned jobs; other properties keep their
            // defaults, ApplyStatus among them.
            string fields = "job._id,job.Id,job.Title,job.Organization_Name,job.City,job.Country,job.Salary,job.Period,job.Type,job.JobPostDate,job.JobValidUpto,job.Status";
            // Jobs reach a course through JobCourse rows that hold local keys on both sides, while
            // the filter uses the course's server Id. Errors here are not wrapped.
            string queryString = "SELECT " + fields + " FROM Job job INNER JOIN JobCourse jobCourse ON job._id = jobCourse.JobId INNER JOIN Course course ON jobCourse.CourseId = course._id WHERE course.Id = ?";
            return database.Query<Job>(queryString, CourseValue).ToList();
        }

        /// <summary>
        /// Gets List of Jobs from database
        /// </summary>
        /// <returns>List</returns>
        public List<Job> GetAllJobs()
        {
            // Every job with all its columns; errors are not wrapped.
            string queryString = "SELECT * FROM Job";
            return database.Query<Job>(queryString).ToList();
        }

        public void UpdateCourseCertificate(Course courseobj)
        {
            try
            {
                // Update writes every mapped column of the row whose _id matches courseobj, so the
                // whole stored course takes this object's values, not only the certificate fields.
                database.Update(courseobj);
            }
            catch (Exception ex)
            {

                HandleDBException("Error UpdateCourseCertificate database", ex);
            }
        }
        #endregion
        #region Db Ugradation Operations

        /// <summary>
        /// Migration step 4. Moves lessons and quizzes from the old layout, where they hung
        /// directly off Course, into CourseItem rows that each own a Lesson or a Quiz. Old rows are
        /// read through private temp models, the tables are dropped and recreated, and the data is
        /// written back through the normal insert paths under one category.
        /// </summary>
        private void HandleDBMigrationChanges(SQLiteConnection db)
        {
            try
            {
                //Since this is the first time upgrade handling and these tables have not been used by application in the version 1.0.
                //Hence updating these tables on user's db.
                string alterLessonTable = "ALTER TABLE Lesson RENAME TO LessonTempModel";
                // The tables are renamed to the temp model class names because sqlite-net maps a
                // class without a Table attribute to a table of the same name. That is how
                // LessonTempModel, QuizTempModel, SecondaryContentTempModel and QuestionTempModel
                // read the old rows.
                string alterQuizTable = "ALTER TABLE Quiz RENAME TO QuizTempModel";
                string alterSecondaryContentTable = "ALTER TABLE SecondaryContent RENAME TO SecondaryContentTempModel";
                string alterQuestionTable = "ALTER TABLE Question RENAME TO QuestionTempModel";

                database.ExecuteScalar<int>(alterLessonTable);
                database.ExecuteScalar<int>(alterQuizTable);
                database.ExecuteScalar<int>(alterSecondaryContentTable);
                database.ExecuteScalar<int>(alterQuestionTable);

                // Both reads happen before any drop below. dbCourseList keeps the course rows and
                // their relationships for re-insertion; the second read builds course items from
                // the renamed lesson and quiz tables.
                List<Course> dbCourseList = db.GetAllWithChildren<Course>(null, true);
                List<Course> finalCourseList = GetDBCourseListWithCourseItems(db);
                // CourseItem is not dropped; CreateTable below leaves it as it is when it already
                // exists.
                database.DropTable<Course>();
                database.DropTable<LessonTempModel>();
                database.DropTable<QuizTempModel>();
                database.DropTable<SecondaryContentTempModel>();
                database.DropTable<QuestionTempModel>();

                // The dropped tables come back empty, in the current model shape.
                database.CreateTable<Course>();
                database.CreateTable<CourseItem>();
                database.CreateTable<Lesson>();
                database.CreateTable<SecondaryContent>();
                database.CreateTable<Quiz>();
                database.CreateTable<Question>();
                
                // Courses are written before their items, because the item insert looks up each
                // parent course by server Id and writes nothing when it is missing.
                HandleDBMigrationForCourses(dbCourseList);
                HandleDBMigrationOfCourseItemsWithChildrens(finalCourseList);

            }
            catch (Exception ex)
            {
                HandleDBException("Error HandleDBMigrationChanges", ex);
            }


        }

        private void HandleDBMigrationOfCourseItemsWithChildrens(List<Course> finalCourseList)
        {
            foreach (Course courseWithChildren in finalCourseList)
            {
                // Only the insert list is given; the update and delete lists are null and skipped.
                InsertAllCourseItems(courseWithChildren.CourseItemList, null, null, courseWithChildren);
            }
        }

        private void HandleDBMigrationForCourses(List<Course> finalCourseList)
        {
            //Create dummy Organization.
            Category organization = new Category()
            {
                Id = 1,
                Logo = "Dummy Logo",
                Name = "Dummy Name",
                Description = "Dummy Description"
            };

            // A category with server Id 1 and placeholder text is written through the upsert in
            // insert, so running this twice keeps one row.
            insert("Category", organization);

            int OrganizationId = organization.Id;
            if (OrganizationId <= 0)
            {
                HandleDBException("Missing Organization Id", new Exception());
            }
            // The list overload links each migrated course to that category through a new join
            // row.
            insertCourseWithChildren(finalCourseList, OrganizationId);
        }

        /// <summary>
        /// Loads every course recursively. Each course's old lessons and quizzes are turned into
        /// CourseItem objects and attached to that loaded course, which is what the list returns.
        /// </summary>
        private List<Course> GetDBCourseListWithCourseItems(SQLiteConnection db)
        {
            List<Course> finalCourseList = new List<Course>();
            foreach (var course in db.GetAllWithChildren<Course>(null, true))
            {
                Course courseItem = new Course();
                List<CourseItem> courseItemList = new List<CourseItem>();
                courseItem.Id = course.Id;
                courseItem.Name = course.Name;
                courseItem.Offline = course.Offline;
                courseItem.Status = course.Status;
                courseItem.Url = course.Url;
                courseItem.contentURL = course.contentURL;
                courseItem.Description = course.Description;
                courseItem.Grade = course.Grade;
                courseItem.Level = course.Level;
                courseItem.Logo = course.Logo;
                courseItem.Offline = course.Offline;
                courseItem.JobCourses = course.JobCourses;
                courseItem.CategoryCourses = course.CategoryCourses;
                // Lessons and quizzes are matched by the course's local _id, which their old
                // CourseId column held.
                List<LessonTempModel> lessons = db.GetAllWithChildren<LessonTempModel>(e => e.CourseId == course._id, true);
                List<QuizTempModel> quizzes = db.GetAllWithChildren<QuizTempModel>(e => e.CourseId == course._id, true);
                foreach (LessonTempModel lesson in lessons)
                {
                    // A lesson becomes a CourseItem of type Lesson that carries the old server Id,
                    // title and thumbnail, with its download state moved into LessonData.
                    CourseItem courseItemToAdd = new CourseItem
                    {
                        Id = lesson.Id,
                        Title = lesson.Name,
                        Description = lesson.LessonName,
                        ThumbUrl = lesson.ThumbUrl,
                        ItemType = (int)EnumHelper.CourseItemType.Lesson,
                        ServerCourseId = course.Id,
                        LessonData = new Lesson
                        {
                            LessonDownloadUrl = lesson.LessonDownloadUrl,
                            LessonContentUrl = lesson.LessonContentUrl,
                            TotalBytesToReceive = lesson.TotalBytesToReceive,
                            ProgressPercentage = lesson.ProgressPercentage,
                            isLocal = lesson.isLocal,
                            LocalPath = lesson.LocalPath,
                            isCompleted = lesson.isCompleted,
                            LessonSizeOnDisk = lesson.LessonSizeOnDisk,
                            TextTracksLocal = lesson.TextTracksLocal
                        }
                    };
                    courseItemToAdd.LessonData.ProgressPercentage = lesson.ProgressPercentage;
                    courseItemToAdd.LessonData.TotalBytesToReceive = lesson.TotalBytesToReceive;
                    courseItemToAdd.LessonData.ProgressPercentage = lesson.ProgressPercentage;
                    courseItemToAdd.LessonData.LessonSizeOnDisk = lesson.LessonSizeOnDisk;
                    courseItemToAdd.LessonData.isExam = lesson.isExam;
                    courseItemList.Add(courseItemToAdd);
                }

                foreach (QuizTempModel quiz in quizzes)
                {
                    // A quiz becomes a CourseItem of type Quiz whose QuizData keeps the start and
                    // end times and gets a fresh question list.
                    CourseItem courseItemToAdd = new CourseItem
                    {
                        Id = quiz.Id,
                        Title = quiz.Title,
                        ItemType = (int)EnumHelper.CourseItemType.Quiz,
                        ServerCourseId = course.Id,
                        QuizData = new Quiz
                        {
                            StartTime = quiz.StartTime,
                            EndTime = quiz.EndTime,
                            QuizQuestions = new List<Question>()
                        }
                    };
                    // The questions come from the recursive load of the quiz's QuizQuestions and
                    // are copied field by field into the current Question type.
                    foreach (QuestionTempModel question in quiz.QuizQuestions)
                    {
                        Question questionToAdd = new Question
                        {
                            Id = question.Id,
                            QuestionContent = question.QuestionContent,
                            QuestionNumberText = question.QuestionNumberText,
                            QuestionTypeId = question.QuestionTypeId,
                            IsShuffleAnswers = question.IsShuffleAnswers,
                            IsCorrect = question.IsCorrect,
                            UserAnswer = question.UserAnswer,
                            Answer = question.Answer,
                            AnswerOptions = question.AnswerOptions
                        };
                        courseItemToAdd.QuizData.QuizQuestions.Add(questionToAdd);
                    }
                    courseItemList.Add(courseItemToAdd);
                }

                // Lessons come first in the item list and quizzes after them; within each group
                // the order is the one SQLite returned.
                course.CourseItemList = courseItemList;
                finalCourseList.Add(course);
            }
            return finalCourseList;
        }

        /// <summary>
        /// Row shape of the Lesson table before step 4, read under the name LessonTempModel after
        /// the rename; only the migration in this file uses it.
        /// </summary>
        private class LessonTempModel
        {
            private string thumbUrl;

            [PrimaryKey, AutoIncrement]
            public int _id { get; set; }
            [Unique]
            public int Id { get; set; }
            [SQLiteNetExtensions.Attributes.ForeignKey(typeof(Course))]
            public int CourseId { get; set; }
            public string ThumbUrl
            {
                get
                {
                    // A null, empty or ".jpeg" value is read back as "Fallback_Image.png", so the
                    // migrated CourseItem gets that name as its ThumbUrl.
                    if (thumbUrl == null || thumbUrl == string.Empty || thumbUrl == ".jpeg")
                    {
                        return "Fallback_Image.png";
                    }
                    else
                    {
                        return thumbUrl;
                    }
                }
                set
                {
                    thumbUrl = value;
                }

            }
            public string Name { get; set; }
            public string LessonName { get; set; }
            public string LessonContentUrl { get; set; }
            public string LessonDownloadUrl { get; set; }
            public bool isCompleted { get; set; }
            /// <summary>
            /// 0: Online
            /// 1: Started Downloading
            /// 2: Resume Downloading
            /// 3: Downloaded
            /// </summary>
            public int isLocal { get; set; } = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online);
            /// <summary>
            /// The path of the locally saved Lesson
            /// </summary>
            public string LocalPath { get; set; }
            /// <summary>
            /// Not a column: it returns LocalPath when one is set, otherwise the content URL.
            /// </summary>
            [Ignore]
            public string LessonUri
            {
                get
                {
                    if (LocalPath == null)
                    {
                        return LessonContentUrl;
                    }
                    else
                    {
                        return LocalPath;
                    }
                }
            }

            public long BytesReceived { get; set; }
            public long TotalBytesToReceive { get; set; }
            public int ProgressPercentage { get; set; }
            public long LessonSizeOnDisk { get; set; }
            public bool isExam { get; set; }
            public int ServerCourseId { get; set; }

            [SQLiteNetExtensions.Attributes.ManyToOne]
            public Course course { get; set; }


            /// <summary>
            /// Filled by the recursive read through SecondaryContentTempModel.lessonId.
            /// </summary>
            [SQLiteNetExtensions.Attributes.OneToMany(CascadeOperations = SQLiteNetExtensions.Attributes.CascadeOperation.All)]
            public List<SecondaryContentTempModel> secondaryContent { get; set; }

            public string TextTracksLocal { get; set; }

            public bool Compare(Lesson obj)
            {
                // Field-by-field comparison; LocalPath, isLocal and TextTracksLocal are not part
                // of it.
                if (BytesReceived == obj.BytesReceived &&
                   Id == obj.Id &&
                   LessonContentUrl == obj.LessonContentUrl &&
                   LessonDownloadUrl == obj.LessonDownloadUrl &&
                   LessonName == obj.LessonName &&
                   LessonSizeOnDisk == obj.LessonSizeOnDisk &&
                   Name == obj.Name &&
                   ProgressPercentage == obj.ProgressPercentage &&
                   ServerCourseId == obj.ServerCourseId &&
                   ThumbUrl == obj.ThumbUrl &&
                   TotalBytesToReceive == obj.TotalBytesToReceive &&
                   isCompleted == obj.isCompleted &&
                   isExam == obj.isExam)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Equality and hashing use only Id.
            /// </summary>
            public override bool Equals(object obj)
            {
                Lesson castedObj = obj as Lesson;
                if (castedObj == null)
                {
                    return false;
                }
                return (this.Id.Equals(castedObj.Id));
            }

            public override int GetHashCode()
            {
                return this.Id.GetHashCode();
            }


        }

        /// <summary>
        /// Row shape of the Question table in the older layout, with an int UserAnswer. Step 4
        /// reads it under the renamed table. Step 9 reads the current Question table into it with
        /// raw SQL, since Query maps columns by name whatever the table is called.
        /// </summary>
        private class QuestionTempModel
        {
            private int userAnswer;
            private string _questionNumberText;

            [PrimaryKey, AutoIncrement]
            public int _id { get; set; }

            [Unique]
            public int Id { get; set; }

            [SQLiteNetExtensions.Attributes.ForeignKey(typeof(QuizTempModel))]
            public int QuizId { get; set; }

            public int QuestionTypeId { get; set; }
            
            public string QuestionContent { get; set; }

            /// <summary>
            /// The answer options (for multi choice type questions) stored in the json format.
            /// </summary>
            public string AnswerOptions { get; set; }

            /// <summary>
            /// The correct answer of the question stored in the json format.
            /// </summary>
            public string Answer { get; set; }

            /// <summary>
            /// The user answer for an exam question.
            /// </summary>
            public int UserAnswer { get => userAnswer; set => userAnswer = value; }
          
            public string UserAnswerExplanation { get; set; }

            /// <summary>
            /// Whether the attempted answer of question is correct or not
            /// Used only for reporting purposes after a quiz survey has been performed
            /// </summary>
            public bool IsCorrect { get; set; }

            public bool IsShuffleAnswers { get; set; }

            /// <summary>
            /// [Ignore] properties are not columns, so they are never read from or written to the
            /// table.
            /// </summary>
            [Ignore]
            public string QuestionNumberText { get => _questionNumberText; set => _questionNumberText = value; }

            /// <summary>
            /// Parses the AnswerOptions json property into a list.
            /// </summary> 
            [Ignore]
            public List<string> AnswerOptionsList { get; set; }

            /// <summary>
            /// Parses the json Answer property into a string.
            /// Used for short answer and fill blank types of questions.
            /// </summary>
            [Ignore]
            public string CorrectAnswerString { get; set; }

            public bool Compare(QuestionTempModel obj)
            {
              
                // Compares the content fields and QuizId; UserAnswer and IsCorrect are left out.
                if (Answer == obj.Answer &&
                   Id == obj.Id &&
                   AnswerOptions == obj.AnswerOptions &&
                   QuestionContent == obj.QuestionContent &&
                   QuestionTypeId == obj.QuestionTypeId &&
                   IsShuffleAnswers == obj.IsShuffleAnswers &&
                   QuizId == obj.QuizId)
                {
                    return true;
                }
                return false;
            }

            public override bool Equals(object obj)
            {
                QuestionTempModel castedObj = obj as QuestionTempModel;
                if (castedObj == null)
                {
                    return false;
                }
                return (this.Id.Equals(castedObj.Id));
            }

            public override int GetHashCode()
            {
                return this.Id.GetHashCode();
            }

        }

        /// <summary>
        /// Row shape of the old Quiz table, tied to Course by CourseId; its questions load through
        /// QuestionTempModel.QuizId.
        /// </summary>
        private class QuizTempModel
        {
            [PrimaryKey, AutoIncrement]
            public int _id { get; set; }
            [Unique]
            public int Id { get; set; }

            [SQLiteNetExtensions.Attributes.ForeignKey(typeof(Course))]
            public int CourseId { get; set; }


            public string Title { get; set; }

            public string StartTime { get; set; }
            public string EndTime { get; set; }

            [SQLiteNetExtensions.Attributes.OneToMany(CascadeOperations = SQLiteNetExtensions.Attributes.CascadeOperation.All)]
            public List<QuestionTempModel> QuizQuestions { get; set; }
            public bool Compare(QuizTempModel obj)
            {
                // EndTime is not part of the comparison.
                if (CourseId == obj.CourseId &&
                   Id == obj.Id && 
                   StartTime == obj.StartTime &&               
                   Title == obj.Title)
                {
                    return true;
                }
                return false;
            }

            public override bool Equals(object obj)
            {
                QuizTempModel castedObj = obj as QuizTempModel;
                if (castedObj == null)
                {
                    return false;
                }
                return (this.Id.Equals(castedObj.Id));
            }

            public override int GetHashCode()
            {
                return this.Id.GetHashCode();
            }

        }
        /// <summary>
        /// Row shape of the old SecondaryContent table; the unique contentUrl allows one row per
        /// URL.
        /// </summary>
        private class SecondaryContentTempModel
        {
            [PrimaryKey, AutoIncrement]
            public int _id { get; set; }
            [Unique]
            public string contentUrl { get; set; }

            public string name { get; set; }
            //0-online,1- Downloading,2- Downloaded
            public int isLocal { get; set; }
            public string localPath { get; set; }

            [SQLiteNetExtensions.Attributes.ForeignKey(typeof(LessonTempModel))]
            public int lessonId { get; set; }

            [SQLiteNetExtensions.Attributes.ManyToOne]
            public LessonTempModel lesson { get; set; }
        }
        #endregion
        #region UserProfile Migration helpers
        /// <summary>
        /// Mirrors the columns of the old UserProfile table for step 7; its public properties are
        /// the fields that step copies into ProfileElement.
        /// </summary>
        private class UserProfileTemp
        {
            [PrimaryKey]
            public string UniqueId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Phone { get; set; }
            public string EmailAddress { get; set; }
            public string ProfilePicUrl { get; set; }
            public bool IsComplete { get; set; }
        }

        #endregion
        #region Category Courses Migration

        /// <summary>
        /// Shape of the old Organization table read by step 7. CreateTable in that step makes an
        /// empty table when none exists, so the read finds no organizations instead of failing.
        /// </summary>
        public class Organization
        {
            public Organization()
            {
                
            }

            [PrimaryKey, AutoIncrement]
            public int _id { get; set; }
            [Unique]
            public int Id { get; set; }
            public string Description { get; set; }
            public string Logo { get; set; }
            public string Name { get; set; }
            public string Url { get; set; }

            /// <summary>
            /// Cascades on all operations, so the recursive read in step 7 loads each
            /// organization's links with it.
            /// </summary>
            [SQLiteNetExtensions.Attributes.OneToMany(CascadeOperations = SQLiteNetExtensions.Attributes.CascadeOperation.All)]
            public List<OrganizationCourse> orgCourses { get; set; }

            public override string ToString()
            {
                return "Organization id value: " + this.Id.ToString() + " Description:" + this.Description + " Logo:" + this.Logo + " Name:" + this.Name + " Url:" + this.Url;
            }

        }

        /// <summary>
        /// The old join between organizations and courses; CourseId holds the course's local _id.
        /// </summary>
        public class OrganizationCourse
        {
            public OrganizationCourse()
            {

            }
            [PrimaryKey, AutoIncrement]
            public int _id { get; set; }
            /// <summary>
            /// Both columns belong to the unique index OrgCourseKey, so an organization links a
            /// given course at most once.
            /// </summary>
            [Indexed(Name = "OrgCourseKey", Order = 1, Unique = true), SQLiteNetExtensions.Attributes.ForeignKey(typeof(Organization))]
            public int OrganizationId { get; set; }
            [Indexed(Name = "OrgCourseKey", Order = 1, Unique = true), SQLiteNetExtensions.Attributes.ForeignKey(typeof(Course))]
            public int CourseId { get; set; }

            [SQLiteNetExtensions.Attributes.ManyToOne]
            public Course Course { get; set; }

            [SQLiteNetExtensions.Attributes.ManyToOne]
            public Organization Organization { get; set; }
        }

        public Course GetCourseWithChildrenByPrimaryKey(int _courseId)
        {
            List<Course> CourseList= null;
            Course Course = null;
            try
            {
                // Loads by local key, recursively; the result is null unless exactly one row
                // matches.
                CourseList = database.GetAllWithChildren<Course>(e => e._id == _courseId, true);
                if(CourseList.Count == 1)
                {
                    Course = CourseList.ElementAt(0);
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading courses", ex);
            }
            return Course;
        }

        /// <summary>
        /// Migrates the organizations and their courses into categories.
        /// </summary>
        /// <param name="db"></param>
        private void HandleDBChangesForCategoryCourses(SQLiteConnection db)
        {
            // Migration step 7. Every old organization becomes a Category with the same server Id
            // and text, and every organization-course link becomes a CategoryCourse. The old
            // tables are dropped before writing, and the categories go through
            // InsertAllCategoryDetails, the same path categories from the server take.
            try
            {
                database.CreateTable<Organization>();
                database.CreateTable<OrganizationCourse>();
                database.CreateTable<Category>();
                database.CreateTable<CategoryCourse>();

                // A recursive read, so each organization arrives with its links already loaded.
                List<Organization> organizations = db.GetAllWithChildren<Organization>(null, true);
                List<Category> categoryList = new List<Category>();

                foreach (Organization org in organizations)
                {
                    Category category = new Category
                    {
                        Id = org.Id,
                        Name = org.Name,
                        Description = org.Description,
                        Logo = org.Logo,
                        Url = org.Url
                    };

                    List<CategoryCourse> courseCategories = new List<CategoryCourse>();
                    List<OrganizationCourse> OrgCourses = org.orgCourses;
                    if (OrgCourses != null)
                    {
                        foreach (OrganizationCourse OrgCourse in OrgCourses)
                        {
                            var category_Course = new CategoryCourse();

                            // Need to fetch the course Detail
                            Course course = GetCourseWithChildrenByPrimaryKey(OrgCourse.CourseId);
                            // Links whose course cannot be loaded are skipped.
                            if (course != null)
                            {
                                // A new Course object is built without a local key. The insert
                                // path later finds the stored course by server Id, takes its _id
                                // and keeps its stored links and items, so no second course row
                                // appears. RegistrationStatus is set to true for every migrated
                                // course.
                                category_Course.Course = new Course
                                {
                                    Id = course.Id,
                                    Name = course.Name,
                                    Logo = course.Logo,
                                    Level = course.Level,
                                    Offline = course.Offline,
                                    Url = course.Url,
                                    VideoLessonToken = course.VideoLessonToken,
                                    TokenValidTime = course.TokenValidTime,
                                    RegistrationStatus = true,
                                    CourseItemList = course.CourseItemList,
                                    JobCourses = course.JobCourses

                                };
                                courseCategories.Add(category_Course);
                            }


                        }
                    }
                    category.categoryCourses = courseCategories;
                    categoryList.Add(category);
                }

                // The old tables are dropped before the new rows are written; from here on their
                // contents live only in categoryList.
                database.DropTable<Organization>();
                database.DropTable<OrganizationCourse>();

                // Only the insert list is passed; the update and delete steps receive null and do
                // nothing.
                InsertAllCategoryDetails(categoryList, null, null, null);

            }
            catch (Exception ex)
            {
                HandleDBException("Error HandleDBChangesForCategoryCourses", ex);
            }
        }

        private List<Notification> GetNotificationByPrimaryKeyOrServerKey(int _notificationId, int serverNotificationId)
        {
            List<Notification> notificationList = null;
            try
            {
                // Either key can match, so a server copy that has no local key still finds its
                // stored row through NotificationId.
                notificationList = database.Table<Notification>().Where(notification => notification._id == _notificationId || notification.NotificationId == serverNotificationId).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading notifications", ex);
            }
            return notificationList;
        }

        public bool GetUnreadNotificationStatus( bool adminOnlyNotifications, bool retrieveAnnouncementsOnly)
        {
            bool unreadNotificationStatus = false;
            // True as soon as at least one unread notification passes the same two filters.
            List<Notification> notificationList = GetUnreadNotifications(adminOnlyNotifications, retrieveAnnouncementsOnly);
            if(notificationList != null && notificationList.Count > 0)
            {
                unreadNotificationStatus = true;
            }

            return unreadNotificationStatus;

        }

        private List<Notification> GetUnreadNotifications(bool adminOnlyNotifications, bool retrieveAnnouncementsOnly)
        {
            List<Notification> notificationList = null;
            try
            {
                // Each flag only narrows the set. adminOnlyNotifications leaves out rows whose
                // CreatedBy is -1, and retrieveAnnouncementsOnly keeps only Announcement rows;
                // with both false, every unread row counts.
                notificationList = database.Table<Notification>().Where(notification => notification.Status == (int)EnumHelper.NotificationStatus.Unread
                && (!adminOnlyNotifications || notification.CreatedBy != -1)
                && (!retrieveAnnouncementsOnly || notification.Type == (int)EnumHelper.NotificationType.Announcement)).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading notifications", ex);
            }
            return notificationList;

        }

        public List<Notification> GetNotifications(DateTime createdBefore, bool adminOnlyNotifications, bool retrieveAnnouncementsOnly, int limit)
        {
            List<Notification> notificationList = null;
            try
            {
                lock (collisionLock)
                {
                    // Pages by time: rows strictly older than createdBefore, newest first, at most
                    // limit rows. Passing the CreateDateTime of the last row of one page fetches
                    // the next page, and rows with exactly that time are not returned again. A
                    // limit of 0 gives an empty list.
                    notificationList = database.Table<Notification>().Where(notification => notification.CreateDateTime < createdBefore
                    && (!adminOnlyNotifications || notification.CreatedBy != -1) 
                    && (!retrieveAnnouncementsOnly || notification.Type == (int)EnumHelper.NotificationType.Announcement))
                       .OrderByDescending(notification => notification.CreateDateTime)
                       .Take(limit).ToList();
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error retrieving Notifications.. ", ex);
            }
            return notificationList;
        }

        //for updated notifications,api calls is not done hence update only insert any notification updates are ignoring.
        public void InsertUpdateNotifications(List<Notification> notificationInsertList, List<Notification> notificationUpdateList)
        {
            // Both lists go through the same upsert in insert, so an entry of the update list that
            // is not stored is added. Each notification runs under its own lock and transaction.
            if (notificationInsertList != null)
            {
                foreach (Notification notification in notificationInsertList)
                {
                    insert("Notification", notification);

                }
            }
            if (notificationUpdateList != null)
            {
                foreach (Notification notification in notificationUpdateList)
                {
                    insert("Notification", notification);
                }
            }
        }

        /// <summary>
        /// Deletes the given notifications by primary key in one transaction.
        /// </summary>
        public void DeleteNotifications(List<Notification> notificationDeleteList)
        {
            if (notificationDeleteList == null)
            {
                return;
            }
            try
            {
                lock (collisionLock)
                {
                    // All deletes share one transaction, so a failure rolls back the deletes
                    // already done; rows that are already gone raise no error.
                    database.RunInTransaction(() =>
                    {
                        foreach (Notification notification in notificationDeleteList)
                        {
                            database.Delete(notification);
                        }
                    });
                    database.Commit();
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error deleting notifications", ex);
            }
        }

        public void SetNotificationSyncFlag(int _id, int state)
        {
            try
            {
                lock (collisionLock)
                {
                    database.RunInTransaction(() =>
                    {
                        // A missing row, or one already in the requested state, writes nothing.
                        Notification notification = database.Table<Notification>().Where(not => not._id == _id).FirstOrDefault();
                        if (notification != null && notification.SyncState != state)
                        {
                            string query = "UPDATE Notification SET SyncState = ?  WHERE _id = ?;";
                            database.Query<Notification>(query, state, _id);
                        }
                    });
                    database.Commit();
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error setting Notification Sync State ", ex);
            }
        }

        public void ClearNotificationSyncState(List<int> syncedNotificationIds)
        {
            try
            {
                lock (collisionLock)
                {
                    database.RunInTransaction(() =>
                    {
                        // A null list fails here and is reported as "Error clearing Notification
                        // Sync State". Rows already Synced and unknown ids are skipped.
                        foreach (int id in syncedNotificationIds)
                        {
                            Notification notification = database.Table<Notification>().Where(not => not._id == id).FirstOrDefault();
                            if (notification != null && notification.SyncState != (int)EnumHelper.SyncState.Synced)
                            {
                               
                                string query = "UPDATE Notification SET SyncState = ?  WHERE _id = ?;";
                                // sqlite-net binds the enum as its integer value, the same form
                                // the SyncState column holds.
                                database.Query<Notification>(query, EnumHelper.SyncState.Synced, id);
                               
                            }
                        }
                    });
                    database.Commit();
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error clearing Notification Sync State ", ex);
            }

        }
        public List<NotificationStatusUpdate> GetAllUnsyncedNotifications()
        {
            List<Notification> unsyncedNotifications = null;
            try
            {
                // Reads every NotSynced row. A read failure throws, so the loop below never
                // receives null.
                unsyncedNotifications = database.Table<Notification>().Where(notification => notification.SyncState == (int)EnumHelper.SyncState.NotSynced).ToList();

            }
            catch (Exception ex)
            {
                HandleDBException("Error reading notifications", ex);
            }

            List<NotificationStatusUpdate> notificationStatusUpdateList = new List<NotificationStatusUpdate>();
            foreach (Notification notification in unsyncedNotifications)
            {
                // Only the keys and the status are passed on to the server update.
                notificationStatusUpdateList.Add(new NotificationStatusUpdate
                {
                    _id = notification._id,
                    NotificationId = notification.NotificationId,
                    Status = (EnumHelper.NotificationStatus)notification.Status
                });
            }

            return notificationStatusUpdateList;
        }

        public void UpdateNotificationStatus(List<NotificationStatusUpdate> notifications, EnumHelper.SyncState syncState)
        {
            try
            {
                lock (collisionLock)
                {
                    database.RunInTransaction(() =>
                    {              
                        using (var enumerator = notifications.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                NotificationStatusUpdate notificationUpdate =  enumerator.Current;
                                Notification notification = database.Table<Notification>().Where(not => not._id == notificationUpdate._id).FirstOrDefault();
                                // The status only moves forward: the row changes when the
                                // comparator ranks the stored status below the incoming one, and
                                // Status and SyncState are then written together. Otherwise both
                                // keep their values, even when syncState differs.
                                if (notification != null && UtilityHelper.NotificationStatusComparator((EnumHelper.NotificationStatus)notification.Status, notificationUpdate.Status) < 0)
                                {
                                    string query = "UPDATE Notification SET Status = ?, SyncState = ?  WHERE _id = ?;";
                                    database.Query<Notification>(query, notificationUpdate.Status, syncState, notificationUpdate._id);
                                   
                                }
                            }
                        }          
                    });
                    database.Commit();
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error updating Notification table", ex);
            }
        }
        #endregion
        #region User Profile v2 migration changes

        /// <summary>
        /// Migration step 8. ProfileElement rows, read in DisplayOrder, become one UserProfileModel
        /// row that stores the field list both as objects and as JSON; ProfileElement is then
        /// dropped.
        /// </summary>
        private void HandleDBChangesForUserProfileV2(SQLiteConnection db)
        {
            List<ProfileElement> profileElements = null;
            string query = "SELECT * FROM ProfileElement ORDER BY DisplayOrder ASC";

            try
            {
                profileElements = database.Query<ProfileElement>(query).ToList();
                if (profileElements != null && profileElements.Any())
                {
                    List<UserProfileItem> profileList = new List<UserProfileItem>();
                    foreach (var element in profileElements)
                    {
                        UserProfileItem profileItemModel = new UserProfileItem()
                        {
                            Name = element.Key,
                            Value = element.Value,
                            Mandatory =  element.Mandatory,
                            MappingId = element.MappingId,
                            DisplayOrder = element.DisplayOrder,
                            Editable = element.Editable
                        };

                        profileList.Add(profileItemModel);
                    }
                    //Saving profile info into user profile model from ProfileElement
                    if (profileList.Any())
                    {
                        // Save into the DB
                        string accountUniqueId = profileList.FirstOrDefault(x=>x.MappingId == (int)EnumHelper.ProfileFields.UniqueId)?.Value?.ToString();
                        // The row is written only when an element mapped to ProfileFields.UniqueId
                        // has a non-blank value, since that value becomes UniqueIdentifier.
                        // Without one the profile fields are not kept, yet the table is still
                        // dropped below.
                        if (!string.IsNullOrWhiteSpace(accountUniqueId))
                        {
                            UserProfileModel profileModel = new UserProfileModel()
                            {
                                UniqueIdentifier = accountUniqueId,
                                ProfileFields = profileList,
                                ProfileFieldsJson = JsonConvert.SerializeObject(profileList)
                            };
                            // Written through insert's InsertOrReplace case, under collisionLock
                            // and in its own transaction.
                            insert("UserProfileModel", profileModel);
                        }
                    }
                }           

                // Runs whether or not any element was found.
                db.DropTable<ProfileElement>();

            }
            catch (Exception ex)
            {
                HandleDBException("Error HandleDBChangesForUserProfileV2 database", ex);
            }
        }
        #endregion
        #region Course assessment v2 migration changes

        /// <summary>
        /// Migration step 9. Stored questions are read in the older shape, the Question table is
        /// dropped and recreated from the current model, and each question is written back.
        /// </summary>
        private void HandleDBChangesForCourseAssessments(SQLiteConnection db)
        {
            List<QuestionTempModel> questionEntities = null;
            string query =  "SELECT * FROM Question";

            try
            {
                questionEntities = database.Query<QuestionTempModel>(query).ToList();
                // An empty table is left as it is, with no drop and no recreate.
                if (questionEntities != null && questionEntities.Any())
                {
                    // The rows are already in memory here, so the drop loses nothing that is
                    // written back below.
                    db.DropTable<Question>();
                    db.CreateTable(typeof(Question), CreateFlags.None);

                    foreach (var questionEntity in questionEntities)
                    {
                        // Id is copied, so each re-inserted question keeps its server Id
                        // together with its text and answers.
                        Question question = new Question()
                        {
                            Id = questionEntity.Id,
                            QuizId = questionEntity.QuizId,
                            QuestionTypeId = questionEntity.QuestionTypeId,
                            QuestionContent = questionEntity.QuestionContent,
                            AnswerOptions = questionEntity.AnswerOptions,
                            Answer  = questionEntity.Answer,
                            UserAnswer = questionEntity.UserAnswer,
                            IsCorrect = questionEntity.IsCorrect,
                            IsShuffleAnswers= questionEntity.IsShuffleAnswers
                        };
                        // Each question goes through insert's plain insert, one transaction per
                        // question, and gets a new local _id. QuizId still holds the local key of
                        // its quiz, which is not rebuilt.
                        insert("Question", question);
                    }
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error HandleDBChangesForCourseAssessments database", ex);
            }
        }

        #endregion

        #region Course Download Queue

        /// <summary>
        /// Checks the download queue for any queued courses waiting to be downloaded.
        /// </summary>
        /// <returns></returns>
        public int CheckShouldAllowDownloadCourseFromDB()
        {
            try
            {
                // Returns the first entry SQLite returns whose DownloadFullCourse is true, or -1
                // when there is none.
                var courseProperty = database.Table<DownloadQueue>().Where(x => x.DownloadFullCourse == true).FirstOrDefault();
                return courseProperty == null ? -1 : courseProperty.CourseId;
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllCoursesFromOrganizations database", ex);
            }
            return -1;
        }
        /// <summary>
        /// Adds a course to the download queue to be downloaded when feasible.
        /// </summary>
        /// <param name="courseId"></param>
        /// <returns>A boolean indicating if the course was added to the download queue.</returns>
        public bool AddCourseToDownloadQueue(int courseId)
        {
            try
            {
                // Queues a whole course. The result is true when InsertOrReplace wrote a row;
                // replacement follows DownloadQueue's primary key.
                DownloadQueue courseProperty = new DownloadQueue();
                courseProperty.CourseId = courseId;
                courseProperty.DownloadFullCourse = true;
                return database.InsertOrReplace(courseProperty) > 0;
            }
            catch(Exception ex)
            {
                HandleDBException("Error GetAllCoursesFromOrganizations database", ex);
                return false;
            }
        }

        public bool RemoveCourseEntryFromDownloadQueue(DownloadQueue course)
        {
            try
            {
                // A row is removed only when its CourseId, LessonId and DownloadFullCourse all
                // equal the given entry's values; true when at least one row was removed.
                string query = "Delete FROM DownloadQueue Where CourseId=? AND LessonId=? AND DownloadFullCourse=?";
                return database.Execute(query, course.CourseId, course.LessonId, course.DownloadFullCourse) > 0;
            }
            catch (Exception ex)
            {
                HandleDBException("Error RemoveCourseEntryFromDownloadQueue database", ex);
                return false;
            }
        }

        #endregion

        #endregion
        #endregion
    }

}
