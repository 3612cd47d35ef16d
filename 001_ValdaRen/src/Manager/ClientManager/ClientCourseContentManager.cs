/*
 * Loads, merges and publishes a course's content items, and pushes offline lesson and quiz
 * progress, all through one lazily created instance. GetCourseContent runs on a background task.
 * It shows locally stored items first, then fetches the server copy through a retry loop driven by
 * ErrorHelper. It splits the difference into insert, update and delete sets, writes them, re-reads
 * the stored items and raises ViewCourseItemsListener again. Results reach the view model only
 * through the two events, each wrapped in ViewEventArgs with a status and error text. The login
 * object from SetLoginObjectType goes to ErrorHelper and to the lesson and quiz managers; until it
 * is set they receive null.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Manager.ServiceManager;
using ValdaRen.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static ValdaRen.Helpers.ErrorHelper;
using static ValdaRen.Helpers.EnumHelper;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// This class is responsible for handling all the course content related AL client calls.
    /// </summary>
    internal class ClientCourseContentManager : IClientCourseContentManager
    {
        #region PROPERTIES
        /// <summary>
        /// Event to notify this status to the view model layer.
        /// </summary>
        public event ClientConstants.CourseItemsListener ViewCourseItemsListener;

        /// <summary>
        /// Event to notify this status to the view model layer.
        /// </summary>
        public event ClientConstants.DownloadCourseItemResponseListener ViewDownloadCourseItemListener;

        /// <summary>
        /// Lazy&lt;T&gt; defers construction to the first Instance read, and the private
        /// constructor keeps this the only instance.
        /// </summary>
        private static readonly Lazy<ClientCourseContentManager> CCourseContentManager =
                              new Lazy<ClientCourseContentManager>(() => new ClientCourseContentManager());

        /// <summary>
        /// Handed to ErrorHelper.HandleServiceError on service errors and to the lesson and quiz
        /// managers before each push.
        /// </summary>
        private IClientLoginManager loginObject;
        #endregion

        #region CONSTRUCTORS
        private ClientCourseContentManager()
        {
        }
        #endregion

        #region SINGLETON
        public static ClientCourseContentManager Instance
        {
            get
            {
                return CCourseContentManager.Value;
            }
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Returns at once, because all work runs on a thread-pool task. The view learns of results
        /// only through ViewCourseItemsListener, possibly twice: once with local data and once
        /// after the server merge.
        /// </summary>
        public void GetCourseContent(Course courseObj)
        {
            Task.Run(async () =>{
                // Both CourseContent objects start with null item lists, so the later
                // LearningFlowType comparison and the failure paths always have an object, even if
                // a call never assigns one.
                List<CourseItem> savedCourseItemsList=null;  List<CourseItem> serverCourseItemList = null;  List<CourseItem> updatedCourseItemsList = null; CourseContent serverCourseContent = new CourseContent(null); CourseContent savedCourseContent = new CourseContent(null);
                //Step-1: Call DB and get all local courseContent data for this course
                try
                {
                    savedCourseContent = DBAbstractionLayer.Instance().GetDefaultDB().GetCourseContent(courseObj);
                    savedCourseItemsList = savedCourseContent.CourseItems;
                    //update view
                    if (savedCourseItemsList != null && savedCourseItemsList.Count > 0)
                    {
                        // Local data is published first so the view is filled before the network
                        // call completes.
                        UpdateCourseItemsView(savedCourseContent, Helpers.EnumHelper.Status.Success, string.Empty);
                    }
                }
                catch (DBManagerError) { }

                // A failed database read above is swallowed and the server fetch still runs.
                // savedCourseItemsList then stays null, and the merge treats that as an empty
                // local list.
                try
                {
                    //Step-: Call AL-Service to check whether local course content data is up to date or not?
                    //If not then receive all the data for this course from server
                    serverCourseContent = await GetAllCourseContent(courseObj);
                    serverCourseItemList = serverCourseContent.CourseItems;
                    
                    //Step-4: Compare Received data from SERVER and the local data and find out the updated content
                    updatedCourseItemsList = CompareAndSaveCourseItemList(serverCourseItemList, savedCourseItemsList, courseObj);
                    // The stored list, re-read after saving, replaces the raw server list, so the
                    // view gets database ids and merged local progress.
                    serverCourseContent.CourseItems = updatedCourseItemsList;
                    //Step-5: Update Learning type
                    courseObj.LearningFlowType = serverCourseContent.LearningFlowType;
                    // The flow type is written to the database only when the server value differs
                    // from the stored one.
                    if (serverCourseContent.LearningFlowType != savedCourseContent.LearningFlowType)
                    {
                        DBAbstractionLayer.Instance().GetDefaultDB().SetLearningFlowType(courseObj);
                    }
                    //Step-6: Send status to UI to update CourseContentView
                    UpdateCourseItemsView(serverCourseContent, Helpers.EnumHelper.Status.Success, string.Empty);

                    //Call to validate the certificate
                    UpdateCourseCertificate(courseObj);

                }
                catch (ServiceManagerError serviceManagerError)
                {
                    // savedCourseItemsList is null when the first database read failed; the view
                    // is then told of the failure.
                    if (savedCourseItemsList != null && savedCourseItemsList.Count > 0)
                        return;

                    // GetErrorInfo yields a pair that GetErrorMessage turns into the text sent
                    // with the Failure status.
                    var errorInfo = serviceManagerError.GetErrorInfo();
                    UpdateCourseItemsView(savedCourseContent, Helpers.EnumHelper.Status.Failure, Helpers.ErrorHelper.GetErrorMessage(errorInfo.Item1, errorInfo.Item2));
                }
                catch (DBManagerError dbManagerError)
                {
                    // As with service errors, no failure is reported once local items have already
                    // been shown.
                    if (savedCourseItemsList != null && savedCourseItemsList.Count > 0)
                        return;

                    // updatedCourseItemsList is null if the error came from
                    // CompareAndSaveCourseItemList. It holds the merged list if the error came
                    // from SetLearningFlowType.
                    var localCourseContent = new CourseContent(updatedCourseItemsList);//as we have onlu one list
                    UpdateCourseItemsView(localCourseContent, Helpers.EnumHelper.Status.Failure, Helpers.ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.GetCourseContent, ErrorHelper.StatusCodes.Data_Fetch_Error));
                }
                catch (Exception e)
                {
                    // Any other exception is only logged; the view receives no event for it.
                    ExceptionHandler.HandleException("Error in ClientCourseContentManager.GetCourseContent: ", e);
                }
            });
        }

        /// <summary>
        /// Publishes all course items with downloaded lessons through
        /// ViewDownloadCourseItemListener from a background task. A null list from the database
        /// raises no event, and a database error raises a Failure event whose Result is null.
        /// </summary>
        public void GetDownloadedCourseItemLessons()
        {
            Task.Run(() => {
                List<CourseItem> courseItemsDownloadedList = null;
                //Step-1: Call DB and get all downloaded lessons
                try
                {
                    courseItemsDownloadedList = DBAbstractionLayer.Instance().GetDefaultDB().GetDownloadedCourseItemLessons();
                    if (courseItemsDownloadedList != null)
                    {
                        UpdateDownloadsView(courseItemsDownloadedList, EnumHelper.Status.Success, string.Empty);
                    }
                }
                catch (DBManagerError dbError)
                {
                    UpdateDownloadsView(courseItemsDownloadedList, EnumHelper.Status.Failure, dbError.getErrorText());
                }
            });
        }

        /// <summary>
        /// Deletes a downloaded lesson's files: each local transcript track first, then the lesson
        /// file itself. Items that are not lessons, or that lack LessonData, are ignored, and no
        /// database rows are changed here.
        /// </summary>
        public void DeleteDownloadedCourseItems(CourseItem courseItem)
        {
            Task.Run(async () => {
                IOpenUrl iOpenUrlService = DependencyService.Get<IOpenUrl>();
            //Delete the file from disc
            if (courseItem != null && 
                  courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Lesson) &&
                  courseItem.LessonData != null)
                {
                    Lesson lesson = courseItem.LessonData;
                //delete the downloaded audio transcripts
                if (!string.IsNullOrEmpty(lesson.TextTracksLocal))
                {
                    // TextTracksLocal holds a JSON array of TextTrack. Each track's Src is deleted
                    // in its own try, so one failed deletion does not stop the rest.
                    List<TextTrack> textTracks = JsonConvert.DeserializeObject<List<TextTrack>>(lesson.TextTracksLocal);

                    foreach (TextTrack track in textTracks)
                    {
                        try
                        {
                            await iOpenUrlService.DeleteLocalFile(track.Src);
                        }
                        catch (Exception e)
                        {
                            ExceptionHandler.HandleException("ClientCourseContentManager.DeleteDownloadedCourseItems : ", e);
                        }
                    }
                }


                string localPath = null;
                // LocalPath is preferred and LessonDownloadUrl is the fallback. With neither set,
                // the method returns after deleting only the transcripts.
                if (!string.IsNullOrEmpty(lesson.LocalPath))
                {
                    localPath = lesson.LocalPath;
                }
                else if (!string.IsNullOrEmpty(lesson.LessonDownloadUrl))
                {
                    localPath = lesson.LessonDownloadUrl; //There was no file downloaded to Sd-Card. But we still have a downloaded entry in db
                }
                else
                {
                    return;
                }
                // Only the text after the last '/' is passed on: "a/b/lesson1.mp4" becomes
                // "lesson1.mp4". With no '/', LastIndexOf gives -1 and the whole string is kept.
                var filename = localPath.Substring(localPath.LastIndexOf("/") + 1);
                    try
                    {

                        await iOpenUrlService.DeleteLocalFile(filename);
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.HandleException("ClientCourseContentManager.DeleteDownloadedCourseItems : ", e);
                    }
                }
            });
        }

        /// <summary>
        /// Passes the three change sets and the course straight to the default database in one
        /// call.
        /// </summary>
        public void SetCourseItemDetails(List<CourseItem> insertList, List<CourseItem> updateList, List<CourseItem> deleteList, Course courseObj)
        {
            DBAbstractionLayer.Instance().GetDefaultDB().SetAllCourseItems(insertList, updateList, deleteList, courseObj);
        }

        /// <summary>
        /// This method will retrieve all the notSynced CourseItems from Db. For each one of them it will check the type and accordingly call the respective manager that will handle it.
        /// 
        /// </summary>
        public async Task<Helpers.EnumHelper.Status> SyncOfflineLessonAndQuiz()
        {
            // Lessons, and quizzes other than exams, are pushed by their own managers, lessons
            // first. The result is Success only when every pushed group succeeded, and an empty
            // group counts as success.
            return await Task.Run(async () =>
            {
                try
                {
                    List<CourseItem> notSyncedCourseItemList = GetAllNotSyncedCourseItems();
                    if (notSyncedCourseItemList != null)
                    {
                        List<CourseItem> lessonList = notSyncedCourseItemList.Where(x => x.ItemType == ConversionHelper.ConvertValue<int>(Helpers.EnumHelper.CourseModuleType.Lesson)).ToList();
                        // x.QuizData?.QuizType is null when QuizData is null; null compares
                        // unequal to the exam value, so such quizzes are included.
                        List<CourseItem> quizList = notSyncedCourseItemList.Where(x => (x.ItemType == ConversionHelper.ConvertValue<int>(Helpers.EnumHelper.CourseModuleType.Quiz)) && x.QuizData?.QuizType != ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam)).ToList();

                        Status lessonSyncState = Status.Success;
                        Status quizSyncState = Status.Success;

                        if (lessonList.Count > 0)
                        {
                            lessonSyncState = await PushLessonStatus(lessonList);
                        }

                        if (quizList.Count > 0)
                        {
                            quizSyncState = await PushQuizStatus(quizList);
                        }


                        if (lessonSyncState == Status.Success && quizSyncState == Status.Success)
                        {
                            return Status.Success;
                        }
                        else
                        {
                            return Status.Failure;
                        }
                    }
                    // Reached only when the database returned a null list. A database error gives
                    // an empty list instead, which ends as Success with nothing pushed.
                    return Status.Failure;

                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException("Error Syncing offline lessons and quiz in ClientCourseContentManager.SyncOfflineLessonAndQuiz ", e);
                    return Status.Failure;
                }

            });
        }

        public void SetLoginObjectType(IClientLoginManager loginObject)
        {
            this.loginObject = loginObject;
        }

        //Messaging
        public void GetMessages()
        {
        }

        public void SendMessage()
        {
        }

        public void ReceiveMessages()
        {
        }
        #endregion

        #region INTERNAL_METHODS

        /// <summary>
        /// Copies the list into an ObservableCollection, or leaves Result null when there is no
        /// list. ParentId marks the event as coming from the course manager.
        /// </summary>
        internal void UpdateDownloadsView(List<CourseItem> courseItemList, EnumHelper.Status status, string errorText)
        {

            ViewEventArgs<CourseItem> result = new ViewEventArgs<CourseItem>
            {
                Result = null
            };

            if (null != courseItemList)
            {

                result.Result = new ObservableCollection<CourseItem>(courseItemList);
            }
            result.ParentId = ConversionHelper.ConvertValue<int>(EnumHelper.ParentClientClassTypes.ClientCourseManager);
            result.Status = status;
            result.ErrorText = errorText;
            ViewDownloadCourseItemListener?.Invoke(this, result);
        }
        #endregion

        #region PRIVATE_METHODS

        /// <summary>
        /// Gives the quiz manager the stored login object, then returns its push task without
        /// awaiting it.
        /// </summary>
        private Task<Status> PushQuizStatus(List<CourseItem> quizList)
        {
            ClientQuizManager quizManager = ClientQuizManager.Instance;
            quizManager.SetLoginObjectType(loginObject);
            return quizManager.PushQuizStatus(quizList);
        }

        /// <summary>
        /// Same hand-off as PushQuizStatus, to the lesson manager.
        /// </summary>
        private Task<Status> PushLessonStatus(List<CourseItem> lessonList)
        {
            ClientLessonManager lessonManager = ClientLessonManager.Instance;
            lessonManager.SetLoginObjectType(loginObject);
            return lessonManager.PushLessonStatus(lessonList);
        }

        /// <summary>
        /// A database error becomes an empty list instead of propagating, so
        /// SyncOfflineLessonAndQuiz sees nothing to sync.
        /// </summary>
        private List<CourseItem> GetAllNotSyncedCourseItems()
        {
            List<CourseItem> notSyncedCourseItems = null;
            try
            {
                notSyncedCourseItems = DBAbstractionLayer.Instance().GetDefaultDB().GetAllNotSyncedCourseItems();
            }
            catch (DBManagerError dbError)
            {
                return Enumerable.Empty<CourseItem>().ToList();
            }
            return notSyncedCourseItems;
        }

        /// <summary>
        /// Get all the details of a course.
        /// </summary>
        /// <param name="courseObj"></param>
        /// <returns>"Course content"</returns>
        private async Task<CourseContent> GetAllCourseContent(Course courseObj)
        {
            // Loops until a call succeeds or ErrorHelper returns Failure or RefreshTokenFailure.
            // Any other status retries with retryCount increased, and that count is passed back to
            // ErrorHelper.
            bool breakFromLoop = false; int retryCount = 0;
            CourseContent serverCourseContent = new CourseContent(null);
            do
            {
                try
                {
                    serverCourseContent = await ServiceAbstractionLayer.Instance().GetDefaultService().GetAllCourseContent(courseObj);
                    breakFromLoop = true;
                }
                catch (ServiceManagerError serviceManagerError)
                {
                    Status statusFlag = await ErrorHelper.HandleServiceError(loginObject, serviceManagerError, retryCount);
                    retryCount++;//* NOTE: Supported up to only 1 retry.
                    if (statusFlag == Status.Failure)
                    {
                        breakFromLoop = true;
                        // Rethrows the original ServiceManagerError, which GetCourseContent
                        // catches.
                        throw;
                    }
                    else if (statusFlag == Status.RefreshTokenFailure)
                    {
                        breakFromLoop = true;
                        // No exception is thrown here. The view is told directly, and the
                        // CourseContent created above, whose item list is null, is returned to the
                        // caller.
                        UpdateCourseItemsView(null, Status.RefreshTokenFailure, null);
                    }
                }
            } while (!breakFromLoop);
            return serverCourseContent;
        }

        /// <summary>
        /// Update CourseContentView
        /// </summary>
        /// <param name="courseContent"></param>
        private void UpdateCourseItemsView(CourseContent courseContent, Status currentStatus, string errorMsg)
        {
            // Result stays null unless item data is present. With a null content, as on a
            // refresh-token failure, the event carries only status, ParentId and error text.
            ViewEventArgs<CourseItem> result = new ViewEventArgs<CourseItem>
            {
                Result = null
            };

            if (null != courseContent && null != courseContent.CourseItems)
            {
                result.Result = new ObservableCollection<CourseItem>(courseContent.CourseItems);
            }
            if (null != courseContent)
            {
                result.LearningFlowType = courseContent.LearningFlowType;
            }
            result.ParentId = ConversionHelper.ConvertValue<int>(EnumHelper.ParentClientClassTypes.ClientCourseManager);
            result.Status = currentStatus;
            result.ErrorText = errorMsg;
            ViewCourseItemsListener?.Invoke(this, result);
            // After a refresh-token failure every subscriber is dropped, so later events reach no
            // handler until the view model subscribes again.
            if (currentStatus == EnumHelper.Status.RefreshTokenFailure)
            {
                ViewCourseItemsListener = null;
            }
        }

        /// <summary>
        /// Database errors from the certificate update are swallowed, so they cannot change the
        /// success GetCourseContent has already published.
        /// </summary>
        private void UpdateCourseCertificate(Course courseObj)
        {
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().UpdateCourseCertificate(courseObj) ;
            }
            catch (DBManagerError dbManagerError)
            {
            }
        }

        /// <summary>
        /// Compares the two lists by Id. Server items missing locally are inserted, shared items
        /// are updated when they differ or are quizzes, and local items absent from the server are
        /// deleted. For server ids {1,2} and local ids {2,3}, 1 is inserted, 2 is updated if
        /// changed, and 3 is deleted. All three sets are written together, then the stored list is
        /// re-read and returned.
        /// </summary>
        private List<CourseItem> CompareAndSaveCourseItemList(List<CourseItem> serverCourseItemList, List<CourseItem> savedCourseItemList, Course courseObj)
        {
            List<CourseItem> updatedCourseItemList = null; List<CourseItem> deleteList = new List<CourseItem>(); List<CourseItem> updateList = new List<CourseItem>(); List<CourseItem> insertList = new List<CourseItem>();
            try
            {
                // savedCourseItemList is null when the first read failed; then every server item
                // is new.
                savedCourseItemList = savedCourseItemList ?? new List<CourseItem>();
                foreach (var serverCourseItem in serverCourseItemList)
                {
                    if (!savedCourseItemList.Any(p => p.Id == serverCourseItem.Id))
                    {
                        insertList.Add(serverCourseItem);
                        continue;
                    }
                    var savedCourseItem = savedCourseItemList.FirstOrDefault(p => p.Id == serverCourseItem.Id);
                    if (!(savedCourseItem.Compare(serverCourseItem)) || serverCourseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Quiz))//Need to store all the quiz'ids of a course no matter they are same
                    {
                        // The update keeps the local row id and course id, so the database updates
                        // the existing row rather than adding one.
                        serverCourseItem._courseItemid = savedCourseItem._courseItemid;
                        serverCourseItem.CourseId = savedCourseItem.CourseId;
                        // Keeps the local completion percentage and sync state while the local
                        // item is NotSynced, so offline progress is not lost.
                        ClientCourseItemComparator.Instance.MergeLocalCompletionPercentage(serverCourseItem, savedCourseItem);
                        updateList.Add(serverCourseItem);
                    }
                }

                //iterate all local list.. to check whether server's list is having the same or not..other wise it is deleted
                foreach (var savedCourseItem in savedCourseItemList)
                {
                    if (!serverCourseItemList.Any(p => p.Id == savedCourseItem.Id))
                    {
                        deleteList.Add(savedCourseItem);
                        continue;
                    }
                }

                // Write and re-read happen in this order, so the returned list reflects the saved
                // state, including database-assigned ids for inserted items.
                DBAbstractionLayer.Instance().GetDefaultDB().SetAllCourseItems(insertList, updateList, deleteList, courseObj);
                updatedCourseItemList = DBAbstractionLayer.Instance().GetDefaultDB().GetCourseContent(courseObj).CourseItems;
            }
            catch (DBManagerError)
            {
                //DBManager logs the error already
                throw;
            }
            catch (Exception e)
            {
                // Any other error is wrapped as a plain Exception, so callers reach the general
                // handler; a DBManagerError is let through unchanged above.
                throw new Exception("Exception Inside ClientCourseContentManager.CompareAndSaveCourseItemList : " + e.Message + "\n" + e.StackTrace, e);
            }
            return updatedCourseItemList;
        }

        #endregion
    }
}
