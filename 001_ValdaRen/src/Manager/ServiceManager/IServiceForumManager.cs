using ValdaRen.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ServiceManager
{
    internal interface IServiceForumManager
    {

        Task<List<ForumComment>> GetForumCommentsForLesson(int lessonId);
        Task<ForumComment> SubmitForumCommentForLesson(int lessonId, string postMessage, string parentPost);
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
