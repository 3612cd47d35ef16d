/*
 * Shows the replies to one forum comment on a phone and lets the user post a new reply. The
 * constructor builds a ReplyViewModel from its arguments and binds it. It wires taps so that
 * ReplyLabel focuses the entry box and the post icon sends the typed text. The list scrolls to its
 * newest reply at start and whenever the view model's ReplyList changes.
 */
using System.Linq;
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReplyViewPhone : BaseContentView
    {
        internal ReplyViewModel viewModel;

        public ReplyViewPhone(ForumComment comment, string ForumTopic, CourseItem courseItem,string userProfileSource)
        {
            InitializeComponent();
            Title = LocResources.AppResource.RepliesHeaderText;
            viewModel = new ReplyViewModel(comment, ForumTopic, courseItem,userProfileSource);
            BindingContext = viewModel;

            var replyLabelTabGestureRecognizer = new TapGestureRecognizer();
            replyLabelTabGestureRecognizer.Tapped += (s, e) => {
                UpdateReplyStatus();
            };

            ReplyLabel.GestureRecognizers.Add(replyLabelTabGestureRecognizer);
            // Clearing the selection right away keeps rows from staying highlighted, so the list
            // acts only as a display.
            replyListView.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            // Scrolls once at start, since replies already loaded raise no CollectionChanged.
            ScrollToLastReply();
            viewModel.ReplyList.CollectionChanged += (sender, e) => ScrollToLastReply();

            var TapRecogonizer = new TapGestureRecognizer();
            TapRecogonizer.Tapped += PostReplyCommentIconTapGestureRecognizer_Tapped;
            PostReplyCommentIcon.GestureRecognizers.Add(TapRecogonizer);
        }

        private void PostReplyCommentIconTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {

            // Empty or null text is ignored, so nothing is posted.
            if (!string.IsNullOrEmpty(CommentEntryBox.Text))
            {
                PostForumReplyComment();
            }

        }

        private void PostForumReplyComment()
        {
            // The current comment's Id is passed as the parent, so the new post is a reply to that
            // comment.
            viewModel.PostForumCommentOrReply(CommentEntryBox.Text, viewModel.CurrentComment.Id);
            CommentEntryBox.Text = string.Empty;
        }

        void ScrollToLastReply()
        {
            if (replyListView.ItemsSource != null)
            {
                // Any ItemsSource that isn't an ObservableCollection<Reply> gives null here, so no
                // scroll happens.
                var arrayList = replyListView.ItemsSource as System.Collections.ObjectModel.ObservableCollection<Reply>;
                // An empty list is skipped because Last() throws on an empty sequence.
                if (arrayList != null && arrayList.Count > 0)
                {
                    var lastItem = arrayList.Last();
                    // The false argument scrolls without animation.
                    replyListView.ScrollTo(lastItem, ScrollToPosition.MakeVisible, false);
                }
            }
        }

        void UpdateReplyStatus()
        {
            CommentEntryBox.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.OnViewDisappear();
        }
    }
}
