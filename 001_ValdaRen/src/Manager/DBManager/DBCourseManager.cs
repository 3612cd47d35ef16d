/*
 * Wraps course storage behind a lazily created singleton that holds the shared
 * DBAccessLayer.Instance and forwards each call to it. Reads that want one course take the first
 * row of the layer's list, and give null when that list is null or empty. Writes that need an
 * owner id reject zero or negative ids with DBManagerError before touching the layer.
 * Single-course updates are wrapped in a one-item list so they can use the generic update keyed by
 * table name. Where a try block appears, DBManagerError is rethrown with its stack intact, so it
 * behaves as if there were no handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
    internal class DBCourseManager : IDBCourseManager
    {
        internal const string LOG_TAG = "DBConfigurationManager ";
        /// <summary>
        /// Set once from DBAccessLayer.Instance in the constructor. Because the setter is public,
        /// replacing the value redirects every later call made on this shared instance.
        /// </summary>
        public DBAccessLayer dbAccessLayer { get; set; }

        private DBCourseManager()
        {
            this.dbAccessLayer = DBAccessLayer.Instance;
        }

        private static readonly Lazy<DBCourseManager> DBCourse = new Lazy<DBCourseManager>(() =>
        {
            return new DBCourseManager();
        });

        public static DBCourseManager Instance
        {
            get
            {
                return DBCourse.Value;
            }
        }

        public List<Course> GetAllCourses()
        {
            List<Course> courses = null;
            try
            {
                // A null from the layer is returned as null, not turned into an empty list.
                courses = dbAccessLayer.GetAllCoursesFromOrganizations();
            }
            catch (DBManagerError)
            {
                throw;
            }
            return courses;
        }

        public void DeleteCourses(List<Course> deleteList)
        {
            try
            {
                // The first argument names the table the layer deletes from; the list is handed
                // over without any checks here.
                dbAccessLayer.delete("Course", deleteList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public Course GetCourseDetails(int Id)
        {
            Course course = null;
            // For example, a list holding two matching courses yields the first one, while null or
            // an empty list yields null rather than an exception.
            List<Course> listCourses = dbAccessLayer.GetCourseDataById(Id);
            if (listCourses != null && listCourses.Count > 0)
            {
                course = listCourses.ElementAt(0);
            }
            return course;
        }

        public Course GetCourseDetailsByPrimaryKey(int _courseId)
        {
            Course course = null;
            List<Course> listCourses = dbAccessLayer.GetCourseDataByPrimaryKey(_courseId);
            if (listCourses != null && listCourses.Count > 0)
            {
                course = listCourses.ElementAt(0);
            }
            return course;
        }

        public void SetCourseComplete()
        {
        }

        public void DownloadCourse()
        {
        }

        public void SetCourseDetails(Course course, int OrganizationValue)
        {
            // Ids of 0 or below are rejected up front. For example, an unset organization id of 0
            // throws DBManagerError("Missing Organization Id") and nothing is inserted.
            if (OrganizationValue <= 0)
            {
                throw new DBManagerError("Missing Organization Id");
            }
            try
            {
                dbAccessLayer.insertCourseWithChildren(course, OrganizationValue);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void SetCourseDetails(List<Course> courses, int OrganizationValue)
        {
            if (OrganizationValue <= 0)
            {
                throw new DBManagerError("Missing Organization Id");
            }
            try
            {
                // The list overload hands the whole list to the layer in one call instead of
                // looping here, unlike the list write in DBLessonManager.
                dbAccessLayer.insertCourseWithChildren(courses, OrganizationValue);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void UpdateCourseToken(int courseId, string token, double timestamp)
        {
            // Same guard as for the organization id: a course id of 0 or below throws before the
            // token and timestamp reach the layer.
            if (courseId <= 0)
            {
                throw new DBManagerError("Missing course Id");
            }
            try
            {
                dbAccessLayer.UpdateCourseVideoLessonToken(courseId, token, timestamp);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void SetCategoryCourseDetails(List<CategoryCourse> categoryCourseList, int categoryId)
        {
            if (categoryId <= 0)
            {
                throw new DBManagerError("Missing Category Id");
            }
        }

        public void SetLearningFlowType(Course courseObj)
        {
            dbAccessLayer.SetLearningFlowType(courseObj);
        }

        public Course GetCourseDetailsByCategory(int courseId)
        {
            Course course = null;
            // Takes the first of the layer's rows for this id and, like GetCourseDetails, gives
            // null for a null or empty list.
            List<Course> listCourses = dbAccessLayer.GetCourseDetailsByCategory(courseId);
            if (listCourses != null && listCourses.Count > 0)
            {
                course = listCourses.ElementAt(0);
            }
            return course;
        }

        public void UpdateCourseDetails(Course courseData)
        {
            try
            {
                // The single course becomes a one-item list because update takes a table name and
                // a list. DBCourseRegistrationManager.RegisterCourse also writes through here.
                List<Course> _courseList = new List<Course>() { courseData };
                dbAccessLayer.update("Course", _courseList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void UpdateCourseCertificate(Course courseObj)
        {
            try
            {
                dbAccessLayer.UpdateCourseCertificate(courseObj);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public int CheckShouldAllowDownloadCourseFromDB()
        {
            try
            {
                // The int comes straight from the layer; this method neither reads meaning into it
                // nor caches it.
                return dbAccessLayer.CheckShouldAllowDownloadCourseFromDB();
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public bool AddCourseToDownloadQueue(int courseId)
        {
            try
            {
                return dbAccessLayer.AddCourseToDownloadQueue(courseId);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public bool RemoveCourseEntryFromDownloadQueue(DownloadQueue course)
        {
            try
            {
                return dbAccessLayer.RemoveCourseEntryFromDownloadQueue(course);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }
    }
}
