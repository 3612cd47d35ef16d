/*
 * Reads categories by registration status and records a course registration, both through a lazily
 * created singleton bound to DBAccessLayer.Instance. Registering is handed to DBCourseManager's
 * course update rather than to a write of its own.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using System;
using System.Collections.Generic;

namespace ValdaRen.Manager.DBManager
{
    public class DBCourseRegistrationManager : IDBCourseRegistrationManager
    {
        internal const string LOG_TAG = "DBConfigurationManager ";
        public DBAccessLayer dbAccessLayer { get; set; }

        private DBCourseRegistrationManager()
        {
            this.dbAccessLayer = DBAccessLayer.Instance;
        }

        private static readonly Lazy<DBCourseRegistrationManager> DBCourseRegistration = new Lazy<DBCourseRegistrationManager>(() =>
        {
            return new DBCourseRegistrationManager();
        });

        public static DBCourseRegistrationManager Instance
        {
            get
            {
                return DBCourseRegistration.Value;
            }
        }

        public List<Category> GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus registrationStatus)
        {
            List<Category> listCategories = new List<Category>();
            try
            {
                // The layer's result is copied into a fresh list, so callers get their own list; a
                // null result would make AddRange throw ArgumentNullException.
                listCategories.AddRange(dbAccessLayer.GetCategoriesByRegistrationStatus(registrationStatus));
            }
            catch (DBManagerError)
            {
                throw;
            }
            return listCategories;
        }

        public void RegisterCourse(Course courseData)
        {
            try
            {
                // Registration is stored as a plain update of the Course table row, so whatever
                // registration fields courseData carries are written along with the rest of the
                // course.
                DBCourseManager.Instance.UpdateCourseDetails(courseData);
            }
            catch (DBManagerError)
            {
                throw;
            }

        }

        public void SetAllUnRegisteredCategories()
        {
        }
    }
}
