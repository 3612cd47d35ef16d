namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// User course part of the local database configuration; the configuration manager declares its members itself.
    /// </summary>
    public interface IDBUserCourseManager
    {
    }
}
