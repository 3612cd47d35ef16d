/*
 * Stores categories locally through one shared instance, created on first read of Instance, which
 * takes DBAccessLayer.Instance in its constructor. Single categories and whole lists go to the
 * access layer under the name "Category", and insert, update and delete sets go in one call. A
 * DBManagerError from the access layer reaches the caller unchanged.
 */
using System;
using System.Collections.Generic;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
    internal class DBCategoryManager : IDBCategoryManager
    {
        internal const string LOG_TAG = "DBCategoryManager ";

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode runs the private constructor once, even
        /// if several threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<DBCategoryManager> DBCategory =
            new Lazy<DBCategoryManager>(() => new DBCategoryManager());

        public static DBCategoryManager Instance => DBCategory.Value;

        private DBCategoryManager()
        {
            dbAccessLayer = DBAccessLayer.Instance;
        }

        public DBAccessLayer dbAccessLayer { get; set; }

        public void SetCategoryDetails(Category category)
        {
            try
            {
                // A bare throw inside catch (DBManagerError) rethrows the same exception with its
                // original stack trace; other exception types are not caught and propagate as
                // well.
                dbAccessLayer.insert("Category", category);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void GetAllCategories()
        {
        }

        public void GetCategoryDetails(int Id)
        {
        }

        public void SetAllCategoryDetails(List<Category> categoryList)
        {
            try
            {
                dbAccessLayer.InsertAllCategories("Category", categoryList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the other setters, this overload has no try block; all four lists go to the
        /// access layer together in one call.
        /// </summary>
        public void SetCategoryDetails(List<Category> insertList, List<Category> updateList, List<Category> deleteList, List<CategoryCourse> deleteCategoryCourseList)
        {
            dbAccessLayer.InsertAllCategoryDetails(insertList, updateList, deleteList, deleteCategoryCourseList);
        }
    }
}
