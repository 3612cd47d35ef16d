/*
 * Handles quiz work on the client: it reads questions from the local database and raises
 * ViewQuizQuestionsListener, saves attempts, and submits answers to the service. A submission for
 * any quiz type other than Exam is saved locally first, and its sync flag is cleared only after
 * the server accepts it; PushQuizStatus later resends the attempts that are still unsynced. Every
 * server submission goes through PushQuizStatusToServer, which repeats a failed call while
 * HandleServiceError returns Success, passing it the login manager stored by SetLoginObjectType.
 * Exam photos are read and deleted through the platform IOpenUrl dependency service. Warning
 * CS4014 is disabled because GetQuizQuestions starts a Task.Run without awaiting it.
 */
#pragma warning disable 4014

namespace ValdaRen.Manager.ClientManager
{
    using ValdaRen.Manager.ErrorManager;
    using ValdaRen.Model;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using static ValdaRen.Helpers.EnumHelper;
    using static ValdaRen.Helpers.ErrorHelper;

    /// <summary>
    /// A lazily created singleton, like the notification manager, reached only through Instance.
    /// </summary>
    public class ClientQuizManager : IClientQuizManager
    {
        static readonly Lazy<ClientQuizManager> CQuizManager = new Lazy<ClientQuizManager>
                                                                   (() => new ClientQuizManager());

        /// <summary>
        /// Passed to HandleServiceError on each failed submission. It stays null until
        /// SetLoginObjectType is called.
        /// </summary>
        private IClientLoginManager loginObject;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ClientQuizManager Instance => CQuizManager.Value;

        /// <summary>
        /// Raised from a thread-pool thread inside Task.Run, so UI handlers must move to the main
        /// thread themselves.
        /// </summary>
        public event ClientConstants.QuizQuestionsResponseListener ViewQuizQuestionsListener;

        private ClientQuizManager()
        {
        }

        public void GetQuizQuestions(int quizId)
        {
            // The task is not awaited. A database error is logged and no event is raised, so the
            // view receives nothing in that case.
            Task.Run(() =>
            {
                List<Question> quizQuestionsListFromLocalDb = null;
                try
                {
                    quizQuestionsListFromLocalDb = DBAbstractionLayer.Instance().GetDefaultDB().GetQuizQuestions(quizId);
                    // Reports Success whatever the read returned. A null list reaches the view as
                    // a null Result.
                    UpdateQuizQuestionsView(quizQuestionsListFromLocalDb, Status.Success, string.Empty);
                }
                catch (DBManagerError dbError)
                {
                    ExceptionHandler.HandleException("Error in ClientQuizManager.GetQuizQuestions", dbError);
                }
            });
        }

        private void UpdateQuizQuestionsView(List<Question> questionsList, Status status, string errorText)
        {
            ViewEventArgs<Question> viewParams = new ViewEventArgs<Question> { Result = null };
            if (questionsList != null)
            {
                viewParams.Result = new System.Collections.ObjectModel.ObservableCollection<Question>(questionsList);
            }
            // The question event always carries 0 as its parent id.
            viewParams.ParentId = 0;
            viewParams.Status = status;
            viewParams.ErrorText = errorText;
            // The null-conditional invoke skips the call when there are no subscribers.
            ViewQuizQuestionsListener?.Invoke(this, viewParams);
        }

        /// <summary>
        /// For any quizType other than QuizType.Exam, the attempt is saved locally first. If that
        /// save fails, the method returns before any network call, with the save's status.
        /// QuizType.Exam is sent without a local copy and without a sync flag to clear.
        /// </summary>
        public async Task<SubmitQuizResponse> SubmitAnswersToQuiz(int quizId, List<SubmitAnswer> submitAnswers, double completionPercentage, int quizType)
        {
            // Stays null when the push itself throws, and that null is what the catch blocks below
            // return.
            SubmitQuizResponse submitQuizResponse = null;
            if (quizType != (int)QuizType.Exam)
            {
                // Saves the attempt before any network call, so the answers survive a failed
                // submission and can be resent by PushQuizStatus.
                Status status = SaveUserQuizAttempt(quizId, submitAnswers, completionPercentage);
                if (status != Status.Success)
                {
                    return new SubmitQuizResponse { Status = status };
                }
            }

            try
            {
                submitQuizResponse = await PushQuizStatusToServer(quizId, submitAnswers);
                // The response status can be Failure without any exception, when
                // HandleServiceError gave up. The sync flag is then left set for a later
                // PushQuizStatus.
                if (quizType != (int)QuizType.Exam && submitQuizResponse.Status == Status.Success)
                {
                    List<int> _ = new List<int>
                            {
                                quizId
                            };
                    // Clears the sync flag only for this quiz id, with the quiz course item type.
                    DBAbstractionLayer.Instance().GetDefaultDB().ClearSyncState(_, CourseItemType.Quiz);
                }
            }
            catch (DBManagerError dbError)
            {
                // If ClearSyncState threw after a successful push, the server's response is still
                // returned while the quiz stays marked not synced.
                return submitQuizResponse;
            }
            catch (ServiceManagerError serviceError)
            {
                return submitQuizResponse;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error submitting answers to service", ex);
                // Exceptions from outside the service and database error types are logged first.
                // The return value is null if the push never completed.
                return submitQuizResponse;
            }
            return submitQuizResponse;
        }   

        /// <summary>
        /// Saves the User quiz attempt in device.
        /// </summary>
        /// <returns>Success if saved. Failure otherwise.</returns>
        /// <param name="quizId">Quiz id.</param>
        /// <param name="submitAnswer">Submit answer.</param>
        /// <param name="completionPercentage">Completion percentage.</param>
        public Status SaveUserQuizAttempt(int quizId, List<SubmitAnswer> submitAnswer, double completionPercentage)
        {
            // Any exception becomes Failure without being logged, which lets SubmitAnswersToQuiz
            // stop before contacting the server.
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().SaveUserQuizAttempt(quizId, submitAnswer, completionPercentage);
            }
            catch (Exception ex)
            {
                return Status.Failure;
            }
            return Status.Success;
        }

        public void UpdateLocalUserScore(double score, int quizId)
        {
            // A failure is logged and not rethrown, so callers cannot tell whether the score was
            // stored.
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().UpdateLocalUserScore(score, quizId);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in ClientQuizManager.UpdateLocalUserScore", ex);
            }
        }

        /// <summary>
        /// Gets the number of quiz questions in a quiz.
        /// </summary>
        /// <returns>The number of quiz questions.</returns>
        /// <param name="quizId">Quiz identifier.</param>
        public int GetNumberOfQuizQuestions(int quizId)
        {
            try
            {
                // Only a database error maps to 0 questions. Other exception types reach the
                // caller.
                return DBAbstractionLayer.Instance().GetDefaultDB().GetNumberOfQuizQuestions(quizId);
            }
            catch (DBManagerError dbError)
            {
                return 0;
            }
        }

        /// <summary>
        /// Pushes the status of all the local quizzes that are not synced to server
        /// </summary>
        /// <returns>The quiz status.</returns>
        public async Task<Status> PushQuizStatus(List<CourseItem> quizList)
        {
            // Starts as Success and turns Failure when any single quiz fails, but the loop keeps
            // going.
            Status status = Status.Success;
            try
            {
                // The helper returns an empty dictionary when the read throws, so that case yields
                // Success with nothing sent. The Failure branch below is taken only for a null
                // result from the database.
                Dictionary<int, List<SubmitAnswer>> quizNotSynced = GetAllNotSyncedCourseQuiz(quizList);
                if (quizNotSynced != null)
                {
                    // Quizzes are sent one after another. For example, with three pending quizzes
                    // where the second fails, the first and third are cleared and the result is
                    // Failure.
                    foreach (KeyValuePair<int, List<SubmitAnswer>> keyValue in quizNotSynced)
                    {
                        var responseObj = new List<int>
                            {
                                keyValue.Key
                            };
                        var response = await PushQuizStatusToServer(keyValue.Key, keyValue.Value);
                        if (response.Status == Status.Success)
                        {
                            // Each confirmed quiz is cleared right away, so an exception later in
                            // the loop does not undo earlier clears.
                            DBAbstractionLayer.Instance().GetDefaultDB().ClearSyncState(responseObj, CourseItemType.Quiz);
                        }
                        else
                        {
                            status = Status.Failure;
                        }
                    }
                    return status;
                }
                else
                {
                    return Status.Failure;
                }
            }
            catch (ServiceManagerError serviceError)
            {
                // An exception stops the loop, and quizzes not reached yet keep their not-synced
                // flag.
                status = Status.Failure;
                return status;
            }
            catch (DBManagerError dbError)
            {
                status = Status.Failure;
                return status;
            }
            catch (Exception ex)
            {
                status = Status.Failure;
                return status;
            }
        }

        /// <summary>
        /// The loop exits when a call returns normally or when HandleServiceError returns anything
        /// other than Success. How many retries happen therefore depends on what HandleServiceError
        /// does with the growing retryCount.
        /// </summary>
        private async Task<SubmitQuizResponse> PushQuizStatusToServer(int key, List<SubmitAnswer> value)
        {
            bool isTokenRefresh = false;
            int retryCount = 0;
            SubmitQuizResponse response = null;
            do
            {
                try
                {
                    response = await ServiceAbstractionLayer.Instance()
                                        .GetDefaultService()
                                        .SubmitAnswersToQuiz(key, value);
                    // Despite its name, this flag means the loop is finished. It is set on a
                    // normal return and when a retry is refused.
                    isTokenRefresh = true;
                }
                catch (ServiceManagerError serviceError)
                {
                    // retryCount starts at 0 and rises after each failure, so the first failure
                    // passes 0, the second 1, and so on.
                    Status status = await HandleServiceError(loginObject, serviceError, retryCount);
                    // When the handler returns Success, this placeholder is replaced by the next
                    // call's response, or by another placeholder if that call fails too.
                    response = new SubmitQuizResponse
                    {
                        Status = status
                    };
                    retryCount++;
                    if (status != Status.Success)
                    {
                        isTokenRefresh = true;
                    }
                }
            }
            while (!isTokenRefresh);
            return response;
        }

        private Dictionary<int, List<SubmitAnswer>> GetAllNotSyncedCourseQuiz(List<CourseItem> quizList)
        {
            // Starts empty, so a failed read returns an empty dictionary and not null.
            Dictionary<int, List<SubmitAnswer>> quizNotSynced = new Dictionary<int, List<SubmitAnswer>>();
            try
            {
                quizNotSynced = DBAbstractionLayer.Instance().GetDefaultDB().GetAllNotSyncedCourseQuiz(quizList);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in GetAllNotSyncedCourseQuiz", ex);
            }
            return quizNotSynced;
        }

        public void SetLoginObjectType(IClientLoginManager loginObject)
        {
            this.loginObject = loginObject;
        }

        /// <summary>
        /// The photo streams are read before the try block, so an exception from the platform
        /// service reaches the caller directly.
        /// </summary>
        public async Task<Status> UploadUserImageOnExamQuiz(int quizId)
        {
            List<System.IO.Stream> photoPaths = DependencyService.Get<IOpenUrl>().ReadUserExamTakeImagesFromLocal();

            Status uploadStatus = Status.Success;
            try
            {
                // No photos means Failure, returned without calling the service.
                if (photoPaths != null && photoPaths.Count > 0)
                {
                    uploadStatus = await ServiceAbstractionLayer.Instance().GetDefaultService().UploadUserImageOnExamQuiz(quizId, photoPaths);
                }
                else
                {
                    uploadStatus = Status.Failure;
                }

            }
            catch (ServiceManagerError serviceError)
            {
                // Only service errors map to Failure here, and other exception types reach the
                // caller.
                uploadStatus = Status.Failure;
            }
            return uploadStatus;
        }
        public void UpdateExamAttempts(int userAttempts, int quizId)
        {
            try
            {
                // The failure is logged and not rethrown, like UpdateLocalUserScore.
                DBAbstractionLayer.Instance().GetDefaultDB().UpdateExamAttempts(userAttempts, quizId);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in ClientQuizManager.UpdateExamAttempts", ex);
            }
        }

        /// <summary>
        /// Deletes the temporary user images for exam.
        /// </summary>
        public void DeleteTempUserImagesForExam()
        {
            try
            {
                // Any failure is rethrown wrapped in a new Exception with the original as its
                // inner exception, so callers must catch it.
                DependencyService.Get<IOpenUrl>().DeleteTempFilesForCameraImages();
            }
            catch (Exception e)
            {
                throw new Exception("DeleteTempFilesForCameraImages :", e);
            }
        }
    }
}
