using ValdaRen.Helpers;
using ValdaRen.Model;
using System.Collections.Generic;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Course item storage. The file is named IDBCourseContentManager, but the type here is
    /// IDBCourseItemManager, and IDBConfigurationManager extends IDBCourseContentManager. Check
    /// which type you mean before making changes.
    /// </summary>
    public interface IDBCourseItemManager
    {
        /// <summary>
        /// Method to save course item(course, chapter, lesson and survey) in local database
        /// </summary>
        /// <param name="insertList">List of course item(course, chapter, lesson and survey) to insert</param>
        /// <param name="updateList">List of course item(course, chapter, lesson and survey) to update</param>
        /// <param name="deleteList">List of course item(course, chapter, lesson and survey) to delete</param>
        /// <param name="courseObj">Course object.</param>
        void SetCourseItemDetails(List<CourseItem> insertList, List<CourseItem> updateList, List<CourseItem> deleteList, Course courseObj);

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
    }
}
