namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Course content part of the local database configuration; the course item members are declared in IDBConfigurationManager.
    /// </summary>
    public interface IDBCourseContentManager
    {
    }
}
