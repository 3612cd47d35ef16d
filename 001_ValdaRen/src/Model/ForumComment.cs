using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using ValdaRen.Helpers;
using ValdaRen.LocResources;

namespace ValdaRen.Model
{
    /// <summary>
    /// A top-level forum post on a lesson, with its replies. Id is the server id of the post;
    /// the local key is _id.
    /// </summary>
    public class ForumComment
    {
        private string datePosted;

        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// Local key (_id) of the lesson's course item.
        /// </summary>
        [ForeignKey(typeof(CourseItem))]
        public int CourseItemId { get; set; }
        public int AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string AuthorProfileImage { get; set; }
        public string PostMessage { get; set; }
        public string ParentPost { get; set; }

        /// <summary>
        /// The server's time stamp; setting it also sets DateInMillis, which orders the posts.
        /// </summary>
        public string DatePosted
        {
            get { return datePosted; }
            set
            {
                datePosted = value;
                DateTime dateTime;
                if (value != null && StringConstants.ConvertStrToDateTime(value, out dateTime))
                {
                    DateInMillis = dateTime.Ticks;
                }
            }
        }

        /// <summary>
        /// DatePosted in DateTime ticks.
        /// </summary>
        public long DateInMillis { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Reply> RepliesList { get; set; }

        [Ignore]
        public bool IsHighlightSelectedItem { get; set; }

        /// <summary>
        /// The author's picture, or the fallback picture when there is none.
        /// </summary>
        public string AuthourProfileSource => string.IsNullOrEmpty(AuthorProfileImage) ? IconConstantsHelper.ForumsUserFallbackIcon : AuthorProfileImage;

        public Reply LatestReply => RepliesList?.LastOrDefault();

        public int RepliesCount => RepliesList?.Count ?? 0;

        /// <summary>
        /// The reply count with its label, e.g. "3 Replies".
        /// </summary>
        public string RepliesCountMessage => RepliesCount + " " + (RepliesCount == 1 ? AppResource.ReplyString : AppResource.RepliesTxt);

        /// <summary>
        /// True when both posts have the same server fields and the same replies (by server id).
        /// </summary>
        public bool Compare(ForumComment comment)
        {
            if (comment != null)
            {
                if (Id == comment.Id &&
                    AuthorId == comment.AuthorId &&
                    AuthorName == comment.AuthorName &&
                    AuthorProfileImage == comment.AuthorProfileImage &&
                    PostMessage == comment.PostMessage &&
                    DatePosted == comment.DatePosted &&
                    (RepliesList ?? new List<Reply>()).Select(r => r.Id).SequenceEqual((comment.RepliesList ?? new List<Reply>()).Select(r => r.Id)))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A reply to a forum post. Id is the server id of the reply; the local key is _id.
    /// </summary>
    public class Reply
    {
        private string datePosted;

        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// Local key (_id) of the post replied to.
        /// </summary>
        [ForeignKey(typeof(ForumComment))]
        public int CommentId { get; set; }
        public int AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string AuthorProfileImage { get; set; }
        public string PostMessage { get; set; }

        /// <summary>
        /// Server id of the post replied to.
        /// </summary>
        public string ParentPost { get; set; }

        /// <summary>
        /// The server's time stamp; setting it also sets DateInMillis, which orders the replies.
        /// </summary>
        public string DatePosted
        {
            get { return datePosted; }
            set
            {
                datePosted = value;
                DateTime dateTime;
                if (value != null && StringConstants.ConvertStrToDateTime(value, out dateTime))
                {
                    DateInMillis = dateTime.Ticks;
                }
            }
        }

        /// <summary>
        /// DatePosted in DateTime ticks.
        /// </summary>
        public long DateInMillis { get; set; }

        /// <summary>
        /// The author's picture, or the fallback picture when there is none.
        /// </summary>
        public string AuthourProfileSource => string.IsNullOrEmpty(AuthorProfileImage) ? IconConstantsHelper.ForumsUserFallbackIcon : AuthorProfileImage;
    }
}
