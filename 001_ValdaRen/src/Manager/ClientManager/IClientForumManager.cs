using ValdaRen.Helpers;
using ValdaRen.Model;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Internal to the assembly, unlike the other client manager interfaces. Outside code reaches
    /// forums only through IClientConfigurationManager.
    /// </summary>
    interface IClientForumManager
    {
        /// <summary>
        /// Raised with the comments loaded for a lesson by GetForumCommentsForLesson.
        /// </summary>
        event ClientConstants.ForumsDataListener ForumDataListener;
        /// <summary>
        /// Raised with the outcome of SubmitForumCommentForLesson. The method itself returns void,
        /// despite its doc comment.
        /// </summary>
        event ClientConstants.SubmitForumsDataListener SubmitForumDataListener;
        /// <summary>
        /// To get forum data
        /// </summary>
        /// <param name="lessonId">Lesson Identifier</param>
        /// <returns>{ForumComment} Objects</returns>
        void GetForumCommentsForLesson(int lessonId);

        /// <summary>
        /// To submit a forum comment
        /// </summary>
        /// <param name="lessonId">Lesson Identifier</param>
        /// <param name="postMessage">Comment</param>
        /// <param name="parentPost">Parent Post</param>
        /// <returns>{ForumComment} Objects</returns>
        void SubmitForumCommentForLesson(int lessonId, string postMessage, string parentPost);

        /// <summary>
        /// Supplies the login manager used for the forum service calls.
        /// </summary>
        void SetLoginObjectType(IClientLoginManager loginObject);

    }
}
