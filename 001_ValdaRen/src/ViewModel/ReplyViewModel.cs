using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// Holds the replies for one forum comment and keeps them in step with the server after posts
    /// and pull-to-refresh.
    /// </summary>
    class ReplyViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        public delegate void IsDataRefreshListener(object sender, ViewEventArgs<ForumComment> eventArgs);
        public static event IsDataRefreshListener IsDataRefreshOnReplyUpdate;

        //Member variables
        private readonly IClientConfigurationManager iClientConfigurationManager;
        private ObservableCollectionExtended<Reply> replyList;
        private ForumComment currentComment;
        private String forumHead;
        private readonly CourseItem currentCourseItem;
        bool IsReplyCommentAdded = false;
        public ObservableCollectionExtended<Reply> ReplyList
        {
            get { return replyList; }
            set
            {
                replyList = value;
                RaisePropertyChanged("ReplyList");
            }
        }
        public ForumComment CurrentComment
        {
            get { return currentComment; }
            set
            {
                currentComment = value;
                RaisePropertyChanged("CurrentComment");
            }
        }

        public string ForumHead
        {
            get { return forumHead; }
            set
            {
                forumHead = value;
                RaisePropertyChanged("ForumHead");
            }
        }

        private string profilePicUrl;
        public string ProfilePicUrl
        {
            get { return profilePicUrl; }
            set
            {
                profilePicUrl = value;
                RaisePropertyChanged("ProfilePicUrl");
            }
        }

        public ICommand OnRefreshCommand
        {
            get;
            private set;
        }

        bool isRefreshing = false;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                RaisePropertyChanged("IsRefreshing");
            }
        }

        private readonly CourseItem courseItem;
        public ReplyViewModel(ForumComment comment, string ForumTopic, CourseItem courseItem, string userProfileSource)
        {
            this.courseItem = courseItem;
            ReplyList = new ObservableCollectionExtended<Reply>();
            OnRefreshCommand = new Command(OnRepliesPullToRefresh);
            ForumHead = ForumTopic;
            CurrentComment = new ForumComment();
            CurrentComment = comment;
            // Seeds the list from the passed comment so replies show before any refresh.
            ReplyList.AddRange(CurrentComment.RepliesList);
            currentCourseItem = courseItem;
            profilePicUrl = userProfileSource;
            iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
        }

        private async void OnRepliesPullToRefresh(object obj)
        {
            try
            {
                IsRefreshing = true;
                // Refresh reuses the submit listener; the server returns the lesson's comments and
                // the one with the current comment's Id is taken as the current comment.
                iClientConfigurationManager.GetForumCommentsForLesson(courseItem.Id, SubmitForumDataListener);
            }
            catch (Exception e)
            {
                // IsRefreshing is reset only when the call itself throws; otherwise the listener
                // clears it.
                IsRefreshing = false;
                ExceptionHandler.HandleException("Error in ReplyViewModel.OnCommentsListPullToRefresh: ", e);
            }
        }

        /// <summary>
        /// This method is used to post comment or Reply of Forum.
        /// </summary>
        /// <param name="Message">user's post text message for comment or Reply.</param>
        /// <param name="ParentPost">Id of post comment or Reply.</param>
        public void PostForumCommentOrReply(string Message, string ParentPost)
        {
            iClientConfigurationManager.SubmitForumCommentForLesson(currentCourseItem.Id, Message, ParentPost, SubmitForumDataListener);
        }

        /// <summary>
        /// This method is Event listener for Submit and Get Comment and replay API.
        /// </summary>
        /// <param name="sender">Its a parameter of SubmitForumCommentForLesson method.</param>
        /// <param name="eventArgs">Its a parameter of SubmitForumCommentForLesson method.</param>
        private void SubmitForumDataListener(object sender, ViewEventArgs<ForumComment> eventArgs)
        {
            // The client calls back off the UI thread; bound properties and the observable list
            // must be changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshing = false;
                if (eventArgs.Status == EnumHelper.Status.Success)
                {
                    // On success the refreshed comment with the same Id replaces the current one;
                    // its RepliesList drives the sync below, and if none matches the current one stays.
                    CurrentComment = eventArgs.Result.FirstOrDefault(c => c.Id.Equals(CurrentComment.Id)) ?? CurrentComment;

                    //Below two statement Updating the list as per the latest replies.
                    foreach (var reply in CurrentComment.RepliesList)
                    {
                        // Adds only replies whose Id is not already shown, so repeated refreshes
                        // or posts never duplicate a row and existing rows keep their place.
                        if (!ReplyList.Any(p => p.Id.Equals(reply.Id)))
                        {
                            ReplyList.Add(reply);
                        }
                    }
                    // Iterates over a snapshot from ToList because removing from ReplyList while
                    // enumerating it directly would throw.
                    foreach (var dbReply in ReplyList.ToList())
                    {
                        // Removes any shown reply the server no longer returns, so the list ends
                        // up holding exactly the server's replies.
                        if (!CurrentComment.RepliesList.Any(p => p.Id.Equals(dbReply.Id)))
                        {
                            ReplyList.Remove(dbReply);
                        }
                    }
                    // Marks that fresh data arrived, which is what lets the forum screen be
                    // notified when this view closes.
                    IsReplyCommentAdded = true;
                    IsLoading = false;
                }
                else
                {
                    DependencyService.Get<IToastImpl>().ShowToast(eventArgs.ErrorText, false);
                }
                // The listener is unregistered after every callback, success or failure, so one
                // request triggers at most one update here.
                iClientConfigurationManager.UnRegisterSubmitForumDataListener(SubmitForumDataListener);
            });
        }

        public void OnViewDisappear()
        {
            UpdateForumViewOnReplyChange();
        }

        /// <summary>
        /// Data refresh method for reply view.
        /// </summary>
        private void UpdateForumViewOnReplyChange()
        {
            if (IsDataRefreshOnReplyUpdate != null)
            {
                // Nothing is raised unless a refresh or post succeeded, so the forum screen is not
                // refreshed for a view that changed nothing.
                if (IsReplyCommentAdded)
                {
                    ViewEventArgs<ForumComment> eventArgs = new ViewEventArgs<ForumComment>()
                    {
                        Status = EnumHelper.Status.Success,
                        Result = new ObservableCollection<ForumComment>()
                    };
                    eventArgs.Result.Add(CurrentComment);
                    // The event is static, so every subscriber is told, whichever screen opened
                    // this one.
                    IsDataRefreshOnReplyUpdate?.Invoke(this, eventArgs);
                }
            }
        }
    }
}
