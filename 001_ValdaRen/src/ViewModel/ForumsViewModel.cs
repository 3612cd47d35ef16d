/*
 * Loads, merges and posts forum comments for one course item and exposes them for data binding,
 * along with the forum title, the user's avatar and the error and empty states. The constructor
 * starts loading by asking the default client for the lesson's comments, with ForumCommentsResult
 * as the callback. Pull-to-refresh and GetForumCommentsForLessonFromService send the same request.
 * Results from fetching, posting and reply updates all go through UpdateCommentDataForUI, so
 * CommentsList is updated in place rather than rebuilt. Callbacks move to the main thread before
 * touching bound properties, and a token failure is raised through ShowLoginViewOnTokenFailure
 * instead of being shown as an error message.
 */
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using System.Windows.Input;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// Forums view model.
    /// </summary>
    internal class ForumsViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        /// <summary>
        /// Signature for ShowLoginViewOnTokenFailure; both places in this class that raise the
        /// event pass true.
        /// </summary>
        public delegate void ShowLoginView(object sender, bool showLoginView);
        /// <summary>
        /// Raised from the comments callback and the submit callback when the client reports
        /// RefreshTokenFailure; with no subscriber the failure produces no visible change.
        /// </summary>
        public event ShowLoginView ShowLoginViewOnTokenFailure;

        /// <summary>
        /// Default client from ClientAbstractionLayer, set once in the constructor; all fetching,
        /// posting and listener unregistration in this class goes through it.
        /// </summary>
        readonly IClientConfigurationManager iClientConfigurationManager;

        /// <summary>
        /// Starts as the same object as courseItem; PostForumCommentOrReply reads its Id, while
        /// loading and refreshing use the readonly courseItem.
        /// </summary>
        public CourseItem CurrentCourseItem;
        ObservableCollectionExtended<ForumComment> commentsList;
        /// <summary>
        /// currentCommentForReply and isReplyOnExistingComment are only stored here and raise
        /// change notifications; the constructor reads forumHead directly to decide whether a
        /// lesson-name lookup is needed.
        /// </summary>
        ForumComment currentCommentForReply; bool isReplyOnExistingComment; string forumHead;
        bool errorMessageVisible;
        string errorMessage;
        bool emptyMessageVisible;
        bool isRefreshing;

        public ObservableCollectionExtended<ForumComment> CommentsList
        {
            get { return commentsList; }
            set
            {
                commentsList = value;
                RaisePropertyChanged(nameof(CommentsList));
            }
        }
        public ForumComment CurrentCommentForReply
        {
            get { return currentCommentForReply; }
            set
            {
                currentCommentForReply = value;
                RaisePropertyChanged(nameof(CurrentCommentForReply));
            }
        }
        public string ForumHead
        {
            get { return forumHead; }
            set
            {
                forumHead = value;
                RaisePropertyChanged(nameof(ForumHead));
            }
        }
        public bool IsReplyOnExistingComment
        {
            get { return isReplyOnExistingComment; }
            set
            {
                isReplyOnExistingComment = value;
                RaisePropertyChanged(nameof(IsReplyOnExistingComment));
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
        public bool EmptyMessageVisible
        {
            get => emptyMessageVisible;
            set
            {
                emptyMessageVisible = value;
                RaisePropertyChanged(nameof(EmptyMessageVisible));
            }
        }
        /// <summary>
        /// Backing store for ProfilePicUrl; it is a private auto-property, so setting it directly
        /// raises no change notification, while the public setter does.
        /// </summary>
        private string profilePicUrl { get; set; }
        public string ProfilePicUrl
        {
            get { return profilePicUrl; }
            set
            {
                profilePicUrl = value;
                RaisePropertyChanged(nameof(ProfilePicUrl));
            }
        }

        /// <summary>
        /// Gets the on refresh command.
        /// </summary>
        /// <value>The on refresh command.</value>
        public ICommand OnRefreshCommand { get; private set; }

        /// <summary>
        /// Set to true by pull-to-refresh and cleared in ForumCommentsResult or when starting the
        /// refresh throws; GetForumCommentsForLessonFromService reads it to decide whether to raise
        /// IsLoading.
        /// </summary>
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        readonly CourseItem courseItem;

        public ForumsViewModel(CourseItem courseItem)
        {
            this.courseItem = courseItem;
            CommentsList = new ObservableCollectionExtended<ForumComment>();
            OnRefreshCommand = new Command(OnCommentsListPullToRefresh);
            ForumHead = courseItem.Title;
            CurrentCourseItem = courseItem;

            //create instance of client configuration manager
            iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            // IsLoading is raised before the request is sent, so the indicator shows until
            // ForumCommentsResult clears it.
            IsLoading = true;
            GetUserDetails();
            iClientConfigurationManager.GetForumCommentsForLesson(courseItem.Id, ForumCommentsResult);
            // If the course title was null or empty, the client's lesson name for the same Id is
            // used as the header instead.
            if (string.IsNullOrEmpty(forumHead))
            {
                if (courseItem != null)
                {
                    ForumHead = iClientConfigurationManager.GetLessonName(courseItem.Id);
                }
            }
        }


        /// <summary>
        /// Raises the pull to refresh call for comments list event.
        /// </summary>
        /// <param name="obj">Object.</param>
        async void OnCommentsListPullToRefresh(object obj)
        {
            // Only exceptions thrown while starting the request are caught here; a failed fetch
            // reported through the callback is handled in ForumCommentsResult, which also clears
            // IsRefreshing.
            try
            {
                IsRefreshing = true;
                iClientConfigurationManager.GetForumCommentsForLesson(courseItem.Id, ForumCommentsResult);
            }
            catch (Exception ex)
            {
                IsRefreshing = false;
                ExceptionHandler.HandleException("Error in ForumsViewModel.OnCommentsListPullToRefresh: ", ex);
            }
        }


        public void OnViewAppear()
        {
            // Removes this instance's handler from ReplyViewModel's reply-update event; removing a
            // handler that is not attached has no effect.
            ReplyViewModel.IsDataRefreshOnReplyUpdate -= DataRefreshListenerOnReplyUpdate;
        }

        public void GetForumCommentsForLessonFromService()
        {
            // While a pull-to-refresh spinner is already showing, the full loading indicator is
            // not raised as well.
            IsLoading = !IsRefreshing;
            iClientConfigurationManager.GetForumCommentsForLesson(courseItem.Id, ForumCommentsResult);
        }

        /// <summary>
        /// Gets the user details.
        /// </summary>
        public void GetUserDetails()
        {
            // The bundled placeholder is set first, so the UI has an avatar even when no stored
            // profile entry has a usable picture.
            ProfilePicUrl = "resource://ValdaRen.Images.user_fallback_circle.svg";
            // Profile entries are read on the calling thread; only the property update is posted
            // to the main thread.
            var result = iClientConfigurationManager.GetUserProfileDetailsFromDB();
            Device.BeginInvokeOnMainThread(() =>
            {
                if (result != null && result.Any())
                {
                    // The avatar is the profile entry whose MappingId is ProfileFields.ProfilePicUrl;
                    // it replaces the placeholder only when its value is a non-empty string.
                    if (result.Any(x => x.MappingId == (int)Helpers.EnumHelper.ProfileFields.ProfilePicUrl))
                    {
                        var avatarJson = result.FirstOrDefault(x => x.MappingId == (int)Helpers.EnumHelper.ProfileFields.ProfilePicUrl);
                        if (avatarJson != null)
                        {
                            if (!string.IsNullOrEmpty(avatarJson.Value?.ToString()))
                            {
                                ProfilePicUrl = avatarJson.Value?.ToString();
                            }
                        }
                    }
                }

            });
        }

        /// <summary>
        /// Callback for every comment fetch; it clears both the loading and the refresh indicators
        /// first, whatever the status.
        /// </summary>
        void ForumCommentsResult(object sender, ViewEventArgs<ForumComment> viewEventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;
                IsRefreshing = false;

                if (viewEventArgs.Status == Helpers.EnumHelper.Status.Success)
                {
                    if (viewEventArgs.Result != null && viewEventArgs.Result.Count > 0)
                    {
                        UpdateCommentDataForUI(viewEventArgs.Result); ErrorMessageVisible = false; EmptyMessageVisible = false;
                        // After merging, any shown comment whose Id is missing from the result is
                        // removed. For example, list {1,2,3} and result {2,3,4} gives {2,3,4}.
                        // ToList takes a snapshot, so removing items does not disturb the loop.
                        foreach (var dbComment in CommentsList.ToList())
                        {
                            if (!viewEventArgs.Result.Any(p => p.Id.Equals(dbComment.Id)))
                            {
                                CommentsList.Remove(CommentsList.First(p => p.Id == dbComment.Id));
                            }
                        }
                    }
                    else
                    {
                        // A successful but empty result does not clear the list; the empty message
                        // appears only when nothing is shown yet.
                        if (CommentsList.Count == 0)
                        {
                            ErrorMessageVisible = true;
                            EmptyMessageVisible = true;
                            ErrorMessage = AppResource.NoCommentsData;
                        }
                    }
                }
                else if (viewEventArgs.Status == Helpers.EnumHelper.Status.RefreshTokenFailure)
                {
                    if (ShowLoginViewOnTokenFailure != null)
                    {
                        ShowLoginViewOnTokenFailure(this, true);
                    }
                }
                else
                {
                    // Other failures keep the comments already shown and set ErrorMessage to the
                    // client's error text.
                    ErrorMessageVisible = true;
                    ErrorMessage = viewEventArgs.ErrorText;
                }

            });
        }
        /// <summary>
        /// Merges result into CommentsList in place. With an empty list, everything is added in one
        /// AddRange. Otherwise, new Ids are appended and existing Ids are swapped at the same index
        /// only when Compare returns false, so unchanged rows keep their instances. For example,
        /// list {A, B} with result {B changed, C} becomes {A, B changed, C}. Nothing is removed
        /// here.
        /// </summary>
        public void UpdateCommentDataForUI(ObservableCollection<ForumComment> result)
        {
            if (CommentsList.Count == 0)
            {
                CommentsList.AddRange(result);
                return;
            }
            foreach (var comment in result)
            {
                //add only if not present in list
                if (!CommentsList.Any(p => p.Id.Equals(comment.Id)))
                    CommentsList.Add(comment);
                else //if present replace it only if it has been modified
                {
                    if (!(CommentsList.FirstOrDefault(p => p.Id.Equals(comment.Id))).Compare(comment))
                    {
                        var i = CommentsList.IndexOf(CommentsList.FirstOrDefault(p => p.Id.Equals(comment.Id)));
                        // RemoveAt followed by Insert at the same index keeps the replaced comment
                        // in its position.
                        CommentsList.RemoveAt(i);
                        CommentsList.Insert(i, comment);
                    }
                }
            }
        }

        #region AddReply functionality
        /// <summary>
        /// Subscribes to ReplyViewModel's reply-update event; the handler unsubscribes itself after
        /// its first non-empty result, so this must be called again for each later update.
        /// </summary>
        internal void RegisterListenerForReplyUpdate()
        {
            ReplyViewModel.IsDataRefreshOnReplyUpdate += DataRefreshListenerOnReplyUpdate;
        }

        void DataRefreshListenerOnReplyUpdate(object sender, ViewEventArgs<ForumComment> eventArgs)
        {
            // Updates with no comments leave the subscription in place, so the listener keeps
            // waiting for a result that carries comments.
            if (eventArgs != null && eventArgs.Result.Count > 0)
            {
                UpdateCommentDataForUI(eventArgs.Result);
                ReplyViewModel.IsDataRefreshOnReplyUpdate -= DataRefreshListenerOnReplyUpdate;
            }
        }
        /// <summary>
        /// Passes Message and ParentPost to the client unchanged; SubmitForumDataListener receives
        /// the outcome.
        /// </summary>
        public void PostForumCommentOrReply(string Message, string ParentPost)
        {
            iClientConfigurationManager.SubmitForumCommentForLesson(CurrentCourseItem.Id, Message, ParentPost, SubmitForumDataListener);
        }

        /// <summary>
        /// On the main thread, a non-empty success is merged like a fetch and confirmed by a toast.
        /// An empty success is shown as a post error, and any other failure shows the client's
        /// error text as a toast.
        /// </summary>
        void SubmitForumDataListener(object sender, ViewEventArgs<ForumComment> eventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (eventArgs.Status == Helpers.EnumHelper.Status.Success)
                {
                    if (eventArgs.Result != null && eventArgs.Result.Count > 0)
                    {
                        UpdateCommentDataForUI(eventArgs.Result);
                        ErrorMessageVisible = false;
                        EmptyMessageVisible = false;
                        DependencyService.Get<IToastImpl>().ShowToast(AppResource.CommentSentText, false);
                    }
                    else
                    {
                        DependencyService.Get<IToastImpl>().ShowToast(AppResource.CommentPostError, false);
                    }
                }
                else if (eventArgs.Status == Helpers.EnumHelper.Status.RefreshTokenFailure)
                {
                    if (ShowLoginViewOnTokenFailure != null)
                    {
                        ShowLoginViewOnTokenFailure(this, true);
                    }
                }
                else
                {
                    DependencyService.Get<IToastImpl>().ShowToast(eventArgs.ErrorText, false);
                }
                // The listener is unregistered after every result, whatever the status; each
                // PostForumCommentOrReply call passes it to the client again.
                iClientConfigurationManager.UnRegisterSubmitForumDataListener(SubmitForumDataListener);
            });
        }

        #endregion
        public void OnViewDisappear()
        {
            // Only the comments callback is detached here; the submit listener detaches itself in
            // SubmitForumDataListener.
            iClientConfigurationManager.UnRegisterForumDataListener(ForumCommentsResult);
        }
    }
}
