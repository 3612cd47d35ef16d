using System.Threading.Tasks;
using System.Collections.Generic;
using ValdaRen.Model;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Forum calls for one lesson. Comments and replies are posted by separate methods, both taking
    /// a parent post id.
    /// </summary>
    interface IServiceForumManager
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
}
