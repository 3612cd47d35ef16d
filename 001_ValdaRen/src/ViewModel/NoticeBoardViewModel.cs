/*
 * Drives the notice board list. Nothing is fetched until the courses view model reports that
 * courses are fetched; the client manager then returns announcements through a callback. Each
 * result is marshalled to the main thread, merged into the bound collection by NotificationId,
 * parsed, sorted newest first and scanned for unread items. Paging requests items from the
 * CreateDateTime of the last item shown. Pull-to-refresh clears the list and reloads, and
 * OnViewDisappear unregisters both result callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
    /// <summary>
    /// Holds loading, refreshing and error state for the view. IsLoading comes from
    /// ActivityIndicatorBase and stays true until the first result callback runs.
    /// </summary>
    class NoticeBoardViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        private bool isRefreshing;
        private ObservableCollectionExtended<Notification> noticeBoardAnnouncements;
        private string errorMessage;
        private bool errorMessageVisible;
        /// <summary>
        /// Set when a show-more page fails or comes back empty. While it is true,
        /// ShowMoreAnnouncements does nothing, and only pull-to-refresh clears it.
        /// </summary>
        private bool GetMoreAnnouncementsError;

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

        public NoticeBoardViewModel()
        {
            IsLoading = true;
            OnRefreshCommand = new Command(OnAnnouncementListPullToRefresh);
            NoticeBoardAnnouncements = new ObservableCollectionExtended<Notification>();
            iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            // Announcements are first requested only after CoursesViewModel sends
            // fetchCoursesComplete. The handler unsubscribes itself, so a later message does not
            // start another fetch from this instance.
            MessagingCenter.Subscribe<CoursesViewModel>(this, "fetchCoursesComplete", (CoursesViewModel sender) =>
            {
                MessagingCenter.Unsubscribe<CoursesViewModel>(this, "fetchCoursesComplete");
                GetAnnouncements();
            });
        }

        /// <summary>
        /// Clears the list and both error flags before fetching, so the result takes the empty-list
        /// branch of OnAnnouncementResult and paging is allowed again. IsRefreshing is reset by the
        /// result callback, or here if a step throws.
        /// </summary>
        private void OnAnnouncementListPullToRefresh(object obj)
        {
            try
            {
                IsRefreshing = true;
                NoticeBoardAnnouncements.Clear();
                ErrorMessageVisible = false;
                GetMoreAnnouncementsError = false;
                GetAnnouncements();
            }
            catch (Exception e)
            {
                IsRefreshing = false;
                ExceptionHandler.HandleException("Error in " + nameof(NoticeBoardViewModel) + "." + nameof(OnAnnouncementListPullToRefresh) + ": ", e);
            }
        }

        /// <summary>
        /// Unread items at the time of the last merge. It is rebuilt after each successful result
        /// and by UpdateAnnouncementsReadState.
        /// </summary>
        public List<Notification> unReadAnnouncements { get; set; }

        public ObservableCollectionExtended<Notification> NoticeBoardAnnouncements
        {
            get => noticeBoardAnnouncements;
            set
            {
                noticeBoardAnnouncements = value;
                RaisePropertyChanged(nameof(NoticeBoardAnnouncements));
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

        private IClientConfigurationManager iClientConfigurationManager { get; set; }

        /// <summary>
        /// Passes the current UTC time with OnAnnouncementResult as the callback. The items arrive
        /// through that callback rather than as a return value.
        /// </summary>
        public void GetAnnouncements()
        {
            iClientConfigurationManager.GetAnnouncements(DateTime.UtcNow, OnAnnouncementResult);
        }

        public void OnAnnouncementResult(object sender, ViewEventArgs<Notification> viewEventArgs)
        {
            // The callback can arrive off the UI thread, so bound properties and the collection
            // are changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;
                IsRefreshing = false;

                // There are three outcomes. Received items are merged. Success with no items shows
                // the not-found message only while the list is empty, leaving shown items
                // untouched. Failure shows the server error text even when items are already
                // listed.
                if (viewEventArgs.Status == EnumHelper.Status.Success)
                {
                    if (viewEventArgs.Result != null && viewEventArgs.Result.Count > 0)
                    {
                        // A non-empty list means earlier items are shown, so incoming items are
                        // merged by NotificationId rather than added as a block.
                        if (NoticeBoardAnnouncements.Count != 0)
                        {
                            CompareAndUpdateNotificationList(viewEventArgs.Result);
                        }
                        else
                        {
                            NoticeBoardAnnouncements.AddRange(viewEventArgs.Result);
                        }
                        NotificaitonHelper.ParseNotificationDetails(NoticeBoardAnnouncements);
                        // Merging appends at the end, so the whole list is re-sorted newest first
                        // by CreateDateTime. This order is what makes Last() in
                        // ShowMoreAnnouncements the oldest item.
                        var SortedListCompleted = new ObservableCollectionExtended<Notification>(NoticeBoardAnnouncements.OrderByDescending(n => n.CreateDateTime));
                        NoticeBoardAnnouncements.Reset(SortedListCompleted);
                        unReadAnnouncements = NoticeBoardAnnouncements.Where(n => n.Status == (int)EnumHelper.NotificationStatus.Unread).ToList();
                        ErrorMessageVisible = false;
                    }
                    else if (NoticeBoardAnnouncements.Count == 0)
                    {
                        ErrorMessageVisible = true;
                        ErrorMessage = AppResource.AnnouncementsNotFound;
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
        /// Marks every unread announcement as Read locally and reports them in one
        /// UpdateNotificationStatus call; with none unread, no call is made. The unread list is
        /// drawn from the same collection, so the lookup by NotificationId finds an item.
        /// </summary>
        public void UpdateAnnouncementsReadState()
        {
            unReadAnnouncements = NoticeBoardAnnouncements.Where(n => n.Status == (int)EnumHelper.NotificationStatus.Unread).ToList();
            if (unReadAnnouncements != null && unReadAnnouncements.Count > 0)
            {
                foreach (var notification in unReadAnnouncements)
                {
                    notification.Status = (int)EnumHelper.NotificationStatus.Read;
                    NoticeBoardAnnouncements.FirstOrDefault(n => n.NotificationId == notification.NotificationId).Status = (int)EnumHelper.NotificationStatus.Read;
                }
                iClientConfigurationManager.UpdateNotificationStatus(unReadAnnouncements);
            }
        }

        /// <summary>
        /// Changes the given item in place to ActionPerformed and reports it as a one-item list.
        /// The unread list is not recomputed.
        /// </summary>
        public void UpdateActionPerformedState(Notification notification)
        {
            notification.Status = (int)EnumHelper.NotificationStatus.ActionPerformed;
            iClientConfigurationManager.UpdateNotificationStatus(new List<Notification> { notification });
        }

        /// <summary>
        /// Pages only when something is shown and no earlier page failed or came back empty. It
        /// unregisters the initial-result callback, then requests from the CreateDateTime of the
        /// last (oldest) item, with OnShowMoreResult as the callback.
        /// </summary>
        public void ShowMoreAnnouncements()
        {
            if (NoticeBoardAnnouncements.Count > 0 && !GetMoreAnnouncementsError)
            {
                iClientConfigurationManager.UnregisterAnnouncementsListener(OnAnnouncementResult);
                DateTime lastCreateDateTime = NoticeBoardAnnouncements.Last().CreateDateTime;
                iClientConfigurationManager.GetAnnouncements(lastCreateDateTime, OnShowMoreResult);
            }
        }

        /// <summary>
        /// Unlike OnAnnouncementResult, it leaves IsRefreshing alone and never shows the inline
        /// error. An empty or failed page sets GetMoreAnnouncementsError and shows a toast instead.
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
                        NotificaitonHelper.ParseNotificationDetails(NoticeBoardAnnouncements);
                        var SortedListCompleted = new ObservableCollectionExtended<Notification>(NoticeBoardAnnouncements.OrderByDescending(n => n.CreateDateTime));
                        NoticeBoardAnnouncements.Reset(SortedListCompleted);
                        unReadAnnouncements = NoticeBoardAnnouncements.Where(n => n.Status == (int)EnumHelper.NotificationStatus.Unread).ToList();
                    }
                    else
                    {
                        GetMoreAnnouncementsError = true;
                        DependencyService.Get<IToastImpl>().ShowToast(AppResource.NoMoreAnnouncementsNotFound, false);
                    }
                }
                else
                {
                    GetMoreAnnouncementsError = true;
                    DependencyService.Get<IToastImpl>().ShowToast(AppResource.NoMoreAnnouncementsNotFound, false);
                }
            });
        }

        /// <summary>
        /// Replaces each local item whose NotificationId matches a server item and appends the
        /// rest; the sort that follows fixes the order. Example: local [A(1), B(2)] and server
        /// [B'(2), C(3)] give [A, B', C].
        /// </summary>
        private void CompareAndUpdateNotificationList(ObservableCollection<Notification> ServerNotification)
        {
            foreach (Notification notification in ServerNotification)
            {
                if (NoticeBoardAnnouncements.Any(n => n.NotificationId == notification.NotificationId))
                {
                    var localMatchNotification = NoticeBoardAnnouncements.Where(n => n.NotificationId == notification.NotificationId).FirstOrDefault();
                    NoticeBoardAnnouncements.Remove(localMatchNotification);
                    NoticeBoardAnnouncements.Add(notification);
                }
                else
                    NoticeBoardAnnouncements.Add(notification);
            }
        }

        /// <summary>
        /// Unregisters both callbacks, so results arriving after the view is gone no longer update
        /// this instance.
        /// </summary>
        public void OnViewDisappear()
        {
            iClientConfigurationManager.UnregisterAnnouncementsListener(OnAnnouncementResult);
            iClientConfigurationManager.UnregisterAnnouncementsListener(OnShowMoreResult);
        }
    }
}
