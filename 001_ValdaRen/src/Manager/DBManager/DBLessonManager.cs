/*
 * Keeps lessons and their secondary content in the shared DBAccessLayer through a lazily created
 * singleton. Every lesson write goes through InsertUpdateCourseLessons, and removing a download is
 * itself such a write, done after the lesson's local file fields are cleared. Reads return the
 * layer's lists as they come, so a null result is passed to the caller unchanged.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using ValdaRen.Manager.ErrorManager;
using Plugin.Settings;

namespace ValdaRen.Manager.DBManager
{
    internal class DBLessonManager : IDBLessonManager
    {
        internal const string LOG_TAG = "DBLessonManager ";
        public DBAccessLayer dbAccessLayer { get; set; }

        private DBLessonManager()
        {
            this.dbAccessLayer = DBAccessLayer.Instance;
        }

        private static readonly Lazy<DBLessonManager> DBLesson = new Lazy<DBLessonManager>(() =>
        {
            return new DBLessonManager();
        });

        public static DBLessonManager Instance
        {
            get
            {
                return DBLesson.Value;
            }
        }

        public List<Lesson> GetAllLessons(int courseId)
        {
            List<Lesson> allLessons = null;
            try
            {
                // The course id selects the lessons; a null from the layer is returned as is.
                allLessons = dbAccessLayer.GetLessonsByCourse(courseId);
            }

            catch (DBManagerError)
            {
                throw;
            }
            return allLessons;
        }

        public List<SecondaryContent> GetSecondaryContentOfLesson(int lessonId)
        {
            List<SecondaryContent> listSecondaryContent = null;
            try
            {
                listSecondaryContent = dbAccessLayer.GetSecondaryContentOfLesson(lessonId);
            }
            catch (DBManagerError)
            {
                throw;
            }
            return listSecondaryContent;
        }

        public void SetSecondaryContentDetails(List<SecondaryContent> secondaryContentList, int lessonId)
        {
            try
            {
                // The whole list and its lesson id go to the layer in one call.
                dbAccessLayer.insertSecondaryContentList(secondaryContentList, lessonId);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public List<Lesson> GetLessonDetails(int Id)
        {
            List<Lesson> lesson = null;
            try
            {
                // Returns the layer's list rather than a single lesson, so callers pick the entry
                // they need; compare DBCourseManager.GetCourseDetails, which takes the first row
                // itself.
                lesson = dbAccessLayer.GetLessonDataById(Id);
            }
            catch (DBManagerError)
            {
                throw;
            }
            return lesson;
        }

        /// <summary>
        /// The false flag marks a normal save; DeleteDownloadedLesson passes true for its reset.
        /// </summary>
        /// <summary>
        /// Takes no lesson, like ClientLessonManager.SetLessonComplete, so it has nothing to store.
        /// </summary>
        public void SetLessonComplete()
        {
        }

        public void SetLessonDetails(Lesson Lesson, int lessonId)
        {
            try
            {
                // The layer receives the lessonId argument as the id, not Lesson.Id.
                dbAccessLayer.InsertUpdateCourseLessons(Lesson, lessonId, false);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void SetLessonDetails(List<Lesson> LessonList, int lessonId)
        {
            try
            {
                // Each lesson is written with the same lessonId. A DBManagerError on one lesson
                // stops the loop, and the lessons before it have already been sent to the layer.
                foreach (var lesson in LessonList)
                {
                    dbAccessLayer.InsertUpdateCourseLessons(lesson, lessonId, false);
                }
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public List<Lesson> GetAllDownloadedLessons()
        {
            List<Lesson> lessonList = null;
            try
            {
                lessonList = dbAccessLayer.GetAllDownloadedLesson();
            }
            catch (DBManagerError)
            {
                throw;
            }
            return lessonList;
        }

        public void DeleteDownloadedLesson(Lesson lesson)
        {
            try
            {
                // These fields are changed on the caller's object before the write, so they stay
                // cleared even when the write then throws.
                lesson.LocalPath = null;
                lesson.TextTracksLocal = null;
                // The enum member is converted to its int form because isLocal holds an int.
                lesson.isLocal = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online);
                // Here the lesson's own Id is passed as the id argument, unlike the
                // SetLessonDetails overloads, which take it from the caller.
                dbAccessLayer.InsertUpdateCourseLessons(lesson, lesson.Id, true);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void DeleteLessons(List<Lesson> lessonList)
        {
            try
            {
                // The Lesson table name selects what the layer deletes.
                dbAccessLayer.delete("Lesson", lessonList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public string GetLessonName(int lessonId)
        {
            string lessonName = string.Empty;
            try
            {
                // The empty default never reaches the caller: the layer's value replaces it, or
                // the exception leaves the method.
                lessonName = dbAccessLayer.GetLessonName(lessonId);
            }
            catch (DBManagerError)
            {
                throw;
            }
            return lessonName;
        }
    }
}
