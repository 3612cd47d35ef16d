using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Notifications and announcements. Data and unread status come back through the four events;
    /// only the offline sync method returns a result.
    /// </summary>
    public interface IClientNotificationManager
    {
        /// <summary>
        /// Notifications and Announcements List
        /// </summary>
        event ClientConstants.NotificationDataListener NotificationListener;
        /// <summary>
        /// Raised with the pages requested by GetAnnouncements.
        /// </summary>
        event ClientConstants.AnnouncementDataListener AnnouncementListener;

        /// <summary>
        /// Raised by GetUnreadNotificationsStatus and GetNewNotifications.
        /// </summary>
        event ClientConstants.NotificationStatusListener NotificationStatusListener;
        /// <summary>
        /// Raised by GetUnreadAnnouncementsStatus and GetNewAnnouncements.
        /// </summary>
        event ClientConstants.AnnouncementStatusListener AnnouncementStatusListener;

        /// <summary>
        /// Update state against all notifications in the list
        /// </summary>
        /// <remarks>Offline Notification handling</remarks>
        /// <param name="notificationId">List of Notifications to be updated with status</param>
        void UpdateNotificationStatus(List<Notification> notificationIds);

        /// <summary>
        /// Get combined notifications + announcements
        /// </summary>
        /// <param name="createdBefore">created before paramter for paginating results</param>
        void GetNotifications(DateTime createdBefore);
        /// <summary>
        /// Get Announcements
        /// </summary>
        /// <param name="createdBefore">created before paramter for paginating results</param>
        void GetAnnouncements(DateTime createdBefore);

        /// <summary>
        /// Sync pending updates before exiting register screen
        /// </summary>
        /// <remarks>For Offline behaviour.</remarks>
        /// <returns>Status.Success if notifications are synced</returns>
        Task<EnumHelper.Status> SyncOfflineNotifications();

        /// <summary>
        /// Supplies the login manager used for the notification service calls.
        /// </summary>
        void SetLoginObjectType(IClientLoginManager loginObject);

        /// <summary>
        /// Get unread notification status
        /// </summary>
        /// <returns>NoChange/HasChanged</returns>
        void GetUnreadNotificationsStatus();

        /// <summary>
        /// Get unread announcements status
        /// </summary>
        /// <returns>NoChange/HasChanged</returns>
        void GetUnreadAnnouncementsStatus();

        /// <summary>
        /// Check if new notifications are available or not
        /// </summary>
        /// <returns>Yes/No </returns>
        void GetNewNotifications();

        /// <summary>
        /// Check if new announcements are available or not
        /// </summary>
        /// <returns>Yes/No </returns>
        void GetNewAnnouncements();
    }
}
