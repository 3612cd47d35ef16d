namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Login part of the local database configuration; the configuration manager declares its members itself.
    /// </summary>
    public interface IDBLoginManager
    {
    }
}
