/*
 * Passes notification storage calls straight to the shared DBAccessLayer, held by a lazily created
 * singleton. The calls cover reads filtered by creation time and kind, an unread check, and
 * inserting, updating and deleting notifications. They also cover the sync state kept for each
 * notification while its status updates are unsynced. No method here has a try block, so every
 * layer exception reaches the caller as thrown.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections.Generic;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Database manager for Notifications.
    /// </summary>
    public class DBNotificationManager : IDBNotificationManager
    {
        public DBAccessLayer dbAccessLayer { get; set; }
        private DBNotificationManager()
        {
            this.dbAccessLayer = DBAccessLayer.Instance;
        }

        private static readonly Lazy<DBNotificationManager> LazyInstance = new Lazy<DBNotificationManager>(() =>
        {
            return new DBNotificationManager();
        });

        public static DBNotificationManager Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        /// <summary>
        /// Takes a list of ids in one call, whereas SetNotificationSyncFlag changes one id at a
        /// time with an explicit int state.
        /// </summary>
        public void ClearNotificationSyncState(List<int> syncedNotificationIds)
        {
            dbAccessLayer.ClearNotificationSyncState(syncedNotificationIds);
        }

        public List<NotificationStatusUpdate> GetAllUnsyncedNotifications()
        {
            return dbAccessLayer.GetAllUnsyncedNotifications();
        }

        /// <summary>
        /// createdBefore, the two filter flags and limit are handed over unchanged, and the layer
        /// applies them.
        /// </summary>
        public List<Notification> GetNotifications(DateTime createdBefore, bool adminOnlyNotifications, bool retrieveAnnouncementsOnly, int limit)
        {
            return dbAccessLayer.GetNotifications(createdBefore, adminOnlyNotifications, retrieveAnnouncementsOnly, limit);
        }

        public void SetNotificationSyncFlag(int id, int state)
        {
            dbAccessLayer.SetNotificationSyncFlag(id, state);
        }

        public void UpdateNotificationStatus(List<NotificationStatusUpdate> notifications, EnumHelper.SyncState syncState)
        {
            dbAccessLayer.UpdateNotificationStatus(notifications, syncState);
        }

        public void SetNotifications(List<Notification> notificationInsertList, List<Notification> notificationUpdateList)
        {
            // Inserts and updates travel together in one call, as two separate lists.
            dbAccessLayer.InsertUpdateNotifications(notificationInsertList, notificationUpdateList);
        }

        public void DeleteNotifications(List<Notification> notificationDeleteList)
        {
            dbAccessLayer.DeleteNotifications(notificationDeleteList);
        }

        public bool GetUnreadNotificationStatus(bool adminOnlyNotifications, bool retrieveAnnouncementsOnly)
        {
            return dbAccessLayer.GetUnreadNotificationStatus(adminOnlyNotifications, retrieveAnnouncementsOnly);
        }
    }
}
