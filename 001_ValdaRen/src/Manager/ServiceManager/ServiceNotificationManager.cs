/*
 * Lazily created singleton that passes notification requests to the shared REST service. These
 * cover the full list for the user, notifications created before a given time, and a batch of
 * status updates. Each call returns the REST result as is and rethrows failures unchanged.
 */
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ServiceManager
{
    public class ServiceNotificationManager : IServiceNotificationManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode ensures one instance even when the first
        /// reads of Instance race.
        /// </summary>
        private static readonly Lazy<ServiceNotificationManager> LazyInstance =
            new Lazy<ServiceNotificationManager>(() =>
            {
                return new ServiceNotificationManager();
            });

        IRestService irest;

        private ServiceNotificationManager()
        {
        }

        public static ServiceNotificationManager Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        public async Task<List<Notification>> GetAllNotificationsForUser(bool adminOnlyNotifications, bool retrieveAnnouncementsOnly)
        {
            try
            {
                irest = IRestService.Instance;
                return await irest.GetAllNotificationsForUser(adminOnlyNotifications, retrieveAnnouncementsOnly);
            }
            catch (Exception) { throw; }
        }

        public async Task<NotificationServiceResponseEntity> GetNotificationsForUser(DateTime createdBefore
            , bool adminOnlyNotifications, bool retrieveAnnouncementsOnly)
        {
            try
            {
                irest = IRestService.Instance;
                // createdBefore and both flags go to the REST service untouched, and no filtering
                // is done in this layer.
                return await irest.GetNotificationsForUser(createdBefore, adminOnlyNotifications, retrieveAnnouncementsOnly);
            }
            catch (Exception) { throw; }
        }

        public async Task<List<NotificationStatusUpdateResponse>>
            UpdateNotificationStatus(List<NotificationStatusUpdate> notificationStatusUpdates)
        {
            try
            {
                irest = IRestService.Instance;
                // The response list comes straight from the REST service; this layer does not pair
                // it with the updates sent.
                return await irest.UpdateNotificationStatus(notificationStatusUpdates);
            }
            catch (Exception) { throw; }
        }
    }




}
