using System.Collections.Generic;
using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Local queue of page-view analytics keys waiting to be sent.
    /// </summary>
    interface IDBTrackAnalyticsManager
    {     
        /// <summary>
        /// Saves the analytics view event key in table
        /// </summary>
        /// <param name="analyticsViewEventKey">Analytics view event key.</param>
        void SaveAnalyticsViewEventKey(string analyticsViewEventKey);

        /// <summary>
        /// Gets all analytics view events keys.
        /// </summary>
        /// <returns>The all analytics view events keys.</returns>
        List<AnalyticsEventKeyTracker> GetAllAnalyticsViewEventsKeys();

        /// <summary>
        /// Deletes the analytics view event keys.
        /// </summary>
        /// <param name="analyticsViewEventKeysList">Analytics view event keys list.</param>
        void DeleteAnalyticsViewEventKeys(List<AnalyticsEventKeyTracker> analyticsViewEventKeysList);

    }
}
