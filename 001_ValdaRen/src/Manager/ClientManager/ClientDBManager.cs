/*
 * Singleton whose only job is to trigger creation of the default database through
 * DBAbstractionLayer; InitializeDataBase discards the returned object.
 */
using System;

namespace ValdaRen.Manager.ClientManager
{
    public class ClientDBManager : IClientDBManager
    {
        private static readonly Lazy<ClientDBManager> CDBManager =
            new Lazy<ClientDBManager>(() => new ClientDBManager());

        private ClientDBManager()
        {

        }

        public static ClientDBManager Instance => CDBManager.Value;

        public void InitializeDataBase()
        {
            DBAbstractionLayer.Instance().GetDefaultDB();
        }
    }
}
