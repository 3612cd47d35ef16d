using System;
using System.Collections.Generic;
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.Manager.ErrorManager;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Analytics key manager; one lazily created instance sharing the DBAccessLayer.
    /// </summary>
    public class DBTrackAnalyticsManager : IDBTrackAnalyticsManager
    {
        internal const string LOG_TAG = "DBTrackAnalyticsManager ";
        public DBAccessLayer dbAccessLayer { get; set; }

        private DBTrackAnalyticsManager()
        {
            this.dbAccessLayer = DBAccessLayer.Instance;
        }

        private static readonly Lazy<DBTrackAnalyticsManager> DBTrackAnalytics = new Lazy<DBTrackAnalyticsManager>(() =>
        {
            return new DBTrackAnalyticsManager();
        });

        public static DBTrackAnalyticsManager Instance
        {
            get
            {
                return DBTrackAnalytics.Value;
            }
        }

        /// <summary>
        /// Save the Analytics ViewEventKey Data in the Table.
        /// </summary>
        /// <param name="analyticsViewEventKey">Analytics View Event.</param>
        public void SaveAnalyticsViewEventKey(string analyticsViewEventKey)
        {
            try
            {
                // Insert-or-update, so saving an existing key again does not create a duplicate
                // row.
                dbAccessLayer.InsertOrUpdateAnalyticsViewEventKey(analyticsViewEventKey);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        /// <summary>
        /// Get All Analytics ViewEventKey Data for the table.
        /// </summary>
        /// <returns>The All Analytics View Event Key Data.</returns>
        public List<AnalyticsEventKeyTracker> GetAllAnalyticsViewEventsKeys()
        {
            // Read and delete do not wrap errors; exceptions propagate unchanged.
            return dbAccessLayer.GetAllAnalyticsViewEventKeyData();
        }

        /// <summary>
        /// Delete the stored Analytics View Event Key Data.
        /// </summary>
        /// <param name="pageViewEventDataList">Page view event data list.</param>
        public void DeleteAnalyticsViewEventKeys(List<AnalyticsEventKeyTracker> pageViewEventDataList)
        {
            // Pass the rows read earlier; only those rows are removed, so keys saved in between
            // remain.
            dbAccessLayer.DeleteAnalyticsViewEventKeyData(pageViewEventDataList);
        }
    }
}
