/*
 * Loads notifications and announcements in two passes: it reads the local database first and
 * raises the listener event with what is stored, then asks the service, merges the server records
 * into the local database and raises the event again with a fresh read. Notifications and
 * announcements use the same database and service calls and differ only in the
 * retrieveAnnouncementsOnly flag and in which event is raised. The unread-status methods refresh
 * or read the local store and report one bool through the status events. Status changes are
 * written locally as not synced before they are pushed, and only the ids the server confirms have
 * their sync state cleared, so SyncOfflineNotifications can resend the rest later. Most public
 * methods start their work with Task.Run and do not await it, which is why warning CS4014 is
 * disabled here, and their results reach callers only through the events.
 */
#pragma warning disable 4014

namespace ValdaRen.Manager.ClientManager
{
    using ValdaRen.Manager.ErrorManager;
    using ValdaRen.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using static ValdaRen.Helpers.EnumHelper;
    using static ValdaRen.Helpers.ErrorHelper;
    using LocResources = LocResources.AppResource;

    /// <summary>
    /// Process-wide singleton reached through Instance. Every event below is raised from inside a
    /// Task.Run body, so handlers run on a thread-pool thread and must move to the UI thread
    /// themselves before touching views.
    /// </summary>
    public class ClientNotificationManager : IClientNotificationManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; with the default constructor overload builds the instance once, on first
        /// access to Instance, even when several threads ask for it at the same time.
        /// </summary>
        static readonly Lazy<ClientNotificationManager> CNotificationManager = new Lazy<ClientNotificationManager>
                                                                                   (() => new ClientNotificationManager());

        /// <summary>
        /// Set only through SetLoginObjectType and replaced on each call.
        /// </summary>
        private IClientLoginManager loginObject;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ClientNotificationManager Instance => CNotificationManager.Value;

        /// <summary>
        /// The constructor is private, so Instance is the only way to obtain an object and all
        /// subscribers share the same events.
        /// </summary>
        private ClientNotificationManager()
        {
        }

        /// <summary>
        /// Carries full notification lists. Each GetNotifications call can raise it up to twice,
        /// once for local data and once for merged data.
        /// </summary>
        public event ClientConstants.NotificationDataListener NotificationListener;
        /// <summary>
        /// The announcement counterpart of NotificationListener, raised by GetAnnouncements under
        /// the same two-pass rules.
        /// </summary>
        public event ClientConstants.AnnouncementDataListener AnnouncementListener;
        /// <summary>
        /// Carries only a bool for unread notifications, computed from the local database.
        /// </summary>
        public event ClientConstants.NotificationStatusListener NotificationStatusListener;
        public event ClientConstants.AnnouncementStatusListener AnnouncementStatusListener;

        /// <summary>
        /// Gets the notifications asyn.
        /// </summary>
        public void GetNotifications(DateTime createdBefore)
        {
            // The task is not awaited, so the method returns at once. Exceptions that the catch
            // blocks below do not match end the task without reaching the caller.
            Task.Run(async () =>
                {
                    // Declared outside the first try so that the service pass and both catch
                    // blocks can tell whether local data was already shown (non-null and
                    // non-empty).
                    List<Notification> localNotificationList = null;
                    try
                    {
                        // First pass, which uses local data only. It reads at most 10 records
                        // bounded by createdBefore, with the same filter arguments that the merge
                        // re-read uses later.
                        localNotificationList = DBAbstractionLayer.Instance().GetDefaultDB().GetNotifications(createdBefore,
                                                                                                              adminOnlyNotifications: false,
                                                                                                              retrieveAnnouncementsOnly: false,
                                                                                                              limit: 10);
                        // When the local read succeeds, exactly one of the two view updates below
                        // always runs, so the view hears something before any network wait.
                        if (localNotificationList != null
                            && localNotificationList.Count > 0)
                        {
                            UpdateNotificationsView(localNotificationList, Status.Success, string.Empty);
                        }
                        else
                        {
                            // A null list reaches the listener as a null Result and an empty list
                            // as an empty collection. Both carry Failure with the not-found text,
                            // and the service pass below may still replace this result.
                            UpdateNotificationsView(localNotificationList, Status.Failure, LocResources.NotificationsNotFound);
                        }
                    }
                    catch (DBManagerError dbError)
                    {
                    }

                    // This block runs even when the local read threw. In that case
                    // localNotificationList stays null, the not-found branch below is skipped, and
                    // the merge treats every server record as new.
                    try
                    {
                        NotificationServiceResponseEntity noticationServiceResponse = await ServiceAbstractionLayer.Instance()
                                                                                         .GetDefaultService()
                                                                                         .GetNotificationsForUser(createdBefore,
                                                                                                                  adminOnlyNotifications: false,
                                                                                                                  retrieveAnnouncementsOnly: false);
                        List<ServerNotificationEntity> serverNotificationList = null;
                        List<Notification> mergedNotificationList = null;
                        // A non-blank Error text in the response ends the method without a merge.
                        // The only extra event is a Failure sent when the local read returned an
                        // empty, non-null list.
                        if (!string.IsNullOrWhiteSpace(noticationServiceResponse.Error))
                        {
                            if (localNotificationList != null
                                && localNotificationList.Count == 0)
                            {
                                // mergedNotificationList is still null here, so the listener
                                // receives a null Result. It gets this a second time, after the
                                // Failure already sent from the first pass.
                                UpdateNotificationsView(mergedNotificationList, Status.Failure, LocResources.NotificationsNotFound);
                            }
                            // Returning leaves whatever the first pass showed as the final state
                            // of the view.
                            return;
                        }
                        else if (noticationServiceResponse.Notifications != null
                            && noticationServiceResponse.Notifications.Count > 0)
                        {
                            // The merge runs only when the server list is non-empty. A null or
                            // empty list with no error text ends the task with no second event, so
                            // the first-pass result stands.
                            serverNotificationList = noticationServiceResponse.Notifications;
                            // The merge writes new and changed server records to the database and
                            // then re-reads with the same bounds and limit, so the second event
                            // reflects the database, not the raw server list.
                            mergedNotificationList = MergeNotificationsAndPublishChangesToLocalDatabase(serverNotificationList,
                                                                                                        localNotificationList,
                                                                                                        createdBefore,
                                                                                                        adminOnlyNotifications: false,
                                                                                                        retrieveAnnouncementsOnly: false,
                                                                                                        limit: 10);
                            // The merge returns null when it hits any exception. In that case the
                            // second update is skipped and the view keeps the local result.
                            if (mergedNotificationList != null)
                            {
                                UpdateNotificationsView(mergedNotificationList, Status.Success, string.Empty);
                            }
                        }
                    }
                    catch (ServiceManagerError serviceError)
                    {
                        // When local items were already shown, a service failure is not reported,
                        // so the user keeps seeing cached data instead of an error.
                        if (localNotificationList != null
                            && localNotificationList.Count > 0)
                        {
                            return;
                        }
                        // The exception yields the API and status code, and GetErrorMessage turns
                        // that pair into the text the view shows.
                        Tuple<EnumRestApi, StatusCodes> errorInfo = serviceError.GetErrorInfo();
                        UpdateNotificationsView(null, Status.Failure, GetErrorMessage(errorInfo.Item1, errorInfo.Item2));
                    }
                    catch (DBManagerError dbError)
                    {
                        // Uses the same rule as the service catch above. Only when no local items
                        // were shown does the view receive a Failure, here with the database error
                        // text.
                        if (localNotificationList != null
                            && localNotificationList.Count > 0)
                        {
                            return;
                        }
                        UpdateNotificationsView(null, Status.Failure, dbError.getErrorText());
                    }
                });
        }

        /// <summary>
        /// Gets the announcement asyn.
        /// </summary>
        public void GetAnnouncements(DateTime createdBefore)
        {
            // Uses the same two-pass flow as GetNotifications, with retrieveAnnouncementsOnly set
            // to true and results sent through AnnouncementListener instead.
            Task.Run(async () =>
            {
                // Non-null and non-empty means cached announcements are on screen, and the later
                // error paths then stay silent.
                List<Notification> localAnnouncementList = null;
                try
                {
                    // The local read is also capped at 10 records, so one page of announcements
                    // comes from each createdBefore bound.
                    localAnnouncementList = DBAbstractionLayer.Instance().GetDefaultDB().GetNotifications(createdBefore,
                                                                                                          adminOnlyNotifications: false,
                                                                                                          retrieveAnnouncementsOnly: true,
                                                                                                          limit: 10);
                    if (localAnnouncementList != null
                        && localAnnouncementList.Count > 0)
                    {
                        UpdateAnnouncementView(localAnnouncementList, Status.Success, string.Empty);
                    }
                    else
                    {
                        // Fires Failure for both a null list and an empty one. The service pass
                        // may follow with a Success if the server has announcements.
                        UpdateAnnouncementView(localAnnouncementList, Status.Failure, LocResources.AnnouncementsNotFound);
                    }
                }
                catch (DBManagerError dbError)
                {
                }
                // Runs after a swallowed local database error too, with localAnnouncementList left
                // null.
                try
                {
                    NotificationServiceResponseEntity noticationServiceResponse = await ServiceAbstractionLayer.Instance()
                                                                                     .GetDefaultService()
                                                                                     .GetNotificationsForUser(createdBefore,
                                                                                                              adminOnlyNotifications: false,
                                                                                                              retrieveAnnouncementsOnly: true);
                    List<ServerNotificationEntity> serverAnnouncementList = null;
                    List<Notification> mergedAnnouncementList = null;
                    // Error text from the service stops this pass. The only extra report is a
                    // Failure sent when the local list was empty but not null.
                    if (!string.IsNullOrWhiteSpace(noticationServiceResponse.Error))
                    {
                        if (localAnnouncementList != null
                            && localAnnouncementList.Count == 0)
                        {
                            // mergedAnnouncementList has not been assigned yet, so the listener
                            // gets a null Result with the not-found message.
                            UpdateAnnouncementView(mergedAnnouncementList, Status.Failure, LocResources.AnnouncementsNotFound);
                        }
                        return;
                    }
                    else if (noticationServiceResponse.Notifications != null
                        && noticationServiceResponse.Notifications.Count > 0)
                    {
                        // Only a non-empty server list leads to the merge and a second Success
                        // event.
                        serverAnnouncementList = noticationServiceResponse.Notifications;
                        mergedAnnouncementList = MergeNotificationsAndPublishChangesToLocalDatabase(serverAnnouncementList,
                                                                                                    localAnnouncementList,
                                                                                                    createdBefore,
                                                                                                    adminOnlyNotifications: false,
                                                                                                    retrieveAnnouncementsOnly: true,
                                                                                                    limit: 10);
                        // A null result means the merge failed, and the earlier local view is
                        // kept.
                        if (mergedAnnouncementList != null)
                        {
                            UpdateAnnouncementView(mergedAnnouncementList, Status.Success, string.Empty);
                        }
                    }
                }
                catch (ServiceManagerError serviceError)
                {
                    // Errors stay hidden whenever cached announcements were already delivered.
                    if (localAnnouncementList != null
                        && localAnnouncementList.Count > 0)
                    {
                        return;
                    }
                    Tuple<EnumRestApi, StatusCodes> errorInfo = serviceError.GetErrorInfo();
                    // The error message is built from the API and status code pair that the
                    // service exception carries.
                    UpdateAnnouncementView(null, Status.Failure, GetErrorMessage(errorInfo.Item1, errorInfo.Item2));
                }
                catch (DBManagerError dbError)
                {
                    if (localAnnouncementList != null
                        && localAnnouncementList.Count > 0)
                    {
                        return;
                    }
                    // Reached only when nothing was shown from the local store.
                    UpdateAnnouncementView(null, Status.Failure, dbError.getErrorText());
                }
            });
        }

        /// <summary>
        /// Gets the new announcements asyn.
        /// </summary>
        public void GetNewAnnouncements()
        {
            // Refreshes all announcements from the server and then reports the unread flag. Every
            // exception is caught without any event, so on failure AnnouncementStatusListener is
            // simply not raised.
            Task.Run(async () =>
                {
                    try
                    {
                        // The flag pair (false, true) matches the pair passed to
                        // GetUnreadNotificationStatus below, so the fetch and the unread check
                        // cover the same set.
                        List<Notification> newAnnouncements = await ServiceAbstractionLayer.Instance()
                                                                     .GetDefaultService()
                                                                     .GetAllNotificationsForUser(false, true);
                        // The merge method calls SetNotifications with inserted records first and
                        // updated records second. Here no inserted list is given and every fetched
                        // record goes in the second position.
                        DBAbstractionLayer.Instance().GetDefaultDB().SetNotifications(null, newAnnouncements);
                        // The flag is read after the store is written, so it already includes the
                        // records that were just fetched.
                        bool unreadAnnouncementStatus = DBAbstractionLayer.Instance().GetDefaultDB().GetUnreadNotificationStatus(false, true);
                        UpdateAnnouncementStatus(unreadAnnouncementStatus);
                    }
                    catch (ServiceManagerError serviceError)
                    {
                    }
                    catch (DBManagerError dbError)
                    {
                    }
                    catch (Exception ex)
                    {
                    }
                });
        }

        /// <summary>
        /// Gets the new notifications asyn.
        /// </summary>
        public void GetNewNotifications()
        {
            // Uses the same refresh-then-report flow as GetNewAnnouncements, with (false, false)
            // for both the fetch and the unread check.
            Task.Run(async () =>
                {
                    try
                    {
                        List<Notification> newNotifications = await ServiceAbstractionLayer.Instance().GetDefaultService().GetAllNotificationsForUser(false, false);
                        DBAbstractionLayer.Instance().GetDefaultDB().SetNotifications(null, newNotifications);
                        // The unread status comes from the database, not from the fetched list, so
                        // it also covers records stored earlier.
                        bool unreadNotificationStatus = DBAbstractionLayer.Instance().GetDefaultDB().GetUnreadNotificationStatus(false, false);
                        UpdateNotificationStatus(unreadNotificationStatus);
                    }
                    catch (ServiceManagerError serviceError)
                    {
                    }
                    catch (DBManagerError dbError)
                    {
                    }
                    catch (Exception ex)
                    {
                    }
                });
        }

        /// <summary>
        /// Reads local data only, with no network call. A database error raises no event at all.
        /// </summary>
        public void GetUnreadAnnouncementsStatus()
        {
            Task.Run(() =>
                {
                    try
                    {
                        bool unreadAnnouncementStatus = DBAbstractionLayer.Instance().GetDefaultDB().GetUnreadNotificationStatus(false, true);
                        UpdateAnnouncementStatus(unreadAnnouncementStatus);
                    }
                    catch (DBManagerError dbError)
                    {
                    }
                });
        }

        /// <summary>
        /// The local-only counterpart for notifications, using the (false, false) flags.
        /// </summary>
        public void GetUnreadNotificationsStatus()
        {
            Task.Run(() =>
                {
                    try
                    {
                        bool unreadNotificationStatus = DBAbstractionLayer.Instance().GetDefaultDB().GetUnreadNotificationStatus(false, false);
                        UpdateNotificationStatus(unreadNotificationStatus);
                    }
                    catch (DBManagerError dbError)
                    {
                    }
                });
        }

        public void SetLoginObjectType(IClientLoginManager loginObject)
        {
            this.loginObject = loginObject;
        }

        /// <summary>
        /// Syncs the notifications.
        /// </summary>
        /// <returns>The notifications.</returns>
        public async Task<Status> SyncOfflineNotifications()
        {
            // Unlike the other public methods, this one returns an awaitable Status, so callers
            // can wait for the sync to finish.
            return await Task.Run(async () =>
                {
                    // Starts as Failure and changes only on the two success paths, so any caught
                    // exception makes the method return Failure.
                    Status notificationSyncStatus = Status.Failure;
                    try
                    {
                        List<NotificationStatusUpdate> notificationsToBeSynced = DBAbstractionLayer.Instance().GetDefaultDB().GetAllUnsyncedNotifications();
                        // With nothing pending, the method returns Success without any service
                        // call.
                        if (notificationsToBeSynced.Count == 0)
                        {
                            notificationSyncStatus = Status.Success;
                            return notificationSyncStatus;
                        }
                        var response = await ServiceAbstractionLayer.Instance().GetDefaultService().UpdateNotificationStatus(notificationsToBeSynced);
                        List<int> syncedNotificationNotificationIds = new List<int>();
                        // Only entries whose Status is true count as synced. For example, if three
                        // updates are sent and the server confirms two, only those two ids are
                        // cleared.
                        foreach (var notificationStatus in response)
                        {
                            if (notificationStatus.Status)
                            {
                                syncedNotificationNotificationIds.Add(notificationStatus._id);
                            }
                        }
                        // Unconfirmed ids keep their not-synced state, so a later call to this
                        // method sends them again.
                        DBAbstractionLayer.Instance().GetDefaultDB().ClearNotificationSyncState(syncedNotificationNotificationIds);
                        // The result is Success even when some entries were rejected, because
                        // success here means the exchange finished, not that every update was
                        // accepted.
                        notificationSyncStatus = Status.Success;
                    }
                    catch (ServiceManagerError serviceError)
                    {
                    }
                    catch (DBManagerError dbError)
                    {
                    }
                    catch (Exception ex)
                    {
                        // Only exceptions other than the service and database error types are
                        // logged. Those two types fall through silently with Failure.
                        ExceptionHandler.HandleException("Error syncing notifications: ", ex);
                    }
                    return notificationSyncStatus;
                });
        }

        /// <summary>
        /// Pushs the notification status to server async.
        /// </summary>
        /// <param name="notifications">Notifications.</param>
        public void UpdateNotificationStatus(List<Notification> notifications)
        {
            // Fire-and-forget: the caller gets no result, and any failure leaves the records
            // marked not synced for SyncOfflineNotifications.
            Task.Run(async () =>
                {
                    // A null or empty list returns before anything is written, so no sync rows are
                    // created.
                    if (notifications == null
                        || notifications.Count == 0)
                    {
                        return;
                    }
                    List<NotificationStatusUpdate> notificationsToBeSynced = new List<NotificationStatusUpdate>();
                    try
                    {
                        foreach (var notification in notifications)
                        {
                            // Copies the local row id, the notification id and the status, cast to
                            // NotificationStatus. The returned _id values are what
                            // ClearNotificationSyncState receives.
                            notificationsToBeSynced.Add(new NotificationStatusUpdate
                            {
                                _id = notification._id,
                                Status = (NotificationStatus)notification.Status,
                                NotificationId = notification.NotificationId
                            });
                        }
                        // The updates are stored as NotSynced before the network call, so a failed
                        // or interrupted push still leaves them for SyncOfflineNotifications to
                        // retry.
                        DBAbstractionLayer.Instance().GetDefaultDB().UpdateNotificationStatus(notificationsToBeSynced, SyncState.NotSynced);
                        var response = await ServiceAbstractionLayer.Instance().GetDefaultService().UpdateNotificationStatus(notificationsToBeSynced);
                        List<int> syncedNotificationNotificationIds = new List<int>();
                        foreach (var notificationStatus in response)
                        {
                            if (notificationStatus.Status)
                            {
                                syncedNotificationNotificationIds.Add(notificationStatus._id);
                            }
                        }
                        // Clears the sync state only for the ids the server reported as
                        // successful. The others remain pending.
                        DBAbstractionLayer.Instance().GetDefaultDB().ClearNotificationSyncState(syncedNotificationNotificationIds);
                    }
                    catch (ServiceManagerError serviceError)
                    {
                    }
                    catch (DBManagerError dbError)
                    {
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException("Error updating notification status: ", ex);
                    }
                });
        }

        /// <summary>
        /// Updates the notification view
        /// </summary>
        /// <param name="notificationList">
        ///  Passes notifications list stored in local device database.
        /// </param>
        /// <param name="CurrentStatus">
        ///  Passes success/failure status to view.
        /// </param>
        /// <param name="errorMsg">
        ///  Passes error message to view.
        /// </param>
        private void UpdateNotificationsView(List<Notification> notificationList, Status CurrentStatus, string errorMsg)
        {
            // Result stays null unless a list is given, so listeners can tell a null list (null
            // Result) from an empty one (an empty collection).
            ViewEventArgs<Notification> viewParams = new ViewEventArgs<Notification> { Result = null };
            if (notificationList != null)
            {
                // The collection is built from the list's elements, so later changes to the list
                // itself do not show in it.
                viewParams.Result = new System.Collections.ObjectModel.ObservableCollection<Notification>(notificationList);
            }
            viewParams.Status = CurrentStatus;
            viewParams.ErrorText = errorMsg;
            // With no subscribers, the update is dropped and nothing is queued for later.
            if (NotificationListener != null)
            {
                NotificationListener(this, viewParams);
            }
        }

        /// <summary>
        /// This overload takes a bool and is private. It only wraps the flag for
        /// NotificationStatusListener, while the public overload pushes list updates to the server.
        /// </summary>
        private void UpdateNotificationStatus(bool notificationStatus)
        {
            ViewStatusArgs viewParams = new ViewStatusArgs
            {
                CurrentStatus = notificationStatus
            };
            if (NotificationStatusListener != null)
            {
                NotificationStatusListener(this, viewParams);
            }
        }

        /// <summary>
        /// Updates the Announcement view
        /// </summary>
        /// <param name="announcementList">
        ///  Passes announcements list stored in local device database.
        /// </param>
        /// <param name="CurrentStatus">
        ///  Passes success/failure status to view.
        /// </param>
        /// <param name="errorMsg">
        ///  Passes error message to view.
        /// </param>
        private void UpdateAnnouncementView(List<Notification> announcementList, Status CurrentStatus, string errorMsg)
        {
            // Builds the same kind of arguments as UpdateNotificationsView, with a null Result
            // when the list is null.
            ViewEventArgs<Notification> viewParams = new ViewEventArgs<Notification> { Result = null };
            if (announcementList != null)
            {
                viewParams.Result = new System.Collections.ObjectModel.ObservableCollection<Notification>(announcementList);
            }
            viewParams.Status = CurrentStatus;
            viewParams.ErrorText = errorMsg;
            // Only current AnnouncementListener subscribers receive the result.
            if (AnnouncementListener != null)
            {
                AnnouncementListener(this, viewParams);
            }
        }

        /// <summary>
        /// Raises AnnouncementStatusListener with the unread-announcement flag, and does nothing
        /// when there are no subscribers.
        /// </summary>
        private void UpdateAnnouncementStatus(bool announcementStatus)
        {
            ViewStatusArgs viewParams = new ViewStatusArgs
            {
                CurrentStatus = announcementStatus
            };
            if (AnnouncementStatusListener != null)
            {
                AnnouncementStatusListener(this, viewParams);
            }
        }

        /// <summary>
        /// Passes a list of data returned from service and compares it with the list of data present in device.
        /// Any new records are inserted into device database and any records whose data has changed are updated
        /// in device database
        /// </summary>
        /// <param name="serverNotificationList">
        ///  Passes list of data fetched from service.
        /// </param>
        /// <param name="localNotificationList">
        ///  Passes list of data fetched from device database.
        /// </param>
        /// <param name="createdBefore">
        ///  Passes chunk size (upper bound)
        /// </param>
        /// <param name="adminOnlyNotifications">
        ///  Passes whether admin only notifications are to be fetched or not
        /// </param>
        /// <param name="retrieveAnnouncementsOnly">
        ///  Passes whether announcements alone are to be fetched or not
        /// </param>
        /// <param name="limit">
        ///  Passes maximum number of records to be fetched
        /// </param>
        /// <returns>
        ///  Returns a list of merged data with both local changes and updated service data.
        /// </returns>
        private List<Notification> MergeNotificationsAndPublishChangesToLocalDatabase(List<ServerNotificationEntity> serverNotificationList,
                                                                                      List<Notification> localNotificationList,
                                                                                      DateTime createdBefore,
                                                                                      bool adminOnlyNotifications,
                                                                                      bool retrieveAnnouncementsOnly,
                                                                                      int limit)
        {
            // Server records not found locally go into the inserted list. Server records that
            // differ from their local copy go into the updated list, and unchanged ones are
            // dropped.
            List<Notification> insertedNotificationList = new List<Notification>();
            List<Notification> updatedNotificationList = new List<Notification>();
            List<Notification> mergedNotificationList = new List<Notification>();
            try
            {
                // For example, with server ids {1,2,3} and local ids {2,3}, where only 3 differs,
                // record 1 is inserted, 3 is updated with its local _id and 2 is skipped.
                foreach (var serverNotification in serverNotificationList)
                {
                    // Records are matched by NotificationId, not by the local _id. A null local
                    // list sends every server record to the insert list.
                    if (localNotificationList == null
                        || !localNotificationList.Any(notification => notification.NotificationId == serverNotification.NotificationId))
                    {
                        insertedNotificationList.Add(new Notification(serverNotification));
                    }
                    else
                    {
                        // If local records repeat a NotificationId, only the first one is compared
                        // and its _id is kept.
                        var localNotification = localNotificationList.FirstOrDefault(notification => notification.NotificationId == serverNotification.NotificationId);
                        // Skipping relies on the server entity's Equals against the local
                        // Notification, so records it reports as equal cause no write.
                        if (!serverNotification.Equals(localNotification))
                        {
                            updatedNotificationList.Add(GetNotificationElementFromUpdatedServerElement(serverNotification, localNotification));
                        }
                    }
                }
                // Inserts and updates go to the database in a single call, and both lists may be
                // empty.
                DBAbstractionLayer.Instance().GetDefaultDB().SetNotifications(insertedNotificationList, updatedNotificationList);
                // Re-reads with the caller's filters and limit, so the returned list holds what is
                // now stored. This includes local records the server did not send, capped at the
                // limit.
                mergedNotificationList = DBAbstractionLayer.Instance().GetDefaultDB().GetNotifications(createdBefore,
                                                                                                        adminOnlyNotifications,
                                                                                                        retrieveAnnouncementsOnly,
                                                                                                        limit: limit);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("MergeNotificationsAndPublishChangesToLocalDatabase: ", ex);
                // Returns null on any failure, and the callers then skip their second view update.
                mergedNotificationList = null;
            }
            return mergedNotificationList;
        }

        /// <summary>
        /// Builds a notification from the server element, keeping the local record id.
        /// </summary>
        /// <returns>Notification element</returns>
        private Notification GetNotificationElementFromUpdatedServerElement(ServerNotificationEntity serverNotification, Notification notification)
        {
            // The server's field values are used with the local primary key, so the database
            // update targets the existing row instead of adding a new one.
            Notification updatedNotification = new Notification(serverNotification)
            {
                _id = notification._id
            };
            return updatedNotification;
        }
    }
}
