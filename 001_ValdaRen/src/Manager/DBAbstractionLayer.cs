using System;
using ValdaRen.Manager.DBManager;

namespace ValdaRen.Manager
{
    /// <summary>
    /// Hands out the one local database configuration manager.
    /// </summary>
    public sealed class DBAbstractionLayer
    {
        private static readonly Lazy<DBAbstractionLayer> DAbstractionLayer =
            new Lazy<DBAbstractionLayer>(() => new DBAbstractionLayer());

        /// <summary>
        /// Made once through CreateDBConfiguration, which also opens or creates the database.
        /// </summary>
        private readonly Lazy<IDBConfigurationManager> defaultDB =
            new Lazy<IDBConfigurationManager>(() => DBConfigurationManager.CreateDBConfiguration());

        private DBAbstractionLayer()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static DBAbstractionLayer Instance()
        {
            return DAbstractionLayer.Value;
        }

        /// <summary>
        /// Gets the default database manager.
        /// </summary>
        /// <returns>The database configuration manager.</returns>
        public IDBConfigurationManager GetDefaultDB()
        {
            return defaultDB.Value;
        }
    }
}
