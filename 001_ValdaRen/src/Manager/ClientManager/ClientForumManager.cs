/*
 * Loads and posts lesson forum comments, keeping the local database in step with the server and
 * reporting to the view through two events. GetForumCommentsForLesson runs in the background. It
 * raises ForumDataListener with cached comments and fetches the server list. It then diffs that
 * list against the cache, saves the changes in one SetAllForumComments call, and raises the event
 * again with the list read back from the database. SubmitForumCommentForLesson posts a comment or
 * a reply, stores the resulting top-level comment and reports it through SubmitForumDataListener.
 * Both use one generic retry helper that picks the service call by its type argument and passes
 * the login object from SetLoginObjectType to ErrorHelper.HandleServiceError.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.LocResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ClientManager
{
    class ClientForumManager : IClientForumManager
    {
        /// <summary>
        /// Built once on first read of Instance; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static readonly Lazy<ClientForumManager> CForumManager =
            new Lazy<ClientForumManager>(() => new ClientForumManager());

        /// <summary>
        /// Fired for the lesson comment list from a background thread, possibly twice per fetch,
        /// and cleared after a RefreshTokenFailure.
        /// </summary>
        public event ClientConstants.ForumsDataListener ForumDataListener;

        /// <summary>
        /// Fired for submit results, with a one-element list on success; also cleared after a
        /// RefreshTokenFailure.
        /// </summary>
        public event ClientConstants.SubmitForumsDataListener SubmitForumDataListener;

        /// <summary>
        /// Passed to HandleServiceError by the retry helper; unset until SetLoginObjectType is
        /// called.
        /// </summary>
        private IClientLoginManager loginObject;

        private ClientForumManager()
        {

        }

        public static ClientForumManager Instance => CForumManager.Value;

        /// <summary>
        /// Returns at once; results arrive only through ForumDataListener. A DB read failure leaves
        /// savedForumCommentList null rather than empty.
        /// </summary>
        public void GetForumCommentsForLesson(int lessonId)
        {
            Task.Run(async () =>
            {
                List<ForumComment> savedForumCommentList = null;
                List<ForumComment> serverForumCommentList = null;
                List<ForumComment> updatedForumCommentList = null;
                try
                {
                    savedForumCommentList = DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentsForLesson(lessonId);
                    // Null is checked here and again in the catch blocks below.
                    if (savedForumCommentList != null && savedForumCommentList.Count > 0)
                    {
                        UpdateForumCommentView(savedForumCommentList, EnumHelper.Status.Success, string.Empty);
                    }
                }
                catch (DBManagerError)
                {
                    //DBManager logs the error already
                }

                try
                {
                    // A ServiceManagerError here means the retry helper gave up with Failure.
                    serverForumCommentList = await GetOrSubmitForumCommentForLesson<List<ForumComment>>(lessonId);
                    // Exceptions inside the diff and save are handled in that method, which then
                    // returns an empty list instead of throwing.
                    updatedForumCommentList = CompareAndSaveForumCommentList(serverForumCommentList, savedForumCommentList, lessonId);
                    UpdateForumCommentView(updatedForumCommentList, EnumHelper.Status.Success, string.Empty);
                }
                catch (ServiceManagerError ex)
                {
                    // With cached comments already shown the error is dropped; otherwise a Failure
                    // event with the mapped message is raised, with a null Result because no
                    // updated list exists yet.
                    if (savedForumCommentList != null && savedForumCommentList.Count > 0)
                    {
                        return;
                    }
                    //Inform user on error
                    Tuple<ErrorHelper.EnumRestApi, ErrorHelper.StatusCodes> errorInfo = ex.GetErrorInfo();
                    UpdateForumCommentView(updatedForumCommentList, EnumHelper.Status.Failure, ErrorHelper.GetErrorMessage(errorInfo.Item1, errorInfo.Item2));
                }
                catch (DBManagerError ex)
                {
                    if (savedForumCommentList != null && savedForumCommentList.Count > 0)
                    {
                        return;
                    }
                    //DBManager logs the error already
                    UpdateForumCommentView(updatedForumCommentList, EnumHelper.Status.Failure, ex.getErrorText());

                }
            });
        }

        //If parentPost is null, this is a comment otherwise a reply to a post
        public void SubmitForumCommentForLesson(int lessonId, string postMessage, string parentPost)
        {
            // Posts on a background task. A new comment is stored as the server returned it. A
            // reply is attached to its parent comment loaded from the local database, and the
            // parent is stored again, so the success event always carries a top-level comment.
            Task.Run(async () =>
            {
                List<ForumComment> dBForumCommentDataList = new List<ForumComment>();
                try
                {
                    ForumComment postResponse;
                    if (parentPost == null)
                    {
                        postResponse = await GetOrSubmitForumCommentForLesson<ForumComment>(lessonId, postMessage, parentPost);
                    }
                    else
                    {
                        Reply replyResponse = await GetOrSubmitForumCommentForLesson<Reply>(lessonId,
                                                                postMessage, parentPost);
                        //Get teh parent object of the reply and insert this into the list of replies of the parentpost
                        postResponse = DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentForLesson(replyResponse.ParentPost, lessonId);
                        // A parent missing from the local database is reported as a DB failure
                        // with the localized DatabaseOperationFailure text, although the server
                        // has already returned the reply.
                        if (postResponse == null)
                        {
                            throw new DBManagerError(AppResource.DatabaseOperationFailure,
                                                            new Exception(AppResource.DatabaseOperationFailure));
                        }
                        // The parent may have been stored without a replies list, so one is
                        // created before appending.
                        if (postResponse.RepliesList == null)
                        {
                            postResponse.RepliesList = new List<Reply>();
                        }
                        postResponse.RepliesList.Add(replyResponse);
                    }

                    // Saves the whole comment, including the new reply when there is one.
                    DBAbstractionLayer.Instance().GetDefaultDB().SetForumCommentForLesson(postResponse, lessonId);
                    dBForumCommentDataList.Add(postResponse);

                    UpdateSubmitForumCommentView(dBForumCommentDataList, EnumHelper.Status.Success, string.Empty);
                }
                catch (ServiceManagerError ex)
                {
                    //Inform user on error
                    Tuple<ErrorHelper.EnumRestApi, ErrorHelper.StatusCodes> errorInfo = ex.GetErrorInfo();
                    UpdateSubmitForumCommentView(dBForumCommentDataList, EnumHelper.Status.Failure,
                                                                    ErrorHelper.GetErrorMessage(errorInfo.Item1, errorInfo.Item2));
                }
                catch (DBManagerError ex)
                {
                    //DBManager logs the error already
                    UpdateSubmitForumCommentView(dBForumCommentDataList, EnumHelper.Status.Failure, ex.getErrorText());
                }
                catch (Exception ex)
                {
                    // Unexpected errors go to the shared handler and no submit event is raised.
                    ErrorManager.ExceptionHandler.HandleException("Error in ClientForumManager.SubmitForumCommentForLesson", ex);
                }
            });
        }

        //Get comments list for getting lesson comments and a single comment when submitting a comment
        private async Task<T> GetOrSubmitForumCommentForLesson<T>(int lessonId, string postMessage = null, string parentPost = null)
        {
            // T selects the call: List<ForumComment> fetches the lesson's comments, ForumComment
            // submits a top-level post, and any other T uses the reply endpoint. Failure from
            // HandleServiceError rethrows. RefreshTokenFailure notifies the listener that matches
            // T and returns default(T). Any other status retries with retryCount one higher.
            bool breakFromLoop = false;
            int retryCount = 0;
            T commentsList = default(T);

            do
            {
                try
                {
                    //if If comments list is passed, call the Get api
                    if (typeof(T).Equals(typeof(List<ForumComment>)))
                    {
                        List<ForumComment> readCommentsList = await ServiceAbstractionLayer.Instance().GetDefaultService()
                                                                        .GetForumCommentsForLesson(lessonId);
                        // The value's runtime type already equals T, so ChangeType only satisfies
                        // the generic return type.
                        commentsList = (T)Convert.ChangeType(readCommentsList, typeof(T));
                    }
                    else if (typeof(T).Equals(typeof(ForumComment)))
                    {
                        ForumComment postComment = await ServiceAbstractionLayer.Instance().GetDefaultService()
                                                .SubmitForumCommentForLesson(lessonId, postMessage, parentPost);
                        commentsList = (T)Convert.ChangeType(postComment, typeof(T));
                    }
                    else
                    {
                        Reply replyComment = await ServiceAbstractionLayer.Instance().GetDefaultService()
                                                    .SubmitReplyCommentForLesson(lessonId, postMessage, parentPost);
                        commentsList = (T)Convert.ChangeType(replyComment, typeof(T));
                    }
                    breakFromLoop = true;
                }
                catch (ServiceManagerError ex)
                {
                    EnumHelper.Status returnStatus = await ErrorHelper.HandleServiceError(loginObject, ex, retryCount);
                    retryCount++;

                    if (returnStatus == EnumHelper.Status.Failure)
                    {
                        breakFromLoop = true;
                        throw;
                    }
                    else if (returnStatus == EnumHelper.Status.RefreshTokenFailure)
                    {
                        breakFromLoop = true;
                        // The fetch path reports on ForumDataListener and both submit paths on
                        // SubmitForumDataListener; each listener is then cleared.
                        if (typeof(T).Equals(typeof(List<ForumComment>)))
                        {
                            UpdateForumCommentView(null, EnumHelper.Status.RefreshTokenFailure, string.Empty);
                        }
                        else
                        {
                            UpdateSubmitForumCommentView(null, EnumHelper.Status.RefreshTokenFailure, string.Empty);
                        }
                    }
                }

            } while (!breakFromLoop);
            return commentsList;
        }

        /// <summary>
        /// Copies the list into a new ObservableCollection for the event; a null list gives a null
        /// Result and ParentId is always 0.
        /// </summary>
        private void UpdateForumCommentView(List<ForumComment> forumCommentList, EnumHelper.Status currentStatus, string errorMsg)
        {
            ViewEventArgs<ForumComment> eventArgs = new ViewEventArgs<ForumComment>
            {
                Result = null
            };
            if (forumCommentList != null)
            {
                eventArgs.Result = new System.Collections.ObjectModel.ObservableCollection<ForumComment>(forumCommentList);
            }
            eventArgs.ParentId = 0;
            eventArgs.Status = currentStatus;
            eventArgs.ErrorText = errorMsg;

            ForumDataListener?.Invoke(this, eventArgs);

            if (currentStatus == EnumHelper.Status.RefreshTokenFailure)
            {
                //Reset the Event handler  so that refresh token will be called next time. This will be refreshed from the client layer
                ForumDataListener = null;
            }
        }

        /// <summary>
        /// Same as UpdateForumCommentView, but raises SubmitForumDataListener.
        /// </summary>
        private void UpdateSubmitForumCommentView(List<ForumComment> forumCommentList, EnumHelper.Status currentStatus, string errorMsg)
        {
            ViewEventArgs<ForumComment> eventArgs = new ViewEventArgs<ForumComment>
            {
                Result = null
            };
            if (forumCommentList != null)
            {
                eventArgs.Result = new System.Collections.ObjectModel.ObservableCollection<ForumComment>(forumCommentList);
            }
            eventArgs.ParentId = 0;
            eventArgs.Status = currentStatus;
            eventArgs.ErrorText = errorMsg;

            SubmitForumDataListener?.Invoke(this, eventArgs);

            if (currentStatus == EnumHelper.Status.RefreshTokenFailure)
            {
                //Reset the Event handler  so that refresh token will be called next time. This will be refreshed from the client layer
                SubmitForumDataListener = null;
            }
        }

        /// <summary>
        /// Diffs by Id. New server comments are inserted, and saved comments missing on the server
        /// are deleted. Matched comments that Compare finds different are updated with the saved
        /// _id copied in, and their saved replies missing from the server comment are queued for
        /// deletion. Equal matches are not written. Example: saved {a,b}, server {b',c}, b' changed
        /// and one of b's replies gone: c is inserted, b' updated, and that reply and a deleted.
        /// Any exception goes to ExceptionHandler and the empty list created at the start is
        /// returned.
        /// </summary>
        private List<ForumComment> CompareAndSaveForumCommentList(List<ForumComment> serverForumCommentList, List<ForumComment> savedForumCommentList, int lessonId)
        {
            List<ForumComment> insertCommentList = new List<ForumComment>();
            List<ForumComment> updateCommentList = new List<ForumComment>();
            List<ForumComment> deleteCommentList = new List<ForumComment>();
            List<Reply> deleteRepliesCommentList = new List<Reply>();
            List<ForumComment> retCommentList = new List<ForumComment>();

            try
            {
                // A null cache, left by a failed DB read, is treated as empty, so every server
                // comment is inserted.
                if (savedForumCommentList == null)
                {
                    savedForumCommentList = new List<ForumComment>();
                }
                foreach (ForumComment serverForumComment in serverForumCommentList)
                {
                    if (!savedForumCommentList.Any(p => p.Id.Equals(serverForumComment.Id)))
                    {
                        insertCommentList.Add(serverForumComment);
                    }
                    else
                    {
                        ForumComment savedForumComment = savedForumCommentList.FirstOrDefault(p => p.Id.Equals(serverForumComment.Id));

                        if (!savedForumComment.Compare(serverForumComment))
                        {
                            serverForumComment._id = savedForumComment._id;
                            updateCommentList.Add(serverForumComment);

                            // A null RepliesList counts as no replies: a null saved list gives
                            // nothing to delete, and a null server list queues every saved reply
                            // for deletion.
                            foreach (Reply reply in savedForumComment.RepliesList ?? new List<Reply>())
                            {
                                if (serverForumComment.RepliesList == null || !serverForumComment.RepliesList.Any(p => p.Id == reply.Id))
                                {
                                    deleteRepliesCommentList.Add(reply);
                                }
                            }
                        }
                    }
                }

                foreach (var savedCourseIten in savedForumCommentList)
                {
                    if (!serverForumCommentList.Any(p => p.Id == savedCourseIten.Id))
                    {
                        deleteCommentList.Add(savedCourseIten);
                    }
                }

                // One call writes all four change sets for this lesson; the result is then read
                // back from the database.
                DBAbstractionLayer.Instance().GetDefaultDB().SetAllForumComments(insertCommentList, updateCommentList,
                       deleteCommentList, deleteRepliesCommentList, lessonId);

                retCommentList = DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentsForLesson(lessonId);
            }
            catch (Exception ex)
            {
                ErrorManager.ExceptionHandler.HandleException("CompareAndSaveForumCommentList: ", ex);
            }

            return retCommentList;
        }

        /// <summary>
        /// Stores the login manager that the retry helper passes to HandleServiceError; call this
        /// before loading or posting.
        /// </summary>
        public void SetLoginObjectType(IClientLoginManager loginObject)
        {
            this.loginObject = loginObject;
        }
    }
}
