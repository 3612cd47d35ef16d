/*
 * Declares local notification storage: writes take separate insert and update lists, and reads
 * filter by creation time and kind. Status changes carry a sync state tracked for each
 * notification.
 */
using System;
using System.Collections.Generic;
using ValdaRen.Helpers;
using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
    public interface IDBNotificationManager
    {
        void SetNotifications(List<Notification> notificationInsertList, List<Notification> notificationUpdateList);

        void DeleteNotifications(List<Notification> notificationDeleteList);

        /// <summary>
        /// Filters by createdBefore and by the admin-only and announcement-only flags, and limit
        /// bounds how many are returned.
        /// </summary>
        List<Notification> GetNotifications(DateTime createdBefore, bool adminOnlyNotifications, bool retrieveAnnouncementsOnly, int limit);

        void SetNotificationSyncFlag(int id, int state);

        void ClearNotificationSyncState(List<int> syncedNotificationIds);

        List<NotificationStatusUpdate> GetAllUnsyncedNotifications();

        void UpdateNotificationStatus(List<NotificationStatusUpdate> notifications, EnumHelper.SyncState syncState);

        bool GetUnreadNotificationStatus(bool adminOnlyNotifications, bool retrieveAnnouncementsOnly);
    }
}
