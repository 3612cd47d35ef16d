/*
 * Abstracts how the SQLite connection is obtained and the database file saved.
 */
using SQLite;

namespace ValdaRen.Manager.DBManager
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
        void SaveDBFile();
    }
}
