/*
 * Adds course-content, sync, forum, analytics and category operations to DBAccessLayer, over the
 * same connection and collisionLock. Course items are stored by server Id and ItemType, and each
 * lesson or quiz row points at its item through CourseItemId, the item's local _courseItemid; most
 * methods resolve a server Id to a local key before writing. Progress updates mark an item
 * NotSynced and raise its course's EntitiesSyncCounter, and ClearSyncState marks items Synced and
 * lowers it again. Deleting a category removes a course and its items only when no other category
 * still links to that course.
 */
using System;
using ValdaRen.Model;
using System.Collections.Generic;
using System.Linq;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using SQLiteNetExtensions.Extensions;
using SQLite;
using ValdaRen.Manager.ErrorManager;


namespace ValdaRen.Manager.DBManager
{
    public sealed partial class DBAccessLayer
    {
        /// <summary>
        /// courseId is the course's server Id. One row comes back per category link, so a course
        /// listed in two categories appears twice and a course with no link does not appear.
        /// </summary>
        internal List<Course> GetCourseDetailsByCategory(int courseId)
        {
            List<Course> CourseList = null;
            string queryString = "SELECT course.* FROM Course course INNER JOIN CategoryCourse catCourse ON course._id = catCourse.CourseId INNER JOIN Category category ON catCourse.CategoryId = category._id WHERE course.Id = ?";
            try
            {
                CourseList = database.Query<Course>(queryString, courseId).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetCourseDetailsByCategory database", ex);
            }
            return CourseList;
        }

        public List<Quiz> GetCourseQuizzes(int courseId)
        {
            List<Quiz> quizzes = null;
            try
            {
                // Maps the server course Id to the local _id, which is the value Quiz.CourseId
                // holds.
                int? dbCourseId = database.Table<Course>().Where(c => c.Id == courseId).Select(c => c._id).FirstOrDefault();
                if (dbCourseId != null)
                {
                    quizzes = database.Table<Quiz>().Where(v => v.CourseId == dbCourseId).ToList();
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetCourseQuizzes database", ex);
            }
            return quizzes;
        }

        public List<Question> GetQuizQuestions(int quizId)
        {
            List<Question> questionList = null;
            try
            {
                // quizId is the quiz's local _id, the value Question.QuizId holds.
                questionList = database.Table<Question>().Where(v => v.QuizId == quizId).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetQuizQuestions database", ex);
            }
            return questionList;
        }

        public void UpdateLocalUserScore(double score, int quizId)
        {
            try
            {
                // CourseItemId holds the local key of the quiz's course item, so quizId here must
                // be that key, not the quiz's server Id.
                string query = "UPDATE Quiz SET Score = ?  WHERE CourseItemId == ?";
                database.Query<Quiz>(query, score, quizId);
            }
            catch (Exception ex)
            {
                HandleDBException("Error UpdateLocalUserScore database", ex);
            }
        }

        public void UpdateExamAttempts(int userAttempts, int quizId)
        {
            try
            {

                string queryString = "UPDATE Quiz SET NumOfUserAttempts = ?  WHERE CourseItemId == ?";
                // Uses the same key as UpdateLocalUserScore. Unlike most methods, a failure is
                // rethrown directly with ex's message and no LOG_TAG prefix.
                database.Query<Quiz>(queryString, userAttempts, quizId);
            }
            catch (Exception ex)
            {
                throw new DBManagerError(ex.Message, ex.InnerException);
            }
        }

        public int GetNumberOfQuizQuestions(int quizId)
        {
            int numOfQuestions = 0;
            try
            {

                // Loads the matching rows and counts them in memory; quizId is the local quiz key.
                var questionList = database.Table<Question>().Where(q => q.QuizId == quizId).ToList();
                numOfQuestions = questionList.Count();
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetNumberOfQuizQuestions database", ex);
            }
            return numOfQuestions;
        }

        public void InsertOrUpdateQuizzes(List<Quiz> quizList, int courseId)
        {
            // A null or empty list returns at once; a course Id of 0 or less raises an error
            // before any quiz is touched.
            if (quizList == null || quizList.Count == 0)
            {
                return;
            }

            if (courseId <= 0)
            {
                HandleDBException("Missing Course Id", new Exception());
            }

            // Every quiz first gets the server course Id. The branches below replace it with the
            // stored CourseId or the course's local _id, so a saved quiz holds a local key. If the
            // course is not found, the objects keep this value and nothing is saved.
            foreach (var quiz in quizList)
            {
                quiz.CourseId = courseId;
            }

            try
            {
                lock (collisionLock)
                {
                    Course course = null;
                    List<Course> courseList = GetCourseDataById(courseId);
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
                        foreach (var quiz in quizList)
                        {
                            database.RunInTransaction(() =>
                            {
                                //Find if quiz already exists
                                List<Quiz> dbQuizList = GetQuizDataById(quiz.Id);

                                // Quizzes are matched by their server Id; exactly one stored row
                                // means update.
                                if (dbQuizList.Count == 1)
                                {
                                    Quiz dbQuiz = dbQuizList.ElementAt(0);
                                    Quiz dbQuizWithChildren = database.FindWithChildren<Quiz>(dbQuiz._id);

                                    quiz._id = dbQuiz._id;
                                    quiz.CourseId = dbQuizList.First().CourseId;
                                    // When questions are already stored, the quiz takes that
                                    // stored list, so UpdateWithChildren keeps those links and the
                                    // questions arriving with the quiz are not written here.
                                    if (dbQuizWithChildren.QuizQuestions != null && dbQuizWithChildren.QuizQuestions.Count > 0)
                                    {
                                        quiz.QuizQuestions = dbQuizWithChildren.QuizQuestions;
                                    }
                                    database.UpdateWithChildren(quiz);
                                }
                                else
                                {
                                    // New quiz: it is tied to the course's local key, inserted,
                                    // and added to CourseQuizzes, so the course side of the
                                    // relationship is saved too.
                                    quiz.CourseId = course._id;
                                    database.InsertWithChildren(quiz);
                                    if (course.CourseQuizzes == null)
                                    {
                                        course.CourseQuizzes = new List<Quiz>();
                                    }
                                    course.CourseQuizzes.Add(quiz);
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
                HandleDBException("Error insertQuizzes database", ex);
            }
        }

        public void InsertOrUpdateQuizQuestions(List<Question> questionList, Quiz quiz)
        {
            // Null or empty input leaves the stored questions untouched. This method takes no lock
            // and opens no transaction, so it relies on its caller for both, as
            // InsertUpdateCourseQuiz provides.
            if (questionList == null || questionList.Count == 0)
            {
                return;
            }

            // The quiz needs its local key. InsertUpdateCourseQuiz calls this after Insert or
            // Update, by which time sqlite-net has set _id on the object.
            if (quiz._id <= 0)
            {
                HandleDBException("Missing Quiz Id", new Exception());
            }

            try
            {
                int numberOfRows = 0;
                Quiz dbQuiz = database.FindWithChildren<Quiz>(quiz._id);
                if (dbQuiz != null)
                {
                    // From here the stored copy is used, so the links are saved through the stored
                    // quiz's object.
                    quiz = dbQuiz;
                    //First clear the questions from db
                    foreach (var question in quiz.QuizQuestions)
                    {
                        // Each stored question is deleted when it can be found by its server Id
                        // within this quiz. Example: three stored and four incoming give up to
                        // three deletes, then four inserts.
                        List<Question> questionListDB = GetCourseQuizQuestionDataById(question.Id, quiz._id);

                        if (questionListDB.Count == 1)
                        {
                            question._id = questionListDB.First()._id;
                            question.QuizId = questionListDB.First().QuizId;
                            numberOfRows += database.Delete(question);
                        }
                    }
                }

                if (quiz != null && numberOfRows >= 0)
                {
                    //Then insert questions from server
                    foreach (var question in questionList)
                    {
                        // Incoming questions are inserted as new rows whether or not a stored quiz
                        // was found, and each one is linked with its own UpdateWithChildren call.
                        numberOfRows = database.Insert(question);
                        if (numberOfRows == 1)
                        {
                            if (quiz.QuizQuestions == null)
                            {
                                quiz.QuizQuestions = new List<Question>();
                            }

                            quiz.QuizQuestions.Add(question);
                            database.UpdateWithChildren(quiz);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                HandleDBException("Error insertQuizQuestions database", ex);
            }
        }

        public List<Quiz> GetQuizDataById(int quizId)
        {
            List<Quiz> quizList = null;
            try
            {
                // Quizzes by server Id; InsertOrUpdateQuizzes treats exactly one result as an
                // existing quiz.
                quizList = database.Table<Quiz>().Where(v => v.Id == quizId).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading Quiz", ex);
            }
            return quizList;
        }

        public List<Question> GetQuestionDataById(int questionId)
        {
            List<Question> questionList = null;
            try
            {
                // By server Id across every quiz, so the same Id in two quizzes returns two rows.
                questionList = database.Table<Question>().Where(v => v.Id == questionId).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading Question", ex);
            }
            return questionList;
        }

        public void InsertAllCourseItems(List<CourseItem> CourseItemInsertList, List<CourseItem> CourseItemUpdateList, List<CourseItem> CourseItemDeleteList, Course courseObj)
        {
            // Runs insert, then update, then delete, so an item deleted in this batch goes after
            // any insert or update of it. A null courseObj fails here without the usual wrapping,
            // since there is no try block.
            InsertUpdateCourseItemsList(CourseItemInsertList, courseObj.Id, EnumHelper.OperationType.Insert);
            InsertUpdateCourseItemsList(CourseItemUpdateList, courseObj.Id, EnumHelper.OperationType.Update);
            DeleteAllCourseItems(CourseItemDeleteList, courseObj.Id);

        }
        public void InsertUpdateCourseItemsList(List<CourseItem> CourseItemList, int CourseValue, EnumHelper.OperationType CourseItemDbOperationType)
        {
            // An empty list needs no work; a course Id of 0 or less raises an error.
            if (CourseItemList == null || CourseItemList.Count == 0)
            {
                return;
            }
            if (CourseValue <= 0)
            {
                HandleDBException("Missing Course Id", new Exception());
            }

            // ServerCourseId is set on every item before the parent lookup, so the caller's
            // objects change even when the course turns out not to be stored.
            foreach (var courseItem in CourseItemList)
            {
                courseItem.ServerCourseId = CourseValue;
            }

            lock (collisionLock)
            {
                // When the course is not stored exactly once under CourseValue, nothing is written
                // and no error is raised. The whole insert or update runs under this one lock.
                Course Course = GetParentCourse(CourseValue);

                if (Course != null)
                {
                    if (CourseItemDbOperationType == EnumHelper.OperationType.Insert)
                    {
                        // Lock while handling
                        //Insert all the CourseItems on the Course.
                        InsertAllCourseItems(CourseItemList, CourseValue, Course);
                    }
                    else if (CourseItemDbOperationType == EnumHelper.OperationType.Update)
                    {
                        UpdateAllCourseItems(CourseItemList, CourseValue, Course);
                    }

                }
            }

        }

        private Course GetParentCourse(int CourseValue)
        {
            Course Course = null;
            try
            {
                List<Course> CourseList = GetCourseDataById(CourseValue);
                if (CourseList.Count == 1)
                {
                    Course tempCourse = CourseList.ElementAt(0);
                    // FindWithChildren reloads the course by local key, so its item list is
                    // present when new items are appended.
                    Course dbCourse = database.FindWithChildren<Course>(tempCourse._id);
                    if (dbCourse == null)
                    {
                        Course = tempCourse;
                    }
                    else
                    {
                        Course = dbCourse;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error Get parent course database", ex);
            }

            return Course;

        }
        public void InsertAllCourseItems(List<CourseItem> CourseItemList, int CourseValue, Course Course)
        {
            lock (collisionLock)
            {
                if (Course != null)
                {
                    // All items share one transaction; if one throws, RunInTransaction rolls back
                    // the items already written in this call.
                    database.RunInTransaction(() =>
                    {
                        foreach (var CourseItem in CourseItemList)
                        {
                            int numberOfRows = InsertCourseItem(Course, CourseItem);
                            // Once the item row exists, its lesson or quiz is written, looked up
                            // through the item's server Id. Items of other types get only their
                            // CourseItem row.
                            if (numberOfRows == 1 && CourseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                            {
                                InsertUpdateCourseLessons(CourseItem.LessonData, CourseItem.Id);
                            }
                            else if (numberOfRows == 1 && CourseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz))
                            {
                                InsertUpdateCourseQuiz(CourseItem.QuizData, CourseItem.Id);
                            }

                        }
                    });
                    database.Commit();
                }

            }
        }

        public void UpdateAllCourseItems(List<CourseItem> CourseItemList, int CourseValue, Course Course)
        {
            lock (collisionLock)
            {
                if (Course != null)
                {
                    database.RunInTransaction(() =>
                    {
                        foreach (var CourseItem in CourseItemList)
                        {
                            // Update finds its row by the item's _id, so the incoming item must
                            // carry the stored key; otherwise no row changes.
                            int numberOfRows = UpdateCourseItem(Course, CourseItem);
                            if (numberOfRows == 1 && CourseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                            {
                                InsertUpdateCourseLessons(CourseItem.LessonData, CourseItem.Id);
                            }
                            else
                            {
                                // Every item that is not a lesson with one updated row comes here;
                                // InsertUpdateCourseQuiz acts only when a Quiz-type item with this
                                // Id is stored.
                                InsertUpdateCourseQuiz(CourseItem.QuizData, CourseItem.Id);
                            }
                        }
                    });
                    database.Commit();
                }

            }
        }

        private int InsertCourseItem(Course Course, CourseItem CourseItem)
        {
            int numberOfRows = 0;
            try
            {
                // The row is inserted before it joins the course's list, so it has a key when
                // UpdateWithChildren saves the relationship.
                numberOfRows = database.Insert(CourseItem);
                if (numberOfRows == 1)
                {
                    if (Course.CourseItemList == null)
                    {
                        Course.CourseItemList = new List<CourseItem>();
                    }
                    Course.CourseItemList.Add(CourseItem);
                    database.UpdateWithChildren(Course);
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error InsertCourseItem database", ex);
            }

            return numberOfRows;
        }
        private int UpdateCourseItem(Course Course, CourseItem CourseItem)
        {
            int numberOfRows = 0;
            try
            {
                // Update matches the item's _id; the course's list and relationship are saved only
                // when one row changed.
                numberOfRows = database.Update(CourseItem);
                if (numberOfRows == 1)
                {
                    if (Course.CourseItemList == null)
                    {
                        Course.CourseItemList = new List<CourseItem>();
                    }
                    Course.CourseItemList.Add(CourseItem);
                    database.UpdateWithChildren(Course);
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error InsertCourseItem database", ex);
            }

            return numberOfRows;
        }

        private void DeleteAllCourseItems(List<CourseItem> CourseItemList, int CourseValue)
        {
            try
            {
                // A null or empty list is not an error.
                if (CourseItemList == null || CourseItemList.Count == 0)
                {
                    return;
                }
                if (CourseValue <= 0)
                {
                    HandleDBException("Missing Course Id", new Exception());
                }

                lock (collisionLock)
                {
                    // Lock while handling
                    //Delete all the given CourseItems of the Course.
                    database.RunInTransaction(() =>
                    {
                        foreach (var CourseItem in CourseItemList)
                        {
                            List<CourseItem> itemToDelete = new List<CourseItem>() { CourseItem };
                            // With recursive set to true, SQLiteNetExtensions also deletes
                            // children whose relationships allow cascading deletes. Each item goes
                            // in its own one-element list. Because the method has its own
                            // transaction, a failure undoes the whole batch.
                            database.DeleteAll(itemToDelete, true);
                        }
                    });
                    database.Commit();
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error DeleteAll CourseItems from database", ex);
            }
        }

        /// <summary>
        /// The same deletes as DeleteAllCourseItems but with no transaction of its own, for callers
        /// that already run inside one, such as DeleteCategoryDetails; their rollback covers these
        /// deletes too.
        /// </summary>
        private void DeleteAllCourseItemsWithinTransaction(List<CourseItem> CourseItemList, int CourseId)
        {
            try
            {
                if (CourseItemList == null || CourseItemList.Count == 0)
                {
                    return;
                }
                if (CourseId <= 0)
                {
                    HandleDBException("Missing Course Id", new Exception());
                }

                lock (collisionLock)
                {
                    foreach (var CourseItem in CourseItemList)
                    {
                        List<CourseItem> itemToDelete = new List<CourseItem>() { CourseItem };
                        database.DeleteAll(itemToDelete, true);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error DeleteAll CourseItems WithinTransaction from database", ex);
            }
        }
        public List<CourseItem> GetCourseItemByIdAndItemType(int Id, EnumHelper.CourseItemType ItemType)
        {
            List<CourseItem> CourseItemList = null;
            try
            {
                // The type keeps a lesson and a quiz with the same server Id apart.
                CourseItemList = database.Table<CourseItem>().Where(v => (v.Id == Id) && (v.ItemType == (int)ItemType)).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error retrieving CourseItems..", ex);
            }
            return CourseItemList;
        }

        public CourseContent GetCourseContent(Course courseObj)
        {
            CourseContent courseContent = null;
            try
            {
                List<CourseItem> CourseItemList = null;
                lock (collisionLock)
                {
                    // Items are read by ServerCourseId in DisplayOrder. Each item's lesson or quiz
                    // is then found by CourseItemId equal to the item's local _courseItemid, and
                    // the first match is attached; these are plain queries, not relationship
                    // loads.
                    string courseItemQuery = "SELECT * FROM CourseItem ci where ci.ServerCourseId == ? order by ci.DisplayOrder asc";
                    string lessonQuery = "SELECT * FROM Lesson les where les.CourseItemId == ?";
                    string quizQuery = "SELECT * FROM Quiz quiz where quiz.CourseItemId == ?";
                    // SQLite matches table names without regard to case, so COURSE reads the
                    // Course table. When the course row is missing, LearningFlowType keeps the
                    // value CourseContent starts with.
                    string courseLearningFlowQuery = "SELECT * FROM COURSE course where course.Id == ?";
                    courseContent = new CourseContent(null);
                    Course dbCourse = database.Query<Course>(courseLearningFlowQuery, courseObj.Id).FirstOrDefault();
                    if (dbCourse != null)
                    {
                        courseContent.LearningFlowType = dbCourse.LearningFlowType;
                    }
                    CourseItemList = database.Query<CourseItem>(courseItemQuery, courseObj.Id).ToList();
                    foreach (CourseItem courseItem in CourseItemList)
                    {
                        if (courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                        {
                            //Get the Lesson for this CourseItem
                            List<Lesson> lesson = database.Query<Lesson>(lessonQuery, courseItem._courseItemid);
                            courseItem.LessonData = lesson.FirstOrDefault();
                        }
                        else if (courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz))
                        {
                            //Get the Quiz for this CourseItem
                            List<Quiz> quiz = database.Query<Quiz>(quizQuery, courseItem._courseItemid);
                            courseItem.QuizData = quiz.FirstOrDefault();
                        }
                    }
                }
                // Set after the lock is released; the list was fully built inside it.
                courseContent.CourseItems = CourseItemList;
            }
            catch (Exception ex)
            {
                HandleDBException("Error retrieving Lesson and quiz from CourseItems..", ex);
            }
            return courseContent;
        }
        private void UpdateCourseEntitiesSyncCounter(int courseId)
        {
            try
            {
                int newCount = 0;
                Course course = database.Table<Course>().Where(C => C.Id == courseId).FirstOrDefault();
                if (course != null)
                {
                    // Adds one pending change for the course; a course that is not stored makes
                    // the call fail.
                    newCount = course.EntitiesSyncCounter + 1;

                    string query = "UPDATE Course SET EntitiesSyncCounter = ?  WHERE Course.Id == ?";
                    database.Query<Course>(query, newCount, courseId);
                }
                else
                {
                    throw new DBManagerError(AppResource.DatabaseOperationFailure, new Exception(AppResource.DatabaseOperationFailure));
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error on updating Course Sync Counter", ex);
            }
        }
        public void SetLearningFlowType(Course courseObj)
        {
            try
            {
                var result = database.GetTableInfo("Course");
                // The row is found by server Id, but Update writes every mapped column of the row
                // whose _id equals courseObj._id. The whole object is therefore saved, not only
                // its learning flow.
                var courseRow = database.Table<Course>().Where(C => C.Id == courseObj.Id).FirstOrDefault();
                if (courseRow != null)
                {
                    database.Update(courseObj);
                }
                else
                {
                    throw new DBManagerError(AppResource.DatabaseOperationFailure, new Exception(AppResource.DatabaseOperationFailure));
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error on updating Course Sync Counter", ex);
            }
        }
        /// <summary>
        /// Example: stored item at 50% and Synced, called with 100% and NotSynced. The item becomes
        /// 100%/NotSynced, the course counter rises by one, LastLessonID becomes courseItemId and
        /// the course percentage is recomputed. Called with 40% instead, the item is left as it is
        /// and the stored course percentage comes back.
        /// </summary>
        public double UpdateCourseModuleStatus(int courseItemId, double completionPercentage, int syncState, EnumHelper.CourseItemType type)
        {
            double percentage = 0.0;
            try
            {
                lock (collisionLock)
                {
                    database.RunInTransaction(() =>
                    {
                        //Get the CourseItem
                        CourseItem courseItem = database.Table<CourseItem>().Where(CI => CI.Id == courseItemId && CI.ItemType == (int)type).FirstOrDefault();
                        //Update the courseItem only if the completion percentage is higher than the value stored in database.
                        if (courseItem != null)
                        {
                            // Equal percentages still rewrite the sync state, so saving the same
                            // progress again marks the item pending again.
                            if (courseItem.CompletionPercentage <= completionPercentage)
                            {
                                string query = "UPDATE CourseItem SET CompletionPercentage = ?, SyncStateEnum = ?  WHERE CourseItem.Id == ? AND CourseItem.ItemType == ?;";
                                database.Query<CourseItem>(query, completionPercentage, syncState, courseItemId, (int)type);
                                // An item that was synced raises the course counter once; one
                                // already waiting adds nothing, as ClearSyncState lowers it once
                                // per item when the change has been sent.
                                if (courseItem.SyncStateEnum == (int)EnumHelper.SyncState.Synced)
                                {
                                    UpdateCourseEntitiesSyncCounter(courseItem.ServerCourseId);
                                }
                                // Stores courseItemId as the course's last item, whatever the item
                                // type.
                                UpdateLocalCourseLastLesson(courseItem.ServerCourseId, courseItemId);
                            }
                        }                      
                        // Runs even when no item matched. courseItem is then null, the call fails,
                        // and the transaction is rolled back before the error is wrapped.
                        percentage = UpdateCourseCompletionPercentage(courseItem.ServerCourseId, completionPercentage, type);
                    });
                    database.Commit();
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error updating course module ", ex);
            }

            return percentage;
        }
        private void ResetCourseEntitiesSyncCounter(List<int> courseIds)
        {
            List<int> distinctIds = new List<int>();
            if (courseIds != null)
            {
                // Each distinct course is visited once, while the amount to subtract is counted
                // from the full list.
                distinctIds = courseIds.Distinct().ToList();
            }
            try
            {
                foreach (int courseId in distinctIds)
                {
                    Course course = database.Table<Course>().Where(C => C.Id == courseId).FirstOrDefault();
                    if (course != null)
                    {
                        // Example: ids [12, 12, 30] lower course 12 by 2 and course 30 by 1, and a
                        // counter of 1 lowered by 2 is stored as 0. A course id that is not stored
                        // fails the call.
                        int countOfSync = courseIds.Where(x => (x == course.Id)).ToList().Count;
                        int newCount = course.EntitiesSyncCounter - countOfSync;
                        string query = "UPDATE Course SET EntitiesSyncCounter = ?  WHERE Course.Id == ?";
                        if (newCount < 0)
                        {
                            newCount = 0;
                        }
                        database.Query<Course>(query, newCount, courseId);
                    }
                    else
                    {
                        throw new DBManagerError(AppResource.DatabaseOperationFailure, new Exception(AppResource.DatabaseOperationFailure));
                    }
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error on reset sync counter for course", ex);
            }
        }
        public void ClearSyncState(List<int> courseItemIdList, EnumHelper.CourseItemType type)
        {
            List<int> courseListToSync = new List<int>();
            try
            {
                lock (collisionLock)
                {
                    database.RunInTransaction(() =>
                    {
                        // The id list becomes an IN filter, and the type keeps lesson and quiz ids
                        // apart.
                        List<CourseItem> courseItemList = database.Table<CourseItem>().Where(l => l.ItemType == (int)type && courseItemIdList.Contains(l.Id)).ToList();
                        //Set the state to true only if the CourseItem is in not sync state.
                        foreach (CourseItem courseItem in courseItemList)
                        {
                            // Only items not yet Synced are updated and counted, so calling again
                            // with the same ids does not lower a counter twice.
                            if (courseItem.SyncStateEnum != (int)EnumHelper.SyncState.Synced)
                            {
                                string query = "UPDATE CourseItem SET SyncStateEnum = ?  WHERE CourseItem.Id == ? AND CourseItem.ItemType == ?;";
                                database.Query<CourseItem>(query, EnumHelper.SyncState.Synced, courseItem.Id, (int)type);
                                if (courseItem != null)
                                {
                                    courseListToSync.Add(courseItem.ServerCourseId);
                                }
                            }
                        }
                        // Runs inside the same transaction, so the sync flags and the counters
                        // change together or not at all.
                        ResetCourseEntitiesSyncCounter(courseListToSync);
                    });
                    database.Commit();
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error on updating Sync State ", ex);
            }

        }
        public double UpdateCourseCompletionPercentage(int courseId, double courseItemCompletionPercentage, EnumHelper.CourseItemType type)
        {
            double courseCompletionPercentage = 0.0;
            try
            {
                //if the param percentage is less than 100, skip the below calculation, and return the existing percentage value
                if (courseItemCompletionPercentage < 100.0)
                {
                    // Below 100 nothing is recomputed and the stored course percentage is
                    // returned. If no course has this Id, FirstOrDefault gives null and the call
                    // fails with a wrapped error.
                    string queryCourse = "SELECT * FROM Course WHERE Course.Id == ?";
                    return database.Query<Course>(queryCourse, courseId).FirstOrDefault().CompletionPercentage;
                }
                //Determine the total # of lessons and quizzes the User has completed for the selected course
                var courseItems = database.Table<CourseItem>().Where(CI => CI.ServerCourseId == courseId).ToList();
                // Only items at exactly 100.0 count as complete, and every item of the course
                // counts, whatever its type.
                int currentNumOfCompletedItems =
                    courseItems
                        .Where(CI => CI.CompletionPercentage == 100.0)
                        .Count();
                // Example: 3 of 8 items complete gives 3 / 8 × 100 = 37.5. With no items the
                // result is 0.
                courseCompletionPercentage = (courseItems.Count != 0)
                    ? ((double)currentNumOfCompletedItems / (double)courseItems.Count) * 100.0
                    : 0.0;
                //Update the Course in the database with the updated completion percentage
                string queryUpdateCourse = "UPDATE Course SET CompletionPercentage = ?  WHERE Course.Id == ?";
                database.Query<Course>(queryUpdateCourse, courseCompletionPercentage, courseId);
            }
            catch (Exception ex)
            {
                HandleDBException("Error on updating completion percentage", ex);
            }
            return courseCompletionPercentage;
        }

        public void UpdateCourseVideoLessonToken(int courseId, string token, double timestamp)
        {
            try
            {
                // The course is matched by server Id, and the timestamp is stored as given.
                string query = "UPDATE Course SET VideoLessonToken = ?, TokenValidTime = ? WHERE Course.Id == ?";
                database.Query<Course>(query, token, timestamp, courseId);
            }
            catch (Exception ex)
            {
                HandleDBException("Error on updating course secure token", ex);
            }
        }

        public void InsertUpdateCourseLessons(Lesson lesson, int CourseItemIdValue, bool isDelete = false)
        {
            // Checked before the try, so this error carries a single prefix. The method takes no
            // lock or transaction itself and runs inside those of InsertAllCourseItems or
            // UpdateAllCourseItems.
            if (CourseItemIdValue <= 0)
            {
                HandleDBException("Missing Course Item Id", new Exception());
            }

            try
            {
                CourseItem courseItem = null;
                List<CourseItem> CourseItemList = GetCourseItemByIdAndItemType(CourseItemIdValue, EnumHelper.CourseItemType.Lesson);
                // The Lesson-type item must be stored exactly once; otherwise nothing is written
                // and no error is raised.
                if (CourseItemList.Count == 1)
                {
                    CourseItem tempCourseItem = CourseItemList.ElementAt(0);
                    CourseItem dbCourseItem = database.FindWithChildren<CourseItem>(tempCourseItem._courseItemid);
                    if (dbCourseItem == null)
                    {
                        courseItem = tempCourseItem;
                    }
                    else
                    {
                        courseItem = dbCourseItem;
                    }
                }

                //Check if the Course is created.
                if (courseItem != null)
                {
                    // The stored lesson is found through its item's server Id.
                    List<Lesson> lessonList = GetCourseLessonDataById(courseItem.Id);
                    int numberOfRows = 0;
                    if (lessonList.Count == 1)
                    {
                        // With isDelete set, or when the stored lesson equals the incoming one,
                        // the keys and download fields are not copied, and the Update goes by the
                        // incoming lesson's own _id.
                        if (!isDelete && !lessonList.First().Compare(lesson))
                        {
                            lesson._id = lessonList.First()._id;
                            lesson.CourseId = lessonList.First().CourseId;

                            // Download state survives a server refresh. When the stored lesson is
                            // not Online but the incoming one is, the stored isLocal, LocalPath
                            // and TextTracksLocal are kept. Example: stored as downloaded with a
                            // path, incoming Online → stays downloaded with the same path.
                            if (lessonList.First().isLocal != ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online)
                                && lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online))
                            {
                                lesson.isLocal = lessonList.First().isLocal;
                                lesson.LocalPath = lessonList.First().LocalPath;
                                lesson.TextTracksLocal = lessonList.First().TextTracksLocal;
                            }
                        }
                        numberOfRows = database.Update(lesson);
                    }
                    else
                    {
                        numberOfRows = database.Insert(lesson);
                    }

                    if (numberOfRows == 1)
                    {
                        // An item that already has LessonData keeps that object;
                        // UpdateWithChildren then saves the item's relationships.
                        if (courseItem.LessonData == null)
                        {
                            courseItem.LessonData = lesson;
                        }
                        database.UpdateWithChildren(courseItem);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error insertLessons database", ex);
            }
        }

        public List<Lesson> GetCourseLessonDataById(int Id)
        {
            List<Lesson> lessonList = null;
            try
            {
                // Lessons reach their item through Lesson.CourseItemId = CourseItem._id, while the
                // filter uses the item's server Id and type.
                string queryGetMessages = "SELECT Lesson.* FROM ((Lesson INNER JOIN CourseItem ON CourseItem._id = Lesson.CourseItemId)) WHERE CourseItem.Id == ? AND CourseItem.ItemType == ? ";
                lessonList = database.Query<Lesson>(queryGetMessages, Id, (int)EnumHelper.CourseItemType.Lesson).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading course lessons", ex);
            }
            return lessonList;
        }

        /// <summary>
        /// Loads every lesson item with children and keeps those whose lesson is downloaded. An
        /// item without LessonData is not downloaded.
        /// </summary>
        public List<CourseItem> GetDownloadedCourseItemLessons()
        {
            List<CourseItem> downloadedCourseItemLessons = SQLiteNetExtensions.Extensions.ReadOperations.GetAllWithChildren<CourseItem>(database, e => e.ItemType == (int)EnumHelper.CourseItemType.Lesson).Where(x => x.LessonData != null && x.LessonData.isLocal == (int)EnumHelper.LessonStatus.Local).ToList();

            return downloadedCourseItemLessons;
        }

        public void UpdateLocalCourseLastLesson(int courseId, int lessonId)
        {
            try
            {
                // The course is matched by its server Id.
                string query = "UPDATE Course SET LastLessonID = ? WHERE Course.Id == ?;";
                database.Query<Course>(query, lessonId, courseId);
            }
            catch (Exception ex)
            {
                HandleDBException("Error on updating last lesson id", ex);
            }
        }

        public void InsertUpdateCourseQuiz(Quiz quiz, int CourseItemIdValue)
        {

            // Follows the same pattern as InsertUpdateCourseLessons, for Quiz-type items, with no
            // lock or transaction of its own.
            if (CourseItemIdValue <= 0)
            {
                HandleDBException("Missing Course Item Id", new Exception());
            }

            try
            {
                CourseItem CourseItem = null;
                List<CourseItem> CourseItemList = GetCourseItemByIdAndItemType(CourseItemIdValue, EnumHelper.CourseItemType.Quiz);
                if (CourseItemList.Count == 1)
                {
                    CourseItem tempCourseItem = CourseItemList.ElementAt(0);
                    CourseItem dbCourseItem = database.FindWithChildren<CourseItem>(tempCourseItem._courseItemid);
                    if (dbCourseItem == null)
                    {
                        CourseItem = tempCourseItem;
                    }
                    else
                    {
                        CourseItem = dbCourseItem;
                    }
                }

                //Check if the Course is created.
                if (CourseItem != null)
                {
                    List<Quiz> quizList = GetCourseQuizDataById(CourseItem.Id);
                    int numberOfRows = 0;
                    if (quizList.Count == 1)
                    {
                        // The stored key is taken when the incoming quiz differs from the stored
                        // one or has no key yet, so the Update below writes over the stored row.
                        if (!quizList.First().Compare(quiz) || quiz._id == 0)
                        {
                            quiz._id = quizList.First()._id;
                        }
                        numberOfRows = database.Update(quiz);
                    }
                    else
                    {
                        numberOfRows = database.Insert(quiz);
                    }

                    if (numberOfRows == 1)
                    {
                        // Questions are written after the quiz, once it has its local key; their
                        // stored rows are replaced by the incoming ones.
                        InsertOrUpdateQuizQuestions(quiz.QuizQuestions, quiz);
                        if (CourseItem.QuizData == null)
                        {
                            CourseItem.QuizData = quiz;
                        }
                        database.UpdateWithChildren(CourseItem);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error InsertUpdateCourseQuiz database", ex);
            }
        }

        public List<Quiz> GetCourseQuizDataById(int Id)
        {
            List<Quiz> quizList = null;
            try
            {
                string queryGetMessages = "SELECT Quiz.* FROM ((Quiz INNER JOIN CourseItem ON CourseItem._id = Quiz.CourseItemId)) WHERE CourseItem.Id == ? AND CourseItem.ItemType == ? ";
                quizList = database.Query<Quiz>(queryGetMessages, Id, (int)EnumHelper.CourseItemType.Quiz).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading course quizzes", ex);
            }
            return quizList;
        }

        public List<Question> GetCourseQuizQuestionDataById(int Id, int quizPrimaryKey)
        {
            List<Question> questionList = null;
            try
            {
                // Looks up a question's server Id within one quiz, given by the quiz's local key.
                string queryGetMessages = "SELECT Question.* FROM ((Question INNER JOIN Quiz ON Quiz._id = Question.QuizId)) WHERE Question.Id == ? AND Quiz._id == ? ";
                questionList = database.Query<Question>(queryGetMessages, Id, quizPrimaryKey).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading course quizzes", ex);
            }
            return questionList;
        }

        public List<ForumComment> GetCourseItemCommentDataById(string commentId, int Id)
        {
            List<ForumComment> commentList = null;
            try
            {
                // Comments are looked up only under Lesson-type items, by the item's server Id and
                // the comment's Id.
                string queryGetMessages = "SELECT ForumComment.* FROM ((ForumComment INNER JOIN CourseItem ON CourseItem._id = ForumComment.CourseItemId)) WHERE CourseItem.Id = ? AND CourseItem.ItemType = ? AND ForumComment.Id = ?";
                commentList = database.Query<ForumComment>(queryGetMessages, Id, (int)EnumHelper.CourseItemType.Lesson, commentId).ToList();
            }
            catch (Exception ex)
            {

                HandleDBException("Error reading course comment", ex);
            }
            return commentList;
        }

        public void InsertUpdateCourseItemComments(List<ForumComment> commentList, int CourseItemIdValue)
        {
            // No try block: a null list throws a NullReferenceException without wrapping. Each
            // comment is handled on its own.
            foreach (var comment in commentList)
            {
                InsertUpdateCourseItemComments(comment, CourseItemIdValue);
            }
        }

        public void InsertUpdateCourseItemComments(ForumComment comment, int CourseItemIdValue)
        {
            // Checked before the try, so this error carries a single prefix.
            if (CourseItemIdValue <= 0)
            {
                HandleDBException("Missing Course Item Id", new Exception());
            }

            try
            {
                lock (collisionLock)
                {
                    CourseItem CourseItem = null;
                    List<CourseItem> CourseItemList = GetCourseItemByIdAndItemType(CourseItemIdValue, EnumHelper.CourseItemType.Lesson);
                    if (CourseItemList.Count == 1)
                    {
                        CourseItem tempCourseItem = CourseItemList.ElementAt(0);
                        CourseItem dbCourseItem = database.FindWithChildren<CourseItem>(tempCourseItem._courseItemid);
                        if (dbCourseItem == null)
                        {
                            CourseItem = tempCourseItem;
                        }
                        else
                        {
                            CourseItem = dbCourseItem;
                        }
                    }

                    //Check if the Course is created.
                    if (CourseItem != null)
                    {
                        // A comment is inserted only when it is not yet stored for this item;
                        // stored comments are not updated.
                        if (GetCourseItemCommentDataById(comment.Id, CourseItem.Id).Count == 0)
                        {                           
                            database.Insert(comment);

                            if (CourseItem.commentList == null)
                            {
                                CourseItem.commentList = new List<ForumComment>();
                            }
                            else
                            {
                                CourseItem.commentList.Add(comment);
                            }
                            database.UpdateWithChildren(CourseItem);
                        }

                        //insert comment replies here
                        if (comment.RepliesList != null && comment.RepliesList.Count > 0)
                        {
                            // Replies are processed for every comment, whether it is new or
                            // already stored.
                            InsertOrUpdateCommentReplies(comment.RepliesList, comment.Id);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error InsertUpdateCourseItemComments database", ex);
            }
        }

        public List<Reply> GetCommentReplyDataById(string Id, int commentPrimaryKey)
        {
            List<Reply> replyList = null;
            try
            {
                string queryGetMessages = "SELECT Reply.* FROM ((Reply INNER JOIN ForumComment ON ForumComment._id = Reply.CommentId)) WHERE Reply.Id = ? AND ForumComment._id = ? ";
                // Replies by their string Id, under one comment's local key.
                replyList = database.Query<Reply>(queryGetMessages, Id, commentPrimaryKey).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading course comment", ex);
            }
            return replyList;
        }

        public List<ForumComment> GetCommentDataById(string commentId)
        {
            List<ForumComment> commentList = null;
            try
            {
                // Searches across all items; InsertOrUpdateCommentReply needs exactly one match.
                commentList = database.Table<ForumComment>().Where(v => v.Id.Equals(commentId)).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading Comment", ex);
            }
            return commentList;
        }

        public void InsertOrUpdateCommentReplies(List<Reply> replyList, string commentId)
        {
            foreach (var reply in replyList)
            {
                InsertOrUpdateCommentReply(reply, commentId);
            }
        }
        public void InsertOrUpdateCommentReply(Reply reply, string commentId)
        {
            // A null comment Id raises an error before anything is read.
            if (commentId == null)
            {
                HandleDBException("Missing comment id", new Exception());
            }

            try
            {
                lock (collisionLock)
                {
                    ForumComment comment = null;
                    List<ForumComment> commentList = GetCommentDataById(commentId);
                    if (commentList.Count == 1)
                    {
                        ForumComment tempComment = commentList.ElementAt(0);
                        ForumComment dbComment = database.FindWithChildren<ForumComment>(tempComment._id);
                        if (dbComment == null)
                        {
                            comment = tempComment;
                        }
                        else
                        {
                            comment = dbComment;
                        }
                    }

                    //Check if the comment is created.
                    if (comment != null)
                    {                        
                        List<Reply> replyList = GetCommentReplyDataById(reply.Id, comment._id);
                        int numberOfRows = 0;
                        // Replies are only added; a reply already stored under this comment is
                        // left as it is.
                        if (replyList.Count == 0)
                        {
                            numberOfRows = database.Insert(reply);
                        }
                        if (numberOfRows == 1)
                        {
                            if (comment.RepliesList == null)
                            {
                                comment.RepliesList = new List<Reply>();
                            }
                            else
                            {
                                comment.RepliesList.Add(reply);
                            }
                            database.UpdateWithChildren(comment);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error InsertOrUpdateCommentReply database", ex);
            }
        }

        public List<ForumComment> GetAllComments(int CourseLessonItemId)
        {
            // When the lesson item is not stored, the result is an empty list, never null.
            List<ForumComment> commentsList = new List<ForumComment>();
            try
            {
                List<CourseItem> CourseItemList = GetCourseItemByIdAndItemType(CourseLessonItemId, EnumHelper.CourseItemType.Lesson);
                CourseItem CourseItem;
                if (CourseItemList != null && CourseItemList.Count > 0)
                {
                    CourseItem = CourseItemList.ElementAt(0);
                }
                else
                {
                    return commentsList;
                }

                if (CourseItem != null)
                {
                    lock (collisionLock)
                    {
                        // Lock while handling

                        // -> get all comments.
                        string query = "SELECT * FROM ForumComment fc where fc.CourseItemId = ? order by fc.DateInMillis asc";
                        // Comments and replies are both ordered by DateInMillis, oldest first;
                        // each comment gets its replies from a separate query on its local key.
                        string queryReply = "SELECT * FROM Reply rep where rep.CommentId = ? order by rep.DateInMillis asc";

                        var commentsQuery = database.Query<ForumComment>(query, CourseItem._courseItemid);
                        commentsList.AddRange(commentsQuery.ToList());

                        foreach (var comment in commentsList)
                        {
                            var repliesQuery = database.Query<Reply>(queryReply, comment._id);
                            comment.RepliesList = repliesQuery.ToList();

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllComments database", ex);
            }
            return commentsList;
        }

        public void InsertAllForumComment(List<ForumComment> ForumCommentInsertList, List<ForumComment> ForumCommentUpdateList, List<ForumComment> ForumMainCommentDeleteList, List<Reply> ForumRepliesDeleteList, int CourseItemId)
        {
            // Entries of the update list take the same insert-only path as new ones, so their
            // stored text does not change. All four lists must be non-null, since a null list
            // fails in the method that receives it.
            InsertUpdateCourseItemComments(ForumCommentInsertList, CourseItemId);
            InsertUpdateCourseItemComments(ForumCommentUpdateList, CourseItemId);
            DeleteCourseItemMainComments(ForumMainCommentDeleteList);
            DeleteCourseItemsCommentsReply(ForumRepliesDeleteList);
        }
        public ForumComment GetForumComment(string forumCommentId, int lessonId)
        {
            List<ForumComment> commentsList = null;
            try
            {
                CourseItem courseItem;
                List<CourseItem> courseItemList = GetCourseItemByIdAndItemType(lessonId, EnumHelper.CourseItemType.Lesson);
                if (courseItemList != null && courseItemList.Count > 0)
                {
                    courseItem = courseItemList.ElementAt(0);
                }
                else
                {
                    return null;
                }

                lock (collisionLock)
                {
                    // Looks for one comment Id under the lesson item and returns the first match
                    // with its replies, or null.
                    string query = "SELECT * FROM ForumComment fc where fc.CourseItemId = ? AND fc.Id = ?";
                    string queryReply = "SELECT * FROM Reply rep where rep.CommentId = ? order by rep.DateInMillis asc";


                    var commentsQuery = database.Query<ForumComment>(query, courseItem._courseItemid, forumCommentId);
                    commentsList = commentsQuery.ToList();

                    foreach (var comment in commentsList)
                    {
                        var repliesQuery = database.Query<Reply>(queryReply, comment._id);
                        comment.RepliesList = repliesQuery.ToList();
                    }
                }

                if (commentsList.Count > 0)
                {
                    return commentsList.ElementAt(0);
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllComments database", ex);
            }

            return null;
        }
        private void DeleteCourseItemMainComments(List<ForumComment> ForumCommentDeleteList)
        {
            try
            {
                lock (collisionLock)
                {
                    // Lock while handling
                    //Delete all the given comments.
                    database.RunInTransaction(() =>
                    {
                        foreach (var forumCommentItem in ForumCommentDeleteList)
                        {
                            List<ForumComment> itemToDelete = new List<ForumComment>() { forumCommentItem };
                            // With recursive set to true, children marked for cascading deletes go
                            // with each comment; a failure rolls back the batch.
                            database.DeleteAll(itemToDelete, true);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllComments database", ex);
            }
        }

        /// <summary>
        /// No try block, so an error here reaches the caller without wrapping.
        /// </summary>
        private void DeleteCourseItemsCommentsReply(List<Reply> forumRepliesDeleteList)
        {
            lock (collisionLock)
            {
                // Lock while handling
                //Delete all the given replies.
                database.RunInTransaction(() =>
                {
                    foreach (Reply replyItem in forumRepliesDeleteList)
                    {
                        database.Delete(replyItem);
                    }
                });
            }
        }

        public void InsertOrUpdateAnalyticsViewEventKey(string analyticsViewEventKey)
        {
            AnalyticsEventKeyTracker analyticsEventTracker = new AnalyticsEventKeyTracker
            {
                AnalyticsEventKey = analyticsViewEventKey
            };
            try
            {
                lock (collisionLock)
                {
                    // The lookup runs before the transaction, under collisionLock; one stored row
                    // means update, any other count means insert.
                    var result = GetAnalyticsViewEventKey(analyticsViewEventKey);
                    database.RunInTransaction(() =>
                    {
                        if (result.Count == 1)
                        {
                            // The update writes the same key back to the row that was found, so
                            // each key stays a single row.
                            analyticsEventTracker._id = result.First()._id;
                            database.Update(analyticsEventTracker);
                        }
                        else
                        {
                            database.Insert(analyticsEventTracker);
                        }
                    });
                    database.Commit();
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error on inserting AnalyticsViewEventKey data", ex);
            }
        }

        public List<AnalyticsEventKeyTracker> GetAnalyticsViewEventKey(string analyticsViewEventKey)
        {
            List<AnalyticsEventKeyTracker> analyticsEventKey = null;
            try
            {
                string query = "SELECT AnalyticsEventKeyTracker.* FROM AnalyticsEventKeyTracker WHERE AnalyticsEventKeyTracker.AnalyticsEventKey = ?";
                analyticsEventKey = database.Query<AnalyticsEventKeyTracker>(query, analyticsViewEventKey).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading AnalyticsEventKeyTracker", ex);
            }
            return analyticsEventKey;
        }

        public List<AnalyticsEventKeyTracker> GetAllAnalyticsViewEventKeyData()
        {
            List<AnalyticsEventKeyTracker> analyticsEventKeys = null;
            try
            {
                string query = "SELECT AnalyticsEventKeyTracker.* FROM AnalyticsEventKeyTracker";
                analyticsEventKeys = database.Query<AnalyticsEventKeyTracker>(query).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error reading PageViewAnalyticsData", ex);
            }
            return analyticsEventKeys;
        }

        public void DeleteAnalyticsViewEventKeyData(List<AnalyticsEventKeyTracker> analyticsEventKeyTrackerList)
        {
            try
            {
                // Goes through the AnalyticsEventKeyTracker case of delete; errors come back
                // wrapped twice.
                delete("AnalyticsEventKeyTracker", analyticsEventKeyTrackerList);
            }
            catch (Exception ex)
            {
                HandleDBException("Error deleting AnalyticsEventKeyTracker", ex);
            }
        }

        public void InsertAllCategoryDetails(List<Category> insertCategoryList, List<Category> updateCategoryList, List<Category> deleteCategoryList, List<CategoryCourse> deleteCategoryCourseList)
        {
            // The order is: insert, update, delete whole categories, then delete single links.
            // Every step skips a null or empty list.
            InsertUpdateCategoryDetails(insertCategoryList, EnumHelper.OperationType.Insert);
            InsertUpdateCategoryDetails(updateCategoryList, EnumHelper.OperationType.Update);
            DeleteCategoryDetails(deleteCategoryList);
            DeleteCategoryCoursesForExistingCategory(deleteCategoryCourseList);
        }
               
        private void DeleteCategoryCoursesForExistingCategory(List<CategoryCourse> deleteCategoryCourseList)
        {
            if (deleteCategoryCourseList != null && deleteCategoryCourseList.Count > 0)
            {
                try
                {
                    lock (collisionLock)
                    {
                        // Lock while handling
                        //Delete all the given category courses.
                        database.RunInTransaction(() =>
                        {
                            // Runs in this method's transaction, so the links and courses removed
                            // here come back together if one delete fails.
                            DeleteCategoryCoursesData(deleteCategoryCourseList);
                        });
                        database.Commit();
                    }
                }
                catch (Exception ex)
                {
                    HandleDBException("Error deleting category courses data", ex);
                }
            }
        }

        private void DeleteCategoryDetails(List<Category> categoryList)
        {
            if (categoryList != null && categoryList.Count > 0)
            {
                try
                {
                    lock (collisionLock)
                    {
                        // Lock while handling
                        //Delete all the given categories and their courses.
                        database.RunInTransaction(() =>
                        {
                            // For each category, every link is deleted, and its course with the
                            // course's items goes only when no link to that course remains.
                            // Example: a course linked to categories A and B survives the deletion
                            // of A and is removed when B goes too. A null categoryCourses fails
                            // the loop and rolls back the batch.
                            foreach (Category categoryItem in categoryList)
                            {                              
                                foreach (var category_Course in categoryItem.categoryCourses)
                                {
                                    
                                    // The link's Course must be loaded with its local _id for the
                                    // check that follows.
                                    database.Delete(category_Course);

                                    //Check if the course assoc with the selected course exists in category course table
                                    if (GetAllCategoryCoursesByCoursePrimaryKey(category_Course.Course._id).Count == 0)
                                    {
                                        // Course items go with the course, only when no other
                                        // category still links to it.
                                        DeleteAllCourseItemsWithinTransaction(GetCourseContent(category_Course.Course).CourseItems, category_Course.Course.Id);
                                        // The course's items were removed within this same
                                        // transaction, just before the course row.
                                        database.Delete(category_Course.Course);
                                    }
                                }

                                //Check if the category association exists in category course table, if not then delete the category
                                if (GetAllCategoryCoursesByCategoryId(categoryItem.Id).Count == 0)
                                {
                                    // The category row goes only when no link to it, with an
                                    // existing course, remains.
                                    List<Category> categoryItemToDelete = new List<Category>() { categoryItem };
                                    database.DeleteAll(categoryItemToDelete, true);
                                }
                            }
                        });
                        database.Commit();
                    }
                }
                catch (Exception ex)
                {
                    HandleDBException("Error deleting category data", ex);
                }
            }
        }

        private void DeleteCategoryCoursesData(List<CategoryCourse> categoryCourseList)
        {
            foreach (var deleteCategoryCourseItem in categoryCourseList)
            {
                 // Applies the same rule as DeleteCategoryDetails, one link at a time, inside the
                 // caller's transaction.
                 database.Delete(deleteCategoryCourseItem);

                //Check if the course assoc with the selected course exists in category course table
                if (GetAllCategoryCoursesByCoursePrimaryKey(deleteCategoryCourseItem.Course._id).Count == 0)
                 {
                      DeleteAllCourseItemsWithinTransaction(GetCourseContent(deleteCategoryCourseItem.Course).CourseItems, deleteCategoryCourseItem.Course.Id);
                      database.Delete(deleteCategoryCourseItem.Course);
                 }
             }
        }

        private List<CategoryCourse> GetAllCategoryCoursesByCoursePrimaryKey(int _id)
        {
            List<CategoryCourse> categoryCourseList = null;
            // The join also goes through Category, so a link whose category row is gone does not
            // count.
            string queryString = "SELECT catCourse.* FROM Course course INNER JOIN CategoryCourse catCourse ON course._id = catCourse.CourseId INNER JOIN Category category ON catCourse.CategoryId = category._id WHERE course._id = ?";
            try
            {
                categoryCourseList = database.Query<CategoryCourse>(queryString, _id).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllCategoryCoursesByCategoryId database", ex);
            }
            return categoryCourseList;
        }

        private void InsertUpdateCategoryDetails(List<Category> categoryList, EnumHelper.OperationType operationType)
        {
            if (categoryList == null || categoryList.Count == 0)
            {
                return;
            }

            // One lock covers the whole list; InsertCategoryCoursesWithChildren takes it again on
            // the same thread.
            lock (collisionLock)
            {
                if (operationType == EnumHelper.OperationType.Insert)
                {
                    InsertAllCategories(categoryList);
                }
                else if (operationType == EnumHelper.OperationType.Update)
                {
                    UpdateAllCategories(categoryList);
                }
            }
        }

        private void UpdateAllCategories(List<Category> categoryList)
        {
            try
            {
                // Update goes by _id, so each category must carry its stored key; its course links
                // follow through InsertCategoryCoursesWithChildren.
                database.RunInTransaction(() =>
                {
                    foreach (var categoryItem in categoryList)
                    {
                        database.Update(categoryItem);

                        InsertCategoryCoursesWithChildren(categoryItem, categoryItem.categoryCourses);
                    }
                });
                database.Commit();
            }
            catch (Exception ex)
            {
                HandleDBException("Error updating category data", ex);
            }
        }

        // As a part of custom implementation the server data is compared with local data and category and
        //  and its associations are inserted and updated.
        private void InsertAllCategories(List<Category> categoryList)
        {
            try
            {
                // Upsert by server Id with the stored _id copied, after which the category's
                // courses are written. All categories share one transaction and one Commit.
                database.RunInTransaction(() =>
                {
                    foreach (var categoryItem in categoryList)
                    {
                        List<Category> categoryDetails = GetCategoryDataById(categoryItem.Id);

                        if (categoryDetails != null && categoryDetails.Count > 0)
                        {
                            categoryItem._id = categoryDetails.ElementAt(0)._id;
                            database.Update(categoryItem);
                        }
                        else
                        {
                            database.Insert(categoryItem);
                        }

                        InsertCategoryCoursesWithChildren(categoryItem, categoryItem.categoryCourses);
                    }
                });
                database.Commit();
            }
            catch (Exception ex)
            {
                HandleDBException("Error inserting category data", ex);
            }
        }

        /// <summary>
        /// Each category goes through insert, so with "Category" this upserts the row alone; its
        /// course links are not written.
        /// </summary>
        public void InsertAllCategories(string tablename, List<Category> categoryList)
        {
            if (!String.IsNullOrEmpty(tablename) && categoryList != null)
            {
                //Insert all the childrens on the Organization.
                foreach (Category category in categoryList)
                {
                    insert(tablename, category);
                }
            }
        }

        public List<Category> GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus registrationStatus)
        {
            List<Category> categoryList = new List<Category>();
            string queryString = "SELECT * FROM Category";
            try
            {
                var categories = database.Query<Category>(queryString).ToList();
                foreach (var category in categories)
                {
                    // Categories with no matching link are left out; the others get these links,
                    // each with its Course, in place of categoryCourses.
                    var courseCategories = GetCategoryCoursesByCategory(category.Id, (int)registrationStatus);
                    if (courseCategories != null && courseCategories.Count > 0)
                    {
                        category.categoryCourses = courseCategories;
                        categoryList.Add(category);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllUnRegisteredCourses database", ex);
            }
            return categoryList;
        }
        public List<CategoryCourse> GetCategoryCoursesByCategory(int CategoryId, int registrationStatus)
        {
            List<CategoryCourse> CourseList = null;
            string queryString = "SELECT catCourse.* FROM Course course INNER JOIN CategoryCourse catCourse ON course._id = catCourse.CourseId INNER JOIN Category category ON catCourse.CategoryId = category._id WHERE category.Id = ?";
            string queryStringGetCourseDetails = "SELECT course.* FROM Course course INNER JOIN CategoryCourse catCourse ON course._id = catCourse.CourseId WHERE catCourse._id = ?";
            try
            {
                System.Collections.Generic.List<CategoryCourse> categoryCoursesListOrg = null;
                // For Registered, only courses whose RegistrationStatus equals the passed value
                // are kept; every other status returns all links.
                if (registrationStatus == (int)EnumHelper.CourseRegistrationStatus.Registered)
                {
                    queryString += " AND course.RegistrationStatus = ?";
                    categoryCoursesListOrg = database.Query<CategoryCourse>(queryString, CategoryId, registrationStatus);
                }
                else
                {
                    categoryCoursesListOrg = database.Query<CategoryCourse>(queryString, CategoryId);
                }

                CourseList = categoryCoursesListOrg.ToList();

                foreach (CategoryCourse categoryCourse in CourseList)
                {
                    List<Course> CourseListDetails = null;
                    // Each link's course is loaded by the link's own _id.
                    CourseListDetails = database.Query<Course>(queryStringGetCourseDetails, categoryCourse._id).ToList();
                    categoryCourse.Course = CourseListDetails.FirstOrDefault();

                }
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetUnRegCoursesByCategory database", ex);
            }
            return CourseList;
        }

        public List<CategoryCourse> GetAllCategoryCoursesByCategoryId(int categoryId)
        {
            List<CategoryCourse> categoryCourseList = null;
            // Links whose course row is missing do not count, since the join goes through Course.
            string queryString = "SELECT catCourse.* FROM Course course INNER JOIN CategoryCourse catCourse ON course._id = catCourse.CourseId INNER JOIN Category category ON catCourse.CategoryId = category._id WHERE category.Id = ?";
            try
            {
                categoryCourseList = database.Query<CategoryCourse>(queryString, categoryId).ToList();
            }
            catch (Exception ex)
            {
                HandleDBException("Error GetAllCategoryCoursesByCategoryId database", ex);
            }
            return categoryCourseList;
        }
   }
}
