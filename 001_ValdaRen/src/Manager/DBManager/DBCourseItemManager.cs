/*
 * Exposes course-item storage as one shared instance, created on first read of Instance. Each call
 * goes straight to the DBAccessLayer captured in the constructor, and that layer's results come
 * back unchanged. Unlike the other managers shown, this class is public and has no try blocks, so
 * any exception from the access layer reaches the caller as thrown.
 */
using System;
using System.Collections.Generic;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
    public class DBCourseItemManager : IDBCourseItemManager
    {
        private static readonly Lazy<DBCourseItemManager> DBCourseItem =
            new Lazy<DBCourseItemManager>(() => new DBCourseItemManager());
        public static DBCourseItemManager Instance => DBCourseItem.Value;

        /// <summary>
        /// The public setter lets the access layer be replaced. Every method reads this property
        /// when it is called, so a replacement applies to later calls.
        /// </summary>
        public DBAccessLayer dbAccessLayer { get; set; }

        private DBCourseItemManager()
        {
            dbAccessLayer = DBAccessLayer.Instance;
        }

        /// <summary>
        /// Sends the three lists and their owning course to InsertAllCourseItems in one call.
        /// </summary>
        public void SetCourseItemDetails(List<CourseItem> insertList, List<CourseItem> updateList, List<CourseItem> deleteList, Course courseObj)
        {
            dbAccessLayer.InsertAllCourseItems(insertList, updateList, deleteList, courseObj);
        }


        public CourseContent GetCourseContent(Course courseObj)
        {
            return dbAccessLayer.GetCourseContent(courseObj);
        }

        public List<CourseItem> GetDownloadedCourseItemLessons()
        {
            return dbAccessLayer.GetDownloadedCourseItemLessons();
        }

        public void ClearSyncState(List<int> list, EnumHelper.CourseItemType type)
        {
            dbAccessLayer.ClearSyncState(list, type);
        }


        public List<CourseItem> GetAllNotSyncedCourseItems()
        {
            return dbAccessLayer.GetAllNotSyncedCourseItems();

        }

        /// <summary>
        /// Returns the access layer's double result as it is; syncState travels as a plain int next
        /// to the CourseItemType.
        /// </summary>
        public double UpdateCourseModuleStatus(int courseItemId, double completionPercentage, int syncState, EnumHelper.CourseItemType type)
        {
            return dbAccessLayer.UpdateCourseModuleStatus(courseItemId, completionPercentage, syncState, type);
        }

    }
}
