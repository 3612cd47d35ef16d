/*
 * Declares async remote notification calls that fetch notifications created before a time, fetch
 * all of them, or send status updates. Both fetches filter by admin-only and announcement-only
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaRen.Model;

namespace ValdaRen.Manager.ServiceManager
{
    public interface IServiceNotificationManager
    {
        Task<NotificationServiceResponseEntity> GetNotificationsForUser(DateTime createdBefore, bool adminOnlyNotifications, bool retrieveAnnouncementsOnly);

        Task<List<NotificationStatusUpdateResponse>> UpdateNotificationStatus(List<NotificationStatusUpdate> notificationStatusUpdates);

        Task<List<Notification>> GetAllNotificationsForUser(bool adminOnlyNotifications, bool retrieveAnnouncementsOnly);
    }
}
