/*
 * Shows a lesson's forum comments, lets the user post a new comment or reply to one, and scrolls
 * the list to the comment most recently acted on. The constructor wires the view model, list
 * events, the static ForumCommentView events and two tap gestures. currentActiveComment is the
 * state these share: a reply target or opened reply thread sets it, posting a top-level comment
 * clears it, and every change to the view model's comment collection reads it to choose a scroll
 * target. The static event handlers are removed in OnParentSet once the view is detached.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValdaRen.Model;
using ValdaRen.ViewModel;
using ValdaRen.Helpers;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForumsView : BaseContentView, IViewUpdateListener
    {
        ForumsViewModel viewModel;
        /// <summary>
        /// Comment to scroll back to after the list changes; null means scroll to the last comment.
        /// </summary>
        ForumComment currentActiveComment;
        CourseItem currentCourseItem;
        /// <summary>
        /// Id of a reply; the top-level comment holding that reply is highlighted and scrolled to.
        /// </summary>
        string commentThreadId;

        public ForumsView(CourseItem courseItem, string commentThreadId = null)
        {
            InitializeComponent();
            Title = LocResources.AppResource.ForumsNavHeaderText;

            currentCourseItem = courseItem;
            this.commentThreadId = commentThreadId;
            viewModel = new ForumsViewModel(courseItem);
            BindingContext = viewModel;
            viewModel.ShowLoginViewOnTokenFailure += ShowLoginView;

            // Clearing the selection keeps rows from staying selected. The handler runs again with
            // a null item, which only sets null again.
            CommentsList.ItemSelected += (sender, e) =>
           {
               ((ListView)sender).SelectedItem = null;
           };

            // Runs on every change to the collection, including loads, so each update can move the
            // scroll position.
            viewModel.CommentsList.CollectionChanged += (sender, e) =>
            {
                ScrollToRecentUpdatedComment();
            };

            // These events are static and shared by every ForumsView instance, so they must be
            // unsubscribed in OnParentSet.
            ValdaRen.View.ContentViews.ForumCommentView.LoadMoreReplyCommentsListener += UpdateCommentStatus;

            ValdaRen.View.ContentViews.ForumCommentView.IsReplyUpdate += CommentView_IsReplyUpdate;

            var closeImgIconTapGestureRecognizer = new TapGestureRecognizer();
            closeImgIconTapGestureRecognizer.Tapped += CloseImgIconTapGestureRecognizer_Tapped;
            CloseImgIcon.GestureRecognizers.Add(closeImgIconTapGestureRecognizer);

            var postCommentIconTapGestureRecognizer = new TapGestureRecognizer();
            postCommentIconTapGestureRecognizer.Tapped += PostCommentIconTapGestureRecognizer_Tapped;
            PostCommentIcon.GestureRecognizers.Add(postCommentIconTapGestureRecognizer);
        }

        void IViewUpdateListener.NavigateViewHandling(string token)
        {
            viewModel.GetForumCommentsForLessonFromService();
        }

        public async void ShowLoginView(Object sender, bool showLoginView)
        {
            // The view is handed to SetViewUpdateListener and to WelcomeView before the modal
            // push; NavigateViewHandling reloads the comments through the view model.
            SetViewUpdateListener(this);
            SubscribeForAuthToken();
            await Navigation.PushModalAsync(new WelcomeView(this));
        }

        void CloseImgIconTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            viewModel.CurrentCommentForReply = null;
            viewModel.IsReplyOnExistingComment = false;
            // 30 is the normal entry shape; reply mode uses 15.
            CommentEntry.CornerRadius = 30;
        }

        void PostCommentIconTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Only empty or null text is skipped; whitespace-only text is still posted.
            if (!string.IsNullOrEmpty(CommentEntryBox.Text))
            {
                PostForumComment();
            }
        }

        void PostForumComment()
        {
            // In reply mode the text is posted under the target's Id and reply mode ends.
            // currentActiveComment keeps pointing at the replied comment, so the scroll returns to
            // it.
            if (viewModel.CurrentCommentForReply != null)
            {
                viewModel.PostForumCommentOrReply(CommentEntryBox.Text, viewModel.CurrentCommentForReply.Id);
                viewModel.CurrentCommentForReply = null;
                viewModel.IsReplyOnExistingComment = false;
                CommentEntry.CornerRadius = 30;
            }
            else
            {
                // Clearing this makes the next collection change scroll to the last comment in the
                // list.
                currentActiveComment = null;
                viewModel.PostForumCommentOrReply(CommentEntryBox.Text, null);
            }
            CommentEntryBox.Text = string.Empty;
        }

        void ScrollToRecentUpdatedComment()
        {
            if(CommentsList.ItemsSource !=null)
            {
                // Scrolling happens only when ItemsSource is a non-empty
                // ObservableCollection<ForumComment>.
                if ((CommentsList.ItemsSource as ObservableCollection<ForumComment>) != null && (CommentsList.ItemsSource as ObservableCollection<ForumComment>).Count > 0)
                {
                    ForumComment recentComment;

                    if (currentActiveComment == null)
                    {
                        recentComment = (CommentsList.ItemsSource as ObservableCollection<ForumComment>).Last<ForumComment>();
                    }
                    else
                    {
                        // Yields null if the active comment is no longer in the list; then no
                        // scroll happens unless the thread check below finds a match.
                        recentComment = (CommentsList.ItemsSource as ObservableCollection<ForumComment>).FirstOrDefault<ForumComment>(p => p.Id.Equals(currentActiveComment.Id));
                    }

                    // This check runs last and overrides the choice above. Every comment whose
                    // replies contain commentThreadId gets highlighted, and the last such comment
                    // becomes the target. For example, if comments A and C both match, both are
                    // highlighted and the list scrolls to C.
                    if (!string.IsNullOrEmpty(commentThreadId))
                    {
                        foreach(ForumComment comment in (CommentsList.ItemsSource as ObservableCollection<ForumComment>))
                        {
                            if (comment.RepliesList != null && comment.RepliesList.FirstOrDefault<Reply>(p => p.Id.Equals(commentThreadId)) != null)
                            {
                                recentComment = comment;
                                recentComment.IsHighlightSelectedItem = true;
                            }
                        }
                    }

                    if (recentComment != null)
                    {
                        CommentsList.ScrollTo(recentComment, ScrollToPosition.Start, false);
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.OnViewAppear();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.OnViewDisappear();
        }

        /// <summary>
        /// A null Parent means the view was removed, so it stops the view model and unhooks the
        /// static events.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
            {
                viewModel.OnViewDisappear();
                ValdaRen.View.ContentViews.ForumCommentView.LoadMoreReplyCommentsListener -= UpdateCommentStatus;
                ValdaRen.View.ContentViews.ForumCommentView.IsReplyUpdate -= CommentView_IsReplyUpdate;
            }
        }

        void CommentView_IsReplyUpdate(object sender, ViewEventArgs<ForumComment> eventArgs)
        {
            if (eventArgs.Status == EnumHelper.Status.Success)
            {
                // The first item of Result is the comment being replied to; focus opens the
                // keyboard on the entry.
                CommentEntryBox.Focus();
                viewModel.IsReplyOnExistingComment = true;
                CommentEntry.CornerRadius = 15;
                currentActiveComment = eventArgs.Result.FirstOrDefault();
                viewModel.CurrentCommentForReply = eventArgs.Result.FirstOrDefault();
            }
        }

        void UpdateCommentStatus(object sender, ViewEventArgs<ForumComment> viewEventArgs)
        {
            if (viewEventArgs.Status == EnumHelper.Status.Success)
            {
                var navigationStack = Navigation.NavigationStack;

                // Pushes the reply page only while a ForumsView is on top of the stack, so an
                // event raised under another page does not open it.
                if (navigationStack.Count > 0 && navigationStack[navigationStack.Count - 1].GetType() == typeof(ForumsView))
                {
                    currentActiveComment = viewEventArgs.Result.FirstOrDefault();
                    viewModel.RegisterListenerForReplyUpdate();
                    Navigation.PushAsync(new ReplyViewPhone(viewEventArgs.Result.FirstOrDefault(), Title, viewModel.CurrentCourseItem, viewModel.ProfilePicUrl));
                }
            }
        }

        void ExpandForumDetails(System.Object sender, System.EventArgs e)
        {
            // Switches the topic label between its collapsed and expanded line break modes.
            ForumTopicLabel.LineBreakMode = UtilityHelper.SwitchLineBreakMode(ForumTopicLabel);
        }
    }
}
