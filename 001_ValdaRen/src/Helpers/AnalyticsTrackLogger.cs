/*
 * Accumulates per-page view statistics on a background task. The incoming property dictionary
 * becomes a PageViewAnalyticsData, and its course id, course item id and date form a comma-joined
 * key. A key not yet known to Settings is first registered through the default database. For a
 * known key, its stored visit count and time spent are added to the new values. The merged record
 * is written back to Settings as JSON under that key, so each course item and date keeps one
 * running total.
 */
namespace ValdaRen.Helpers
{
    using ValdaRen.Manager;
    using ValdaRen.Manager.ErrorManager;
    using ValdaRen.Model;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Analytics implementation of our app
    /// </summary>
    public class AnalyticsTrackLogger
    {
        private static readonly string AnalyticsEventKeySeparator = ",";

        /// <summary>
        /// Method to track page view event analytics.
        /// </summary>
        /// <param name="properties">Additional properties</param>
        public static void LogPageViewData(Dictionary<string, object> properties)
        {
            // Runs fire-and-forget: the caller returns at once and never sees errors, which are
            // only passed to ExceptionHandler.
            Task.Run(() =>
            {
                try
                {
                    var pageViewAnalyticsData = PopulatePageViewAnalyticsData(properties);
                    string analyticsViewEventKey = CreateAnalyticsEventKey(pageViewAnalyticsData);
                    bool pageViewEventAnalyticsDataExitance = Settings.IsContainsAnalyticsEventKey(analyticsViewEventKey);

                    if (!pageViewEventAnalyticsDataExitance)
                    {
                        DBAbstractionLayer.Instance().GetDefaultDB().SaveAnalyticsViewEventKey(analyticsViewEventKey);
                    }
                    else
                    {
                        PageViewAnalyticsData analyticsDataFromSetting = GetPageViewEventAnalyticsFromPersistanceStorage(analyticsViewEventKey);
                        // When the key is known but no data is stored for it, the incoming values
                        // are saved unchanged.
                        if (analyticsDataFromSetting != null)
                        {
                            // Example: a stored 3 visits and TimeSpent 40, plus an incoming 1 and
                            // 15, gives 4 and 55, which then overwrite the stored record.
                            pageViewAnalyticsData.PageVisits += analyticsDataFromSetting.PageVisits;
                            pageViewAnalyticsData.TimeSpent += analyticsDataFromSetting.TimeSpent;
                        }
                    }

                    // Runs after merging, so a record is never stored with zero visits: an
                    // incoming count of 0 on a new key is saved as 1.
                    if (pageViewAnalyticsData.PageVisits == 0)
                    {
                        pageViewAnalyticsData.PageVisits++;
                    }

                    SavePageViewEventAnalyticsToPersistanceStorage(analyticsViewEventKey, pageViewAnalyticsData);
                }
                catch (DBManagerError dbManagerError)
                {
                    ExceptionHandler.HandleException("Error in AnalyticsTrackLogger.LogPageViewData: ", dbManagerError);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException("Error in AnalyticsTrackLogger.LogPageViewData: ", ex);
                }
            });

        }

        private static void SavePageViewEventAnalyticsToPersistanceStorage(string key, PageViewAnalyticsData pageViewAnalyticsData)
        {
            // TypeNameHandling.None keeps type names out of the JSON, so the stored text holds
            // only the record's fields.
            var serializeObject = JsonConvert.SerializeObject(pageViewAnalyticsData, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
            Settings.SavePageViewEventData(key, serializeObject);
        }

        private static PageViewAnalyticsData GetPageViewEventAnalyticsFromPersistanceStorage(string analyticsViewEventKey)
        {
            string serializedPageViewData = Settings.GetPageViewEventData(analyticsViewEventKey);
            if (!string.IsNullOrEmpty(serializedPageViewData))
            {
                return JsonConvert.DeserializeObject<PageViewAnalyticsData>(serializedPageViewData, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.None });
            }
            return null;
        }

        private static string CreateAnalyticsEventKey(PageViewAnalyticsData pageViewAnalyticsData)
        {
            // Example: CourseId 12, CourseItemId 7 and CurrentDate d give "12,7,d". The date text
            // is used as given, so the same day written in two formats yields two keys.
            string analyticsViewEventKey = pageViewAnalyticsData.CourseId.ToString()
                + AnalyticsEventKeySeparator + pageViewAnalyticsData.CourseItemId.ToString()
                + AnalyticsEventKeySeparator + pageViewAnalyticsData.CurrentDate;

            return analyticsViewEventKey;
        }

        private static PageViewAnalyticsData PopulatePageViewAnalyticsData(Dictionary<string, object> properties)
        {
            // All six property keys must be present, or the indexer throws KeyNotFoundException. A
            // null date or type value throws on ToString. Either way the error ends in the general
            // catch of LogPageViewData.
            PageViewAnalyticsData pageViewAnalyticsData = new PageViewAnalyticsData
            {
                CourseId = ConversionHelper.ConvertValue<int>(properties[StringConstants.CourseIdProperty]),
                CourseItemId = ConversionHelper.ConvertValue<int>(properties[StringConstants.CourseItemIdProperty]),
                PageVisits = ConversionHelper.ConvertValue<int>(properties[StringConstants.NumOfVisit]),
                CurrentDate = properties[StringConstants.PageVisitDateStamp].ToString(),
                TimeSpent = ConversionHelper.ConvertValue<int>(properties[StringConstants.PageVisitTimeSpent]),
                CourseItemType = properties[StringConstants.PageViewEventProperty].ToString()
            };

            return pageViewAnalyticsData;
        }
    }
}
