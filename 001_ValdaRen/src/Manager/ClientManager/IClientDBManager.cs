/*
 * Declares one operation that sets up the client's local database.
 */
namespace ValdaRen.Manager.ClientManager
{
    public interface IClientDBManager
    {
        void InitializeDataBase();
    }
}
