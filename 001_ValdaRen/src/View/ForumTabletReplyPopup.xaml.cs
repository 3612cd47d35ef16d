/*
 * Shows the replies to one forum comment in a popup page and lets the user post a new reply. The
 * constructor builds a ReplyViewModel from its arguments and makes it the binding context. It then
 * wires tap gestures: the reply label focuses the entry, the post icon sends the entry text, the
 * back image pops the top popup, and the close image also removes the parent forum popup. The list
 * scrolls to the last reply on open and again whenever the view model's ReplyList changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.ViewModel;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForumTabletReplyPopup : PopupPage
    {
        /// <summary>
        /// Shared by the tap handlers and the binding context, so every action reads and changes
        /// the same reply state.
        /// </summary>
        internal ReplyViewModel viewModel;
        /// <summary>
        /// Used only by the close handler, so that one tap can also dismiss the forum popup
        /// underneath.
        /// </summary>
        internal ContentViews.ForumTabletPopup parentPopup;

        public ForumTabletReplyPopup(ForumComment comment, string ForumTopic, CourseItem courseItem, string userProfileSource, ContentViews.ForumTabletPopup parentPopupPage)
        {
            InitializeComponent();
            Title = LocResources.AppResource.RepliesHeaderText;
            viewModel = new ReplyViewModel(comment, ForumTopic, courseItem, userProfileSource);
            BindingContext = viewModel;
            TapGestureRecognizer replyStatusTapped = new TapGestureRecognizer();

            parentPopup = parentPopupPage;

            replyStatusTapped.Tapped += (s, e) => { UpdateReplyStatus(); };
            ReplyLabel.GestureRecognizers.Add(replyStatusTapped);
            // Clearing the selection stops a tapped row from staying highlighted.
            replyListView.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };
            //Scrolls Reply to End 
            ScrollToLastReply();
            // Scrolls again on each change to the collection, so a newly posted reply is brought
            // into view.
            viewModel.ReplyList.CollectionChanged += (sender, e) =>
            {
                ScrollToLastReply();
            };
            TapGestureRecognizer closePopUpTapped = new TapGestureRecognizer();
            closePopUpTapped.Tapped += ClosePopUpTapGestureRecognizer_Tapped;
            ReplyCloseImage.GestureRecognizers.Add(closePopUpTapped);

            TapGestureRecognizer BackPopUpTapped = new TapGestureRecognizer();
            BackPopUpTapped.Tapped += BackPopUpTapGestureRecognizer_Tapped;
            ReplyBackImage.GestureRecognizers.Add(BackPopUpTapped);

            TapGestureRecognizer PostReplyComment = new TapGestureRecognizer();
            PostReplyComment.Tapped += PostReplyCommentIconTapGestureRecognizer_Tapped;
            PostReplyCommentIcon.GestureRecognizers.Add(PostReplyComment);
        }

        private async void BackPopUpTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await ClosePopup();
        }

        private void PostReplyCommentIconTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Null or empty text is ignored, but text made only of spaces is still posted.
            if (!String.IsNullOrEmpty(CommentEntryBox.Text))
            {
                PostForumReplyComment();
            }
        }

        private void PostForumReplyComment()
        {
            viewModel.PostForumCommentOrReply(CommentEntryBox.Text, viewModel.CurrentComment.Id);
            // The entry is cleared right after the text is passed to the view model.
            CommentEntryBox.Text = string.Empty;
        }

        private async void ClosePopUpTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The parent popup is removed first, without animation, and then this popup is popped.
            await Navigation.RemovePopupPageAsync(parentPopup, false);
            await ClosePopup();
        }

        private void ScrollToLastReply()
        {
            if (replyListView.ItemsSource != null)
            {
                // Scrolls only when the list's source is an ObservableCollection of Reply; any
                // other source is skipped.
                if (replyListView.ItemsSource is ObservableCollection<Reply> replies)
                {
                    if (replies.Count > 0)
                    {
                        Reply lastReply = replies.Last();
                        replyListView.ScrollTo(lastReply, ScrollToPosition.MakeVisible, false);
                    }
                }
            }
        }

        private void UpdateReplyStatus()
        {
            CommentEntryBox.Focus();
        }

        private async Task ClosePopup()
        {
            // Pops only when at least one popup is still on the stack.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await Navigation.PopPopupAsync();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Lets the view model react once this page is no longer shown.
            viewModel.OnViewDisappear();
        }
    }
}
