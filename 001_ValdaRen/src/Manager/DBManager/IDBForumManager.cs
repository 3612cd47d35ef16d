/*
 * Declares local storage of lesson forum comments, with each call scoped by a lesson id.
 */
using System.Collections.Generic;
using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
    interface IDBForumManager
    {
        /// <summary>
        /// Main comments and replies are deleted through separate lists, each of its own type.
        /// </summary>
        void SetAllForumComments(List<ForumComment> insertList, List<ForumComment> updateList, List<ForumComment> deleteMainCommentList, List<Reply> replyDeleteList, int lessonId);

        void SetForumCommentForLesson(ForumComment forumData, int lessonId);

        List<ForumComment> GetForumCommentsForLesson(int lessonId);

        ForumComment GetForumCommentForLesson(string forumCommentId, int lessonId);
    }
}
