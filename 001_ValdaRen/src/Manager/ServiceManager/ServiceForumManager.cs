/*
 * Lazily created singleton that reads and posts lesson forum entries through the shared REST
 * service and turns the server's flat records into app models. Reading returns top-level comments,
 * each holding the replies that point at it. Posting a comment or a reply uses the same REST call.
 * The two differ only in whether the returned record becomes a ForumComment with an empty reply
 * list or a Reply.
 */
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace ValdaRen.Manager.ServiceManager
{
    internal class ServiceForumManager : IServiceForumManager
    {
        private static readonly Lazy<ServiceForumManager> ServiceForum =
            new Lazy<ServiceForumManager>(() =>
       {
           return new ServiceForumManager();
       });

        IRestService irest;

        private ServiceForumManager()
        {
        }


        public static ServiceForumManager Instance
        {
            get
            {
                return ServiceForum.Value;
            }
        }


        public async Task<List<ForumComment>> GetForumCommentsForLesson(int lessonId)
        {
            try
            {
                irest = IRestService.Instance;
                // The server returns comments and replies together in one flat list of
                // ServerForumComment records.
                var serverResponse = await irest.GetForumCommentsForLesson(lessonId);

                return GetCommentsListWithReplies(serverResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This function receives all the comments and replies for a particular lesson.
        /// The comments and their corresponding reply objects are identified and a ForumComment list object
        /// is created
        /// </summary>
        /// <param name="forumCommentInfoList"></param>
        /// <returns></returns>
        private List<ForumComment> GetCommentsListWithReplies(List<ServerForumComment> forumCommentInfoList)
        {
            // A record with a null ParentPost is a top-level comment, and the server's order is
            // kept for comments and for their replies. A null list makes Where throw
            // ArgumentNullException, which is rethrown.
            List<ServerForumComment> forumCommentsList = forumCommentInfoList.Where
                (m => m.ParentPost == null).ToList();

            List<ForumComment> comments = new List<ForumComment>();

            foreach (var forumCommentInfo in forumCommentsList)
            {
                ForumComment forumComment = new ForumComment()
                {
                    Id = forumCommentInfo.Id,
                    AuthorName = forumCommentInfo.AuthorName,
                    AuthorProfileImage = forumCommentInfo.AuthorProfileImage,
                    ParentPost = forumCommentInfo.ParentPost,
                    PostMessage = forumCommentInfo.PostMessage,
                    DatePosted = forumCommentInfo.DatePosted,
                    AuthorId = forumCommentInfo.AuthorId,
                };

                // Scans the whole list again for each comment, so the work grows with comments
                // times records. String Equals is ordinal and case-sensitive. Example: records A
                // (no parent), B (parent A), C (no parent) and D (parent B) give A with reply B
                // and C with none. D, whose parent is a reply, appears nowhere.
                List<ServerForumComment> replyInfoList = forumCommentInfoList.Where
                    (m => m.ParentPost != null && m.ParentPost.Equals(forumCommentInfo.Id)).ToList();

                List<Reply> repliesList = new List<Reply>();
                if (replyInfoList != null && replyInfoList.Count > 0)
                {
                    foreach (var replyInfo in replyInfoList)
                    {
                        Reply reply = new Reply()
                        {
                            Id = replyInfo.Id,
                            AuthorName = replyInfo.AuthorName,
                            AuthorProfileImage = replyInfo.AuthorProfileImage,
                            ParentPost = replyInfo.ParentPost,
                            PostMessage = replyInfo.PostMessage,
                            DatePosted = replyInfo.DatePosted,
                            AuthorId = replyInfo.AuthorId,
                        };
                        repliesList.Add(reply);
                    }
                }
                // Every comment gets a list, empty when it has no replies, so callers can walk
                // RepliesList without a null check.
                forumComment.RepliesList = repliesList;
                comments.Add(forumComment);

            }
            return comments;
        }

        public async Task<ForumComment> SubmitForumCommentForLesson(int lessonId, string postMessage, string parentPost)
        {
            try
            {
                irest = IRestService.Instance;
                // parentPost is passed through as given, so the caller decides whether this is a
                // top-level post.
                var forumComnentInfo = await irest.SubmitForumCommentForLesson(lessonId, postMessage, parentPost);

                return new ForumComment()
                {
                    Id = forumComnentInfo.Id,
                    AuthorName = forumComnentInfo.AuthorName,
                    AuthorProfileImage = forumComnentInfo.AuthorProfileImage,
                    ParentPost = forumComnentInfo.ParentPost,
                    PostMessage = forumComnentInfo.PostMessage,
                    DatePosted = forumComnentInfo.DatePosted,
                    AuthorId = forumComnentInfo.AuthorId,
                    RepliesList = new List<Reply>() //initialize this reply list to avoid null pointer error
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<Reply> SubmitReplyCommentForLesson(int lessonId, string postMessage, string parentPost)
        {

            try
            {
                irest = IRestService.Instance;
                // Same REST call as a top-level comment. parentPost is what links the new record
                // to a comment, and the returned record is mapped to a Reply.
                var forumComnentInfo = await irest.SubmitForumCommentForLesson(lessonId,
                    postMessage, parentPost);

                return new Reply()
                {
                    Id = forumComnentInfo.Id,
                    AuthorName = forumComnentInfo.AuthorName,
                    AuthorProfileImage = forumComnentInfo.AuthorProfileImage,
                    ParentPost = forumComnentInfo.ParentPost,
                    PostMessage = forumComnentInfo.PostMessage,
                    DatePosted = forumComnentInfo.DatePosted,
                    AuthorId = forumComnentInfo.AuthorId,
                };
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
