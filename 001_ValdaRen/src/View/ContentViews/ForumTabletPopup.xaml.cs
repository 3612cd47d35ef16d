/*
 * Shows a course's forum in a tablet popup. It builds a ForumsViewModel for the given course item,
 * binds it to the page, and wires tap gestures for closing, cancelling a reply and posting.
 * Posting goes through PostForumComment, which sends either a top-level comment or a reply,
 * depending on whether the view model holds a CurrentCommentForReply. Every change to the view
 * model's comment list scrolls the list to currentActiveComment, or to the last comment when none
 * is set. While the page is shown it subscribes to static ForumCommentView events that start a
 * reply or open the reply popup, and it unsubscribes when the page disappears.
 */
using FFImageLoading.Transformations;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Model;
using ValdaRen.Resource;
using ValdaRen.View.Converters;
using ValdaRen.ViewModel;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForumTabletPopup : PopupPage
    {
#region Data members

        ForumsViewModel viewModel;
        /// <summary>
        /// The comment the list scrolls back to after the collection changes; null means scroll to
        /// the last comment.
        /// </summary>
        ForumComment currentActiveComment;

#endregion

#region Constructor

        public ForumTabletPopup(CourseItem courseItem)
        {
            InitializeComponent();
            Title = AppResource.ForumsNavHeaderText;
            viewModel = new ForumsViewModel(courseItem);
            BindingContext = viewModel;

            CommentsList.ItemSelected += (sender, e) =>
            {
                var item = (ListView)sender;
                // Selection is cleared at once, so no row stays highlighted after a tap.
                item.SelectedItem = null;
            };

            // Fires on any add, remove or reset, so every update of the comments repositions the
            // list.
            viewModel.CommentsList.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs e) =>
            {
                ScrollToRecentUpdatedComment();
            };

            var closePopUpTapGestureRecognizer = new TapGestureRecognizer();
            closePopUpTapGestureRecognizer.Tapped += ClosePopUpTapGestureRecognizer_Tapped;
            ForumCloseImage.GestureRecognizers.Add(closePopUpTapGestureRecognizer);

            var closeImgTapGestureRecognizer = new TapGestureRecognizer();
            closeImgTapGestureRecognizer.Tapped += CloseImgIconTapGestureRecognizer_Tapped;
            CloseImgIcon.GestureRecognizers.Add(closeImgTapGestureRecognizer);

            var postCommentIconTapGestureRecognizer = new TapGestureRecognizer();
            postCommentIconTapGestureRecognizer.Tapped += PostCommentIconTapGestureRecognizer_Tapped;
            PostCommentIcon.GestureRecognizers.Add(postCommentIconTapGestureRecognizer);
        }

#endregion

#region Event Handlers

        async void ClosePopUpTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            viewModel.OnViewDisappear();
            // Pops only when a popup is on the stack, so nothing is popped when none is open.
            if (PopupNavigation.Instance.PopupStack.Any())
            {              
                await Navigation.PopPopupAsync();
            }
        }

        void PostCommentIconTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Null or empty text is ignored, but whitespace-only text is still posted.
            if (!string.IsNullOrEmpty(CommentEntryBox.Text))
            {
                PostForumComment();
            }
        }

        void PostForumComment()
        {
            if (viewModel.CurrentCommentForReply != null)
            {
                // The reply is posted under the Id of the comment being replied to. Reply mode is
                // then reset, and the entry's corner radius returns from 15 to 30.
                viewModel.PostForumCommentOrReply(CommentEntryBox.Text, viewModel.CurrentCommentForReply.Id);
                viewModel.CurrentCommentForReply = null;
                viewModel.IsReplyOnExistingComment = false;
                CommentEntry.CornerRadius = 30;
            }
            else
            {
                // Clearing the target makes the next collection change scroll to the last comment.
                currentActiveComment = null;
                viewModel.PostForumCommentOrReply(CommentEntryBox.Text, null);
            }
            CommentEntryBox.Text = string.Empty;
        }

        void CloseImgIconTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            viewModel.CurrentCommentForReply = null;
            viewModel.IsReplyOnExistingComment = false;
            CommentEntry.CornerRadius = 30;
        }

        void ScrollToRecentUpdatedComment()
        {
            if (CommentsList.ItemsSource != null)
            {
                // The cast gives null when ItemsSource is some other collection type, and then no
                // scroll happens.
                var comments = CommentsList.ItemsSource as ObservableCollection<ForumComment>;
                if (comments != null && comments.Count > 0)
                {
                    // For example, if currentActiveComment has Id 7, the list scrolls to the item
                    // with Id 7; if no item matches, nothing scrolls.
                    var requiredActiveComment = currentActiveComment == null ? comments.Last() : comments.FirstOrDefault(p => p.Id.Equals(currentActiveComment.Id));
                    if (requiredActiveComment != null)
                    {
                        CommentsList.ScrollTo(requiredActiveComment, ScrollToPosition.MakeVisible, false);
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // These events are static, so this page subscribes only while it is shown and removes
            // its handlers in OnDisappearing.
            ForumCommentView.LoadMoreReplyCommentsListener += LoadMoreReplyComment;
            ForumCommentView.IsReplyUpdate += CommentView_IsReplyUpdate;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ForumCommentView.LoadMoreReplyCommentsListener -= LoadMoreReplyComment;
            ForumCommentView.IsReplyUpdate -= CommentView_IsReplyUpdate;
            viewModel.OnViewDisappear();
        }

        void CommentView_IsReplyUpdate(object sender, ViewEventArgs<ForumComment> eventArgs)
        {
            if (eventArgs.Status == EnumHelper.Status.Success)
            {
                CommentEntryBox.Focus();
                viewModel.IsReplyOnExistingComment = true;
                CommentEntry.CornerRadius = 15;
                // The first result becomes both the scroll target and the reply target, and radius
                // 15 marks the entry as being in reply mode.
                currentActiveComment = eventArgs.Result.FirstOrDefault();
                viewModel.CurrentCommentForReply = eventArgs.Result.FirstOrDefault();
            }
        }

        async void LoadMoreReplyComment(object sender, ViewEventArgs<ForumComment> viewEventArgs)
        {
            if (viewEventArgs.Status == EnumHelper.Status.Success)
            {
                currentActiveComment = viewEventArgs.Result.FirstOrDefault();
                // The view model registers for reply updates before the reply popup opens. The
                // popup is pushed without animation and gets this page as an argument.
                viewModel.RegisterListenerForReplyUpdate();
                await Navigation.PushPopupAsync(new ForumTabletReplyPopup(viewEventArgs.Result.FirstOrDefault(), Title, viewModel.CurrentCourseItem, viewModel.ProfilePicUrl, this), false);
            }
        }

#endregion
    }
}
