using ValdaRen.Model;
using System.Collections.Generic;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Local storage for course categories.
    /// </summary>
    public interface IDBCategoryManager
    {
        /// <summary>
        /// Pull all the category from DB
        /// </summary>
        void GetAllCategories();

        /// <summary>
        /// Pull the category details from DB
        /// </summary>
        /// <param name="Id"></param>
        void GetCategoryDetails(int Id);

        /// <summary>
        /// To store or update category details
        /// </summary>
        /// <param name="category"></param>
        void SetCategoryDetails(Category category);

        /// <summary>
        /// Store all the category to DB
        /// </summary>
        /// <param name="categoryList"></param>
        void SetAllCategoryDetails(List<Category> categoryList);

        /// <summary>
        /// To update category details
        /// </summary>
        /// <param name="insertList"></param>
        /// <param name="updateList"></param>
        /// <param name="deleteList"></param>
        void SetCategoryDetails(List<Category> insertList, List<Category> updateList, List<Category> deleteList, List<CategoryCourse> deleteCategoryCourseList);
    }
}
