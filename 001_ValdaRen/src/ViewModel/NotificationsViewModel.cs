/*
 * Drives the notifications list. A fetch starts from the constructor on a background task, and
 * results come back through callbacks that run their work on the main thread. Each successful
 * result is merged into the bound collection by NotificationId, parsed, sorted newest first and
 * scanned for unread items. The initial fetch and the show-more fetch each unregister the other's
 * callback before requesting. Pull-to-refresh clears the list and reloads, and OnViewDisappear
 * unregisters both callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using Xamarin.Forms;

namespace ValdaRen.ViewModel
{
    class NotificationsViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        private bool isRefreshing;
        private ObservableCollectionExtended<Notification> notifications;
        private bool errorMessageVisible;
        private string errorMessage;
        /// <summary>
        /// Becomes true when a show-more page fails or is empty, and then blocks
        /// ShowMoreNotifications. Pull-to-refresh sets it back to false.
        /// </summary>
        private bool GetMoreNotificationsError;

        public ICommand OnRefreshCommand { get; private set; }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        public NotificationsViewModel()
        {
            IsLoading = true;
            OnRefreshCommand = new Command(OnNotificationListPullToRefresh);
            Notifications = new ObservableCollectionExtended<Notification>();
            // Starts as an empty list, so it is not null before the first result arrives.
            UnReadNotifications = new List<Notification>();
            IClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            // The fetch only registers a callback and issues the request; items appear when
            // OnNotificationsResult runs.
            Task.Run(async () => { await Getnotifications(); });
        }

        /// <summary>
        /// Empties the list and re-enables paging, then reloads. ErrorMessageVisible is left as it
        /// is until the result callback sets it. If anything throws, the spinner is stopped here
        /// and the exception goes to ExceptionHandler.
        /// </summary>
        private async void OnNotificationListPullToRefresh(object obj)
        {
            try
            {
                IsRefreshing = true;
                Notifications.Clear();
                GetMoreNotificationsError = false;
                await Getnotifications();
            }
            catch (Exception e)
            {
                IsRefreshing = false;
                ExceptionHandler.HandleException("Error in " + nameof(NotificationsViewModel) + "." + nameof(OnNotificationListPullToRefresh) + ": ", e);
            }
        }

        /// <summary>
        /// Unregisters OnShowMoreResult before requesting with OnNotificationsResult, so the two
        /// fetch kinds do not have both callbacks registered at once.
        /// </summary>
        private async Task Getnotifications()
        {
            IClientConfigurationManager.UnregisterNotificationsListener(OnShowMoreResult);
            IClientConfigurationManager.GetNotifications(DateTime.UtcNow, OnNotificationsResult); //Does not uses CreateDateTime to ensure updated list.
        }

        public List<Notification> UnReadNotifications { get; set; }

        public ObservableCollectionExtended<Notification> Notifications
        {
            get => notifications;
            set
            {
                notifications = value;
                RaisePropertyChanged(nameof(Notifications));
            }
        }

        public bool ErrorMessageVisible
        {
            get => errorMessageVisible;
            set
            {
                errorMessageVisible = value;
                RaisePropertyChanged(nameof(ErrorMessageVisible));
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        private IClientConfigurationManager IClientConfigurationManager { get; set; }

        public void OnNotificationsResult(object sender, ViewEventArgs<Notification> viewEventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;
                IsRefreshing = false;

                // Received items are merged or added. Success with no items sets
                // NotificationsNotFound only while the list is empty. Failure shows ErrorText even
                // over a list that is already shown.
                if (viewEventArgs.Status == EnumHelper.Status.Success)
                {
                    if (viewEventArgs.Result != null && viewEventArgs.Result.Count > 0)
                    {
                        // An empty list, as after a refresh or on first load, takes AddRange.
                        // Otherwise entries with a matching NotificationId are replaced.
                        if (Notifications.Count != 0)
                        {
                            CompareAndUpdateNotificationList(viewEventArgs.Result);
                        }
                        else
                        {
                            Notifications.AddRange(viewEventArgs.Result);
                        }

                        NotificaitonHelper.ParseNotificationDetails(Notifications);
                        // Re-sorted newest first because merging appends at the end.
                        // ShowMoreNotifications relies on Last() being the oldest item.
                        var SortedListCompleted = new ObservableCollectionExtended<Notification>(Notifications.OrderByDescending(n => n.CreateDateTime));
                        Notifications.Reset(SortedListCompleted);
                        UnReadNotifications = Notifications.Where(n => n.Status == (int)EnumHelper.NotificationStatus.Unread).ToList();
                        ErrorMessageVisible = false;
                    }
                    else if (Notifications.Count == 0)
                    {
                        ErrorMessageVisible = true;
                        ErrorMessage = AppResource.NotificationsNotFound;
                    }
                }
                else
                {
                    ErrorMessageVisible = true;
                    ErrorMessage = viewEventArgs.ErrorText;
                }
            });
        }

        /// <summary>
        /// Flips each unread item to Read and reports the batch in one UpdateNotificationStatus
        /// call; nothing is sent if none are unread. The items come from Notifications itself, so
        /// the FirstOrDefault lookup matches.
        /// </summary>
        public void UpdateNotificationsReadState()
        {
            UnReadNotifications = Notifications.Where(n => n.Status == (int)EnumHelper.NotificationStatus.Unread).ToList();
            if (UnReadNotifications != null && UnReadNotifications.Count > 0)
            {
                foreach (var notification in UnReadNotifications)
                {
                    notification.Status = (int)EnumHelper.NotificationStatus.Read;
                    Notifications.FirstOrDefault(n => n.NotificationId == notification.NotificationId).Status = (int)EnumHelper.NotificationStatus.Read;
                }
                IClientConfigurationManager.UpdateNotificationStatus(UnReadNotifications);
            }
        }

        /// <summary>
        /// Changes the passed item in place to ActionPerformed and reports it as a one-item list.
        /// </summary>
        public void UpdateActionPerformedState(Notification notification)
        {
            notification.Status = (int)EnumHelper.NotificationStatus.ActionPerformed;
            IClientConfigurationManager.UpdateNotificationStatus(new List<Notification> { notification });
        }

        /// <summary>
        /// Skipped when the list is empty or an earlier page ended paging. Otherwise it removes the
        /// initial-fetch callback and requests from the CreateDateTime of the oldest shown item,
        /// which is last after the descending sort.
        /// </summary>
        public void ShowMoreNotifications()
        {
            if (Notifications.Count > 0 && !GetMoreNotificationsError)
            {
                IClientConfigurationManager.UnregisterNotificationsListener(OnNotificationsResult);
                DateTime lastCreateDateTime = Notifications.Last().CreateDateTime;
                IClientConfigurationManager.GetNotifications(lastCreateDateTime, OnShowMoreResult);
            }
        }

        /// <summary>
        /// A successful page hides the inline error and merges its items. An empty or failed page
        /// only sets GetMoreNotificationsError and shows a toast, so further paging stops until a
        /// refresh. IsRefreshing is not touched.
        /// </summary>
        public void OnShowMoreResult(object sender, ViewEventArgs<Notification> viewEventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;

                if (viewEventArgs.Status == EnumHelper.Status.Success)
                {
                    ErrorMessageVisible = false;
                    if (viewEventArgs.Result != null && viewEventArgs.Result.Count > 0)
                    {
                        CompareAndUpdateNotificationList(viewEventArgs.Result);
                        NotificaitonHelper.ParseNotificationDetails(Notifications);
                        var SortedListCompleted = new ObservableCollectionExtended<Notification>(Notifications.OrderByDescending(n => n.CreateDateTime));
                        Notifications.Reset(SortedListCompleted);
                        UnReadNotifications = Notifications.Where(n => n.Status == (int)EnumHelper.NotificationStatus.Unread).ToList();
                    }
                    else
                    {
                        GetMoreNotificationsError = true;
                        DependencyService.Get<IToastImpl>().ShowToast(AppResource.NoMoreNotificationsNotFound, false);
                    }
                }
                else
                {
                    GetMoreNotificationsError = true;
                    DependencyService.Get<IToastImpl>().ShowToast(AppResource.NoMoreNotificationsNotFound, false);
                }
            });
        }

        /// <summary>
        /// For each server item, a local entry with the same NotificationId is removed and the
        /// server copy appended; unmatched items are appended. Example: local [X(5)] plus server
        /// [X'(5), Y(6)] gives [X', Y] before sorting.
        /// </summary>
        private void CompareAndUpdateNotificationList(ObservableCollection<Notification> ServerNotification)
        {
            foreach (Notification notification in ServerNotification)
            {
                if (Notifications.Any(n => n.NotificationId == notification.NotificationId))
                {
                    var localMatchNotification = Notifications.Where(n => n.NotificationId == notification.NotificationId).FirstOrDefault();
                    Notifications.Remove(localMatchNotification);
                    Notifications.Add(notification);
                }
                else
                    Notifications.Add(notification);
            }
        }

        /// <summary>
        /// Drops both result callbacks when the view goes away.
        /// </summary>
        public void OnViewDisappear()
        {
            IClientConfigurationManager.UnregisterNotificationsListener(OnNotificationsResult);
            IClientConfigurationManager.UnregisterNotificationsListener(OnShowMoreResult);
        }
    }
}
