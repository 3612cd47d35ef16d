/*
 * Shows one forum comment as a list cell and turns user taps into static events that page code can
 * subscribe to. Tapping the reply label raises IsReplyUpdate, and clicking the more-comments
 * button raises LoadMoreReplyCommentsListener. Each event passes the cell as sender and a Success
 * result whose only item is the bound ForumComment. When the cell appears, it sets its background
 * from the comment's highlight flag.
 */
using System;
using System.Collections.ObjectModel;
using ValdaRen.Helpers;
using ValdaRen.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace ValdaRen.View.ContentViews
{
    public partial class ForumCommentView : ViewCell
    {
        #region Fields
        /// <summary>
        /// Holds the last comment read from BindingContext, but both events read BindingContext
        /// again rather than using this field.
        /// </summary>
        ForumComment currentComment;
        #endregion

        #region Public Delegates
        public delegate void IsCommentUpdateListener(object sender, ViewEventArgs<ForumComment> eventArgs);
        /// <summary>
        /// Both events are static, so a single subscriber hears every cell and must tell them apart
        /// by the sender or the comment it carries.
        /// </summary>
        public static event IsCommentUpdateListener LoadMoreReplyCommentsListener;

        public delegate void IsReplyListener(object sender, ViewEventArgs<ForumComment> eventArgs);
        public static event IsReplyListener IsReplyUpdate;
        #endregion

        #region Constructors
        public ForumCommentView()
        {
            InitializeComponent();

            // Reply Label gesture recognizer
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) => UpdateReplyStatus();
            ReplyLabel.GestureRecognizers.Add(tgr);

            currentComment = (ForumComment)BindingContext;
            // Removing the handler before adding it keeps it attached at most once.
            MoreCommentsButton.Clicked -= MoreCommentsButton_Clicked;
            MoreCommentsButton.Clicked += MoreCommentsButton_Clicked;
        }
        #endregion

        #region Overriden Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();

            currentComment = (ForumComment)BindingContext;
            // A highlighted comment takes the colour resource keyed SelectedForumCommentColor, and
            // any other comment stays transparent.
            SelectedCommentBg.Color = currentComment.IsHighlightSelectedItem ? UtilityHelper.GetColorFromKey("SelectedForumCommentColor") : Color.Transparent;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Requests more replies for the bound comment
        /// </summary>
        void MoreCommentsButton_Clicked(object sender, EventArgs e)
        {
            currentComment = (ForumComment)BindingContext;
            UpdateCommentStatus();
        }

        void UpdateCommentStatus()
        {
            // With no subscriber, no arguments are built and the click does nothing.
            if (LoadMoreReplyCommentsListener != null)
            {
                ViewEventArgs<ForumComment> forumCommentViewEventArgs = new ViewEventArgs<ForumComment>
                {
                    Status = EnumHelper.Status.Success,
                    Result = new ObservableCollection<ForumComment> { (ForumComment)BindingContext }
                };
                LoadMoreReplyCommentsListener?.Invoke(this, forumCommentViewEventArgs);
            }
        }

        void UpdateReplyStatus()
        {
            if (IsReplyUpdate != null)
            {
                ViewEventArgs<ForumComment> forumCommentViewEventArgs = new ViewEventArgs<ForumComment>
                {
                    Status = EnumHelper.Status.Success,
                    Result = new ObservableCollection<ForumComment> { (ForumComment)BindingContext }
                };
                IsReplyUpdate?.Invoke(this, forumCommentViewEventArgs);
            }
        }
        #endregion
    }
}
