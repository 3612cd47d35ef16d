/*
 * Forwards forum comment reads and writes for a lesson to the shared DBAccessLayer, held by a
 * lazily created singleton. The bulk write passes the insert, update and delete lists together
 * with the lesson id in one call. The single-comment write wraps its comment in a one-item list.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using ValdaRen.Manager.ErrorManager;

namespace ValdaRen.Manager.DBManager
{
    internal class DBForumManager : IDBForumManager
    {
        internal const string LOG_TAG = "DBForumManager ";

        public DBAccessLayer dbAccessLayer { get; set; }

        private DBForumManager()
        {
            this.dbAccessLayer = DBAccessLayer.Instance;
        }

        private static readonly Lazy<DBForumManager> DBForum = new Lazy<DBForumManager>(() =>
        {
            return new DBForumManager();
        });

        public static DBForumManager Instance
        {
            get
            {
                return DBForum.Value;
            }
        }

        public List<ForumComment> GetForumCommentsForLesson(int lessonId)
        {
            List<ForumComment> commentsList = null;
            try
            {
                // A null from the layer comes back as null; only DBManagerError is caught, and it
                // is rethrown unchanged.
                commentsList = dbAccessLayer.GetAllComments(lessonId);
            }
            catch (DBManagerError)
            {
                throw;
            }
            return commentsList;
        }

        public void SetAllForumComments(List<ForumComment> insertList, List<ForumComment> updateList, List<ForumComment> deleteMainCommentList, List<Reply> replyDeleteList, int lessonId)
        {
            dbAccessLayer.InsertAllForumComment(insertList, updateList, deleteMainCommentList, replyDeleteList, lessonId);
        }

        public ForumComment GetForumCommentForLesson(string forumCommentId, int lessonId)
        {
            // Comments are looked up by a string id together with the lesson id. There is no try
            // block, so layer errors reach the caller directly.
            return dbAccessLayer.GetForumComment(forumCommentId, lessonId);
        }

        public void SetForumCommentForLesson(ForumComment forumData, int lessonId)
        {
            // Wrapping lets the single comment go through the list-based
            // InsertUpdateCourseItemComments.
            List<ForumComment> insertList =new List<ForumComment>() { forumData };
            dbAccessLayer.InsertUpdateCourseItemComments(insertList, lessonId);
        }
    }
}
