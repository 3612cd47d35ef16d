using ValdaRen.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Forum calls for one lesson. Comments and replies are posted by separate methods, both taking
    /// a parent post id.
    /// </summary>
    internal interface IServiceForumManager
    {

        /// <summary>
        /// Gets the forum comments for specified lesson.
        /// </summary>
        /// <returns>The forum comments for lesson.</returns>
        /// <param name="lessonId">Lesson identifier.</param>
        Task<List<ForumComment>> GetForumCommentsForLesson(int lessonId);
        /// <summary>
        /// Submits the forum comment for lesson.
        /// </summary>
        /// <returns>The forum comment for lesson.</returns>
        /// <param name="lessonId">Lesson identifier.</param>
        /// <param name="postMessage">Post message.</param>
        /// <param name="parentPost">Parent post.</param>
        Task<ForumComment> SubmitForumCommentForLesson(int lessonId, string postMessage, string parentPost);
        /// <summary>
        /// Submits the reply comment for lesson.
        /// </summary>
        /// <returns>The reply comment for lesson.</returns>
        /// <param name="lessonId">Lesson identifier.</param>
        /// <param name="postMessage">Post message.</param>
        /// <param name="parentPost">Parent post.</param>
        Task<Reply> SubmitReplyCommentForLesson(int lessonId, string postMessage, string parentPost);
    }
    /// <summary>
    /// Wire shape of one forum post. A null ParentPost marks a top-level comment; a reply carries
    /// the Id of the comment it answers, compared by exact string equality.
    /// </summary>
    public class ServerForumComment
    {
        public string Id { get; set; }
        public int AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string AuthorProfileImage { get; set; }
        public string DatePosted { get; set; }
        public string PostMessage { get; set; }
        public string ParentPost { get; set; }

    }
}
