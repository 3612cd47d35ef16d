/*
 * Coordinates course data between the local database (through DBAbstractionLayer) and the remote
 * service (through ServiceAbstractionLayer), and is used as one lazily created shared instance.
 * The main flow, GetRegisteredCourses, first shows the registered courses already stored locally.
 * It then fetches registered categories from the service with retries, diffs them against the
 * stored ones, saves the differences, re-reads the database and shows the result. Every result
 * reaches the UI through ViewCourseListener, raised by UpdateCoursesView, and local progress and
 * certificate data are merged into incoming server courses before they are saved.
 * SetLoginObjectType must be called before GetUserStatus reaches its token check, and the service
 * retry loop passes that same object to ErrorHelper.
 */
using System;
using System.Threading.Tasks;
using static ValdaRen.CoursesViewModelLocator;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ValdaRen.Model.T;
using static ValdaRen.Helpers.EnumHelper;
using ValdaRen.Model.CKBModels;
using Plugin.Connectivity;
using Refit;
using System.Net;

namespace ValdaRen.Manager.ClientManager
{
    class ClientCourseManager : IClientCourseManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the single instance on the first read of
        /// Instance, and builds it once even when several threads read it at the same time; the
        /// private constructor leaves Instance as the only way to get one.
        /// </summary>
        private static readonly Lazy<ClientCourseManager> CCourseManager = new Lazy<ClientCourseManager>(() => new ClientCourseManager());

        /// <summary>
        /// Receives every course result built by UpdateCoursesView. When it is empty, it is filled
        /// with CoursesViewModel.OnCoursesResult on the next notification that is not a
        /// RefreshTokenFailure, and a RefreshTokenFailure notification removes all handlers after
        /// invoking them.
        /// </summary>
        public event ClientConstants.CourseResponseListener ViewCourseListener;

        /// <summary>
        /// Set only through SetLoginObjectType and null until then, so TokenRefreshRequired throws
        /// a NullReferenceException if it is reached first.
        /// </summary>
        private IClientLoginManager loginObject;

        private ClientCourseManager()
        {

        }

        public static ClientCourseManager Instance
        {
            get { return CCourseManager.Value; }
        }

        void IClientCourseManager.DownloadCourse()
        {

        }

        /// <summary>
        /// Shows only what the database already holds for registered categories, without contacting
        /// the service. The view is notified only when at least one course is found, with the
        /// broadcast flag off; an empty result sends nothing. Returns false only on a
        /// DBManagerError, and since there is no await the work runs synchronously before the task
        /// completes.
        /// </summary>
        public async Task<bool> GetRegisteredLocalCourses()
        {
            List<Category> savedCategoryList = null;
            List<Course> savedCoursesList = null;

            try
            {
                //Get registered courses.
                savedCategoryList = DBAbstractionLayer.Instance().GetDefaultDB().GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus.Registered);
                savedCoursesList = PopulateSavedCoursesListFromCategories(savedCategoryList);
                if (savedCoursesList.Count > 0)
                {
                    UpdateCoursesView(savedCoursesList, EnumHelper.Status.Success, string.Empty, false);
                }

            }
            catch (DBManagerError e)
            {
                return false;
            }        
            return true;
        }
        /// <summary>
        /// Passes one category to the database; a DBManagerError propagates to the caller
        /// unchanged.
        /// </summary>
        public void SetOrganizationDetails(Category category)
        {
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().SetCategoryDetails(category);

            }
            catch(DBManagerError e)
            {
                throw;
            }
        }

        /// <summary>
        /// Packs a course list and its status into ViewEventArgs and raises ViewCourseListener;
        /// ParentId is always 0 here.
        /// </summary>
        private void UpdateCoursesView(
            List<Course> couresList,
            EnumHelper.Status status,
            string errorText, bool broadcastCoursesPresent = false)
        {
            ViewEventArgs<Course> courseData = new ViewEventArgs<Course>();

            if (couresList != null)
            {
                // The list is copied into a new ObservableCollection, so later changes to
                // couresList do not reach the view.
                courseData.Result = new ObservableCollection<Course>(couresList);
            }
            else
            {
                courseData.Result = null;
            }

            courseData.ParentId = 0;
            courseData.Status = status;
            courseData.ErrorText = errorText;
            // True only for a non-null empty list: for null, couresList?.Count is null and null ==
            // 0 is false, so a failure without a list does not read as no content.
            courseData.NoConent = couresList?.Count == 0;
            courseData.BroadcastCoursesPresent = broadcastCoursesPresent;
            // The default handler is attached lazily but not on a token-refresh failure, so a
            // cleared listener stays empty through such a failure and is attached again by the
            // next other notification.
            if (status != EnumHelper.Status.RefreshTokenFailure && 
                ViewCourseListener == null)
            {
                ViewCourseListener += CoursesViewModel.OnCoursesResult;
            }
            ViewCourseListener?.Invoke(this, courseData);

            // After a refresh-token failure the handlers are dropped once they have received this
            // notification.
            if (status == Status.RefreshTokenFailure)
            {
                ViewCourseListener = null;
            }
           
        }

        /// <summary>
        /// Reads one course by Id from the database; a DBManagerError propagates unchanged.
        /// </summary>
        public Course GetCourseDetails(int Id)
        {
            Course course = null;
     
            try
            {
                course = DBAbstractionLayer.Instance().GetDefaultDB().GetCourseDetails(Id);
            }
            catch (DBManagerError e)
            {
                throw;
            }
            return course;
        }

        /// <summary>
        /// Looks up a stored course by its server course Id; the comparison methods below treat a
        /// null result as no local copy to merge from.
        /// </summary>
        public Course GetCourseDetailsByCategory(int courseId)
        {
            Course course = null;

            try
            {
                course = DBAbstractionLayer.Instance().GetDefaultDB().GetCourseDetailsByCategory(courseId);
            }
            catch (DBManagerError e)
            {
                throw;
            }
            return course;
        }

        /// <summary>
        /// Answers in a fixed order. Offline, any stored course gives SUCCESS and otherwise
        /// NETWORK_FAILURE_ERROR. Online, a successful GetAllCourses call gives SUCCESS. On a
        /// service error, a needed token refresh gives RELOGIN before local data is checked, then
        /// stored courses give SUCCESS, then the inner exception picks the answer, and FAILURE
        /// covers the rest.
        /// </summary>
        public async Task<ClientConstants.ClientConfigUserResponse> GetUserStatus()
        {
            List<Course> courseLocalList = null;
            if (!CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // A database error here is ignored and ends in NETWORK_FAILURE_ERROR, the same
                    // as an empty local table.
                    courseLocalList = DBAbstractionLayer.Instance().GetDefaultDB().GetAllCourses();
                    if (courseLocalList.Count > 0)
                    {
                        return ClientConstants.ClientConfigUserResponse.SUCCESS;
                    }
                }
                catch (DBManagerError e)
                {
                    // ignored
                }

                return ClientConstants.ClientConfigUserResponse.NETWORK_FAILURE_ERROR;
            }
            try
            {
                // Called only to probe the server; the returned courses are discarded.
                await ServiceAbstractionLayer.Instance().GetDefaultService().GetAllCourses();
            }
            catch (ServiceManagerError serviceError)
            {
                // Checked first, so an expired session leads to RELOGIN even when courses are
                // stored locally.
                if (TokenRefreshRequired(serviceError))
                {
                    return ClientConstants.ClientConfigUserResponse.RELOGIN;
                }

                try
                {
                    courseLocalList = DBAbstractionLayer.Instance().GetDefaultDB().GetAllCourses();
                    if (courseLocalList.Count > 0)
                    {
                        return ClientConstants.ClientConfigUserResponse.SUCCESS;
                    }
                }
                catch (DBManagerError)
                {
                    // ignored
                }

                if (serviceError.InnerException != null)
                {
                    // An exact type match: a subclass of ApiException takes the else branch and is
                    // judged by GetErrorInfo instead. Status codes other than the two below fall
                    // through to FAILURE.
                    if (serviceError.InnerException.GetType() == typeof(ApiException))
                    {
                        var apiError = (ApiException) serviceError.InnerException;
                        // Example: a 404 from the service with no stored courses gives
                        // USER_NOT_REGISTERED, and a 204 gives NO_COURSES_FOUND.
                        if (apiError.StatusCode == HttpStatusCode.NotFound)
                        {
                            return ClientConstants.ClientConfigUserResponse.USER_NOT_REGISTERED;
                        }
                        if (apiError.StatusCode == HttpStatusCode.NoContent)
                        {
                            return ClientConstants.ClientConfigUserResponse.NO_COURSES_FOUND;
                        }
                    }
                    else
                    {
                        // The check below allows GetErrorInfo to return null; only
                        // No_Internet_Connectivity maps to NETWORK_FAILURE_ERROR.
                        Tuple<ErrorHelper.EnumRestApi, ErrorHelper.StatusCodes> errorStatus = serviceError.GetErrorInfo();
                        if (errorStatus != null && ErrorHelper.StatusCodes.No_Internet_Connectivity == errorStatus.Item2)
                        {
                            return ClientConstants.ClientConfigUserResponse.NETWORK_FAILURE_ERROR;
                        }
                    }
                }

                return ClientConstants.ClientConfigUserResponse.FAILURE;
            }
            catch (DBManagerError dbError)
            {
                // courseLocalList is still null here, because the local read in the service catch
                // handles its own database errors.
                if (courseLocalList.Count > 0)
                {
                    return ClientConstants.ClientConfigUserResponse.SUCCESS;
                }
                return ClientConstants.ClientConfigUserResponse.FAILURE;
            }

            // Reached only when the service call succeeded.
            return ClientConstants.ClientConfigUserResponse.SUCCESS;
        }
        private bool TokenRefreshRequired(Exception ex)
        {
            // Delegates to the login object set by SetLoginObjectType.
            return loginObject.TokenRefreshRequired(ex);
        }

        /// <summary>
        /// Stores one course under the given OrganizationValue; a DBManagerError propagates.
        /// </summary>
        public void SetCourseDetails(Course course, int OrganizationValue)
        {
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().SetCourseDetails(course, OrganizationValue);
            }
            catch (DBManagerError e)
            {
                throw;
            }
        }

        /// <summary>
        /// Batch form of the overload above, with the same error behaviour.
        /// </summary>
        public void SetCourseDetails(List<Course> courses, int OrganizationValue)
        {
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().SetCourseDetails(courses, OrganizationValue);
            }
            catch (DBManagerError e)
            {
                throw;
            }
        }

        /// <summary>
        /// Must run before GetUserStatus can hit a service error and before GetRegisteredCourses
        /// fetches from the service, because both use this object.
        /// </summary>
        public void SetLoginObjectType(IClientLoginManager loginObject)
        {
            this.loginObject = loginObject;
        }

        /// <summary>
        /// Saves a lesson's completion locally first and then reports it to the service. Only the
        /// first entry of list.courseModuleStatus is used for the local write and for the id in the
        /// fallback response, while the whole list is sent to the service.
        /// </summary>
        public async Task<CourseCompletionPercentageResponse> UpdateCourseModuleStatus(ModulesList list)
        {
            double percentage = 0;
            int courseItemId;
            try
            {
                // An empty status list makes FirstOrDefault return null, so reading .id throws and
                // the catch below returns null; that null is the only result meaning nothing was
                // saved.
                courseItemId = list.courseModuleStatus.FirstOrDefault().id;
                // The match is exact and case-sensitive: "completed" maps to 100, and any other
                // value, such as "in progress", maps to 0.
                double status = (list.courseModuleStatus.FirstOrDefault().status.Equals("completed")) ? 100 : 0;

                // Written as NotSynced so the change survives a failed upload; the percentage
                // returned by the database layer goes into every later result of this call.
                percentage = DBAbstractionLayer.Instance().GetDefaultDB().UpdateCourseModuleStatus(courseItemId, status, (int)SyncState.NotSynced, CourseItemType.Lesson);
            }
            catch (Exception)
            {
                return null;
            }

            // A locally built response marking this item Success, returned whenever the upload
            // does not succeed, so the caller gets the same shape either way while the item stays
            // NotSynced.
            CourseModuleResponseList dummyResponseList = new CourseModuleResponseList();
            dummyResponseList.courseModuleResponseList.Add(new CourseModuleResponse(courseItemId, "Success"));
	        try
            {
                CourseModuleResponseList response = await ServiceAbstractionLayer.Instance().GetDefaultService().UpdateCourseModuleStatus(list);
                // Only the first entry of the service response is checked. Any other answer
                // becomes a ServiceManagerError that the catch below takes, so the sync mark is
                // cleared only on a confirmed Success.
                if (response != null && response.courseModuleResponseList!=null && response.courseModuleResponseList.FirstOrDefault().status.Equals("Success"))
                {
                    // Clears the NotSynced mark set above for this one lesson.
                    DBAbstractionLayer.Instance().GetDefaultDB().ClearSyncState(new List<int>{courseItemId}, CourseItemType.Lesson);

                    return new CourseCompletionPercentageResponse()
                    {
                        courseResponse = response,
                        coursePercentage = percentage
                    };
                }
                else
                {
                    throw new ServiceManagerError("Unsuccessful service update");
                }
            }
            catch (ServiceManagerError e)
            {
                return new CourseCompletionPercentageResponse()
                {
                    courseResponse = dummyResponseList,
                    coursePercentage = percentage
                };
            }
            catch(DBManagerError ex)
            {
                // A DBManagerError comes from the database calls in the try, such as
                // ClearSyncState after the server accepted the update; the item stays NotSynced.
                return new CourseCompletionPercentageResponse()
                {
                    courseResponse = dummyResponseList,
                    coursePercentage = percentage
                };
            }
            catch (Exception e)
            {
                // Anything else, for example a response list whose first entry is missing, is
                // logged and still answered with the fallback response.
                ExceptionHandler.HandleException("Error updating course module status in ClientCourseManager.UpdateCourseModuleStatus", e);
                return new CourseCompletionPercentageResponse()
                {
                    courseResponse = dummyResponseList,
                    coursePercentage = percentage
                };
            }
        }

        /// <summary>
        /// Persists a course token and its expiry; database failures are swallowed, so callers
        /// cannot tell whether the token was stored.
        /// </summary>
        public void UpdateCourseToken(int courseId, string token, double timestamp)
        {
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().UpdateCourseToken(courseId, token, timestamp);
            }
            catch (DBManagerError ex)
            {
                // ignored
            }
        }

        /// <summary>
        /// Fetches a video token for course.Id. When one arrives, its expiry is set to the current
        /// time in milliseconds plus StringConstants.HourInMillis, and both are stored and copied
        /// onto the passed course. A null token or a service error leaves the course untouched and
        /// nothing is thrown.
        /// </summary>
        public async Task GetVideoLessonCourseToken(Course course)
        {
            try
            {
                string token = await ServiceAbstractionLayer.Instance().GetDefaultService().GetVideoLessonCourseToken(course.Id);

                if (token != null)
                {
                    double futureTimestamp = UtilityHelper.GetCurrentTimeInMillis() + StringConstants.HourInMillis;
                    UpdateCourseToken(course.Id, token, futureTimestamp);
                    course.VideoLessonToken = token;
                    course.TokenValidTime = futureTimestamp;
                }
            }
            catch (ServiceManagerError e)
            {

            }
            catch (DBManagerError e)
            {

            }
        }

        /// <summary>
        /// Starts the local-then-server refresh on a thread-pool task and at once returns a
        /// completed task holding true. Results reach the UI only through ViewCourseListener, and
        /// an exception of any type other than the two caught ones ends the background work without
        /// a notification.
        /// </summary>
        public Task<bool> GetRegisteredCourses()
        {
            _ = Task.Run(async () =>
            {
                // Set for the first view notification of a run and cleared after it. Example: with
                // stored courses the local update carries true and the server update carries
                // false; with none stored, the server update carries true.
                bool broadcastCoursesPresent = true;

                List<Category> savedRegisteredCategoryList = null;
                List<Course> savedCoursesList = null;
                List<Category> serverRegisteredCategoryList = null;
                List<Course> updatedCourseList = null;
                try
                {
                    // Get registered courses and get the saved list ready.
                    savedRegisteredCategoryList = DBAbstractionLayer.Instance().GetDefaultDB().GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus.Registered);
                    savedCoursesList = PopulateSavedCoursesListFromCategories(savedRegisteredCategoryList);
                    // An empty local list sends nothing, so the first notification then comes from
                    // the server step.
                    if (savedCoursesList.Count > 0)
                    {
                        UpdateCoursesView(savedCoursesList, EnumHelper.Status.Success, string.Empty, broadcastCoursesPresent);
                        if (broadcastCoursesPresent)
                        {
                            broadcastCoursesPresent = false;
                        }
                    }

                }
                catch(DBManagerError)
                {
                    //ignore
                }


                // If the local read failed, savedRegisteredCategoryList is still null, so
                // CompareAndSaveCategoryList skips the diff and returns null, and the view
                // receives an empty list with NoConent true.
                try
                {
                    // Retries as ErrorHelper decides and throws ServiceManagerError on a final
                    // failure or a refresh-token failure.
                    serverRegisteredCategoryList = await GetRegisteredCategoriesFromService();
                    updatedCourseList = CompareAndSaveRegisteredCategoryList(serverRegisteredCategoryList, savedRegisteredCategoryList);
                    UpdateCoursesView(updatedCourseList, EnumHelper.Status.Success, string.Empty, broadcastCoursesPresent);
                    if (broadcastCoursesPresent)
                    {
                        broadcastCoursesPresent = false;
                    }
                }
                catch (ServiceManagerError e)
                {
                    // Stored courses are already on screen, so a server failure is not reported
                    // over them.
                    if (savedCoursesList?.Count > 0)
                    {
                        return new Task<bool>(()=> { return true; });
                    }

                    // The message shown is built from the API and status code carried by the
                    // error.
                    Tuple<ErrorHelper.EnumRestApi, ErrorHelper.StatusCodes> errorStatus = e.GetErrorInfo();

                    UpdateCoursesView(savedCoursesList, EnumHelper.Status.Failure,
                        ErrorHelper.GetErrorMessage(errorStatus.Item1, errorStatus.Item2), broadcastCoursesPresent);
                    if (broadcastCoursesPresent)
                    {
                        broadcastCoursesPresent = false;
                    }
                }
                catch(DBManagerError)
                {
                    // As above, a database failure is not reported while stored courses are shown.
                    if (savedCoursesList?.Count > 0)
                    {
                        return new Task<bool>(() => { return true; });
                    }

                    // The message names GetCourseContent with Data_Fetch_Error; updatedCourseList
                    // is null when the save step threw, so NoConent is false.
                    UpdateCoursesView(updatedCourseList, EnumHelper.Status.Failure,
                        ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.GetCourseContent, ErrorHelper.StatusCodes.Data_Fetch_Error), broadcastCoursesPresent);
                    if (broadcastCoursesPresent)
                    {
                        broadcastCoursesPresent = false;
                    }
                }
                return new Task<bool>(() => {return true;});
            });

            return Task.FromResult(true);
        }

        /// <summary>
        /// Calls the service until it succeeds or ErrorHelper.HandleServiceError stops it. Each
        /// failure is passed with the count of earlier retries, 0 for the first, so the number of
        /// attempts is decided there; RetryFailure loops again.
        /// </summary>
        private async Task<List<Category>> GetRegisteredCategoriesFromService()
        {
            bool breakFromLoop = false;
            int retryCount = 0;
            List<Category> categoryList = null;
            do
            {
                try
                {
                    categoryList = await ServiceAbstractionLayer.Instance().GetDefaultService().GetRegisteredCategoriesData();
                    breakFromLoop = true;
                }
                catch (ServiceManagerError serviceError)
                {
                    Status status = await ErrorHelper.HandleServiceError(loginObject, serviceError, retryCount);
                    retryCount++;

                    if (status == Status.Failure)
                    {
                        breakFromLoop = true;
                        // Rethrows the original ServiceManagerError with its stack for
                        // GetRegisteredCourses to report.
                        throw;
                    }
                    else if (status == Status.RefreshTokenFailure)
                    {
                        breakFromLoop = true;
                        // Notifies the view with a null list first, which also clears
                        // ViewCourseListener. When no courses are stored, the rethrown error then
                        // produces a Failure notification in GetRegisteredCourses through the
                        // handler attached again.
                        UpdateCoursesView(null, EnumHelper.Status.RefreshTokenFailure, string.Empty);
                        throw;

                    }
                    else
                    {
                        // EnumHelper.Status.RetryFailure
                        breakFromLoop = false;
                    }

                }
            } while (!breakFromLoop);
            return categoryList;
        }

        /// <summary>
        /// Flattens categories into one list of courses, skipping null categories, null course
        /// lists, null entries and entries without a course. Each course object is stamped with its
        /// category's Name, so the passed objects are changed. A null input gives an empty list,
        /// never null.
        /// </summary>
        private List<Course> PopulateSavedCoursesListFromCategories(List<Category> savedUnregisteredCategoryList)
        {
            List<Course> savedCoursesList = new List<Course>();
            if(savedUnregisteredCategoryList != null)
            {
                foreach (Category category in savedUnregisteredCategoryList)
                {
                    if (category?.categoryCourses != null)
                    {
                        foreach (CategoryCourse catCourse in category.categoryCourses)
                        {
                            if (catCourse?.Course != null)
                            {
                                Course course = catCourse.Course;
                                course.CategoryName = category.Name;
                                savedCoursesList.Add(course);
                            }
                        }
                    }
                }
            }
            return savedCoursesList;
        }

        /// <summary>
        /// Saves the server's registered categories and returns the courses re-read from the
        /// database, or an empty list when the diff returned null.
        /// </summary>
        private List<Course> CompareAndSaveRegisteredCategoryList(
            List<Category> serverUnregisteredCategoryList,
            List<Category> savedUnregisteredCategoryList)
        {
            List<Category> closedCatgeoryList = CompareAndSaveCategoryList(serverUnregisteredCategoryList, savedUnregisteredCategoryList);
            return PopulateSavedCoursesListFromCategories(closedCatgeoryList);
        }

        /// <summary>
        /// Diffs server categories against stored ones by Id and saves every difference in one
        /// SetCategoryDetails call, then re-reads the registered categories. If either list is
        /// null, nothing is saved and null is returned. A DBManagerError is rethrown; any other
        /// exception is logged and null is returned.
        /// </summary>
        private List<Category> CompareAndSaveCategoryList(
            List<Category> serverRegisteredCategoryList,
            List<Category> savedRegisteredCategoryList)
        {
            List<Category> closedCategoryList = null;

            List<Category> newCategories = new List<Category>();   
            List<Category> updatedCategories = new List<Category>();
            List<Category> removedCategories = new List<Category>();

            // Collects removed course entries across every category present on both sides, for the
            // single save below.
            List<CategoryCourse> removedCategoryCourseList = new List<CategoryCourse>();

            try
            {
                if(serverRegisteredCategoryList != null && savedRegisteredCategoryList != null)
                {
                    foreach (Category savedUnregisteredCategory in savedRegisteredCategoryList)
                    {
                        // Example: stored ids {1,2} and server ids {2,3} make category 1 removed
                        // and 3 new, and 2 is compared.
                        bool isRemoved = !serverRegisteredCategoryList.Any(p => p.Id == savedUnregisteredCategory.Id);
                        if (isRemoved)
                        {
                            removedCategories.Add(savedUnregisteredCategory);
                        }
                    }

                    foreach (Category serverUnRegisteredCategory in serverRegisteredCategoryList)
                    {
                        bool isNew = !savedRegisteredCategoryList.Any(p => p.Id == serverUnRegisteredCategory.Id);
                        if (isNew)
                        {
                            // New categories keep all their server entries, but any course already
                            // stored locally first has its completion and certificate data merged
                            // in.
                            foreach (CategoryCourse catCourse in serverUnRegisteredCategory.categoryCourses)
                            {
                                Course savedCourse = GetCourseDetailsByCategory(catCourse.Course.Id);
                                if (savedCourse != null)
                                {
                                    MergeLocalCompletionPrecentageIfRequired(catCourse.Course, savedCourse);
                                    MergeLocalCertificateDataIfRequired(catCourse.Course, savedCourse);
                                }
                            }
                            newCategories.Add(serverUnRegisteredCategory);
                        }
                        else
                        {
                            Category savedUnregisteredCategory = savedRegisteredCategoryList.FirstOrDefault(p => p.Id == serverUnRegisteredCategory.Id);
                            if (savedUnregisteredCategory != null)
                            {
                                List<CategoryCourse> insertCategoryCourseList = new List<CategoryCourse>();
                                List<CategoryCourse> updateCategoryCourseList = new List<CategoryCourse>();
                                // Copying the local key makes the save update the existing
                                // category row instead of inserting a new one.
                                serverUnRegisteredCategory._id = savedUnregisteredCategory._id;

                                // When the category itself differs, the whole server category is
                                // saved as updated with all its entries, while its removed entries
                                // are still collected.
                                if (!savedUnregisteredCategory.Compare(serverUnRegisteredCategory))
                                {
                                    CompareCourseList(serverUnRegisteredCategory, savedUnregisteredCategory, insertCategoryCourseList, updateCategoryCourseList, removedCategoryCourseList);
                                    updatedCategories.Add(serverUnRegisteredCategory);
                                }
                                else
                                {
                                    CompareCourseList(serverUnRegisteredCategory, savedUnregisteredCategory, insertCategoryCourseList, updateCategoryCourseList, removedCategoryCourseList);
                                    // When only the courses changed, the category's list is cut
                                    // down to inserted and updated entries, so unchanged entries
                                    // are not written again; with no course changes it is left out
                                    // of the save.
                                    if (insertCategoryCourseList.Count > 0 || updateCategoryCourseList.Count > 0)
                                    {
                                        serverUnRegisteredCategory.categoryCourses = new List<CategoryCourse>();
                                        serverUnRegisteredCategory.categoryCourses.AddRange(insertCategoryCourseList);
                                        serverUnRegisteredCategory.categoryCourses.AddRange(updateCategoryCourseList);
                                        updatedCategories.Add(serverUnRegisteredCategory);
                                    }
                                }
                            }
                        }
                    }

                    //Save Category List in local DB.
                    DBAbstractionLayer.Instance().GetDefaultDB().SetCategoryDetails(newCategories, updatedCategories,
                        removedCategories, removedCategoryCourseList);

                    // Re-read so that callers get the rows as they were stored, with their local
                    // keys.
                    closedCategoryList = DBAbstractionLayer.Instance().GetDefaultDB().GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus.Registered);
                }
            }
            catch (DBManagerError)
            {
                throw;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Exception Inside ClientCourseManager.CompareAndSaveCategoryList : ", ex);
            }
            return closedCategoryList;
        }

        /// <summary>
        /// Diffs one category's entries by Course.Id and adds to the three passed lists; entries
        /// equal under CategoryCourse.Compare go into none of them.
        /// </summary>
        private void CompareCourseList(Category serverUnRegisteredCategory, Category savedUnregisteredCategory, 
            List<CategoryCourse> insertCategoryCourseList, 
            List<CategoryCourse> updateCategoryCourseList, 
            List<CategoryCourse> deleteCategoryCourseList)
        {
            foreach (CategoryCourse catcourse in savedUnregisteredCategory.categoryCourses)
            {
                // Stored entries the server no longer lists are queued for deletion.
                bool isRemoved = !serverUnRegisteredCategory.categoryCourses.Any(p => p.Course.Id == catcourse.Course.Id);
                if (isRemoved)
                {
                    deleteCategoryCourseList.Add(catcourse);
                }
            }

            foreach (CategoryCourse categoryCourseFromServer in serverUnRegisteredCategory.categoryCourses)
            { 
                bool isNew = !savedUnregisteredCategory.categoryCourses.Any(p => p.Course.Id == categoryCourseFromServer.Course.Id);
                if (isNew)
                {
                    // A course new to this category may already be stored under another category;
                    // its local progress and certificate data are merged in before the insert.
                    Course savedCourse = GetCourseDetailsByCategory(categoryCourseFromServer.Course.Id);
                    if (savedCourse != null)
                    {
                        MergeLocalCompletionPrecentageIfRequired(categoryCourseFromServer.Course, savedCourse);
                        MergeLocalCertificateDataIfRequired(categoryCourseFromServer.Course, savedCourse);
                    }
                    insertCategoryCourseList.Add(categoryCourseFromServer);
                }
                else
                {
                    CategoryCourse savedCategoryCourse = savedUnregisteredCategory.categoryCourses.FirstOrDefault(p => p.Course.Id == categoryCourseFromServer.Course.Id);

                    // CategoryCourse.Compare covers Id, Percentage and the course itself.
                    if (!savedCategoryCourse.Compare(categoryCourseFromServer))
                    {
                        MergeLocalCompletionPrecentageIfRequired(categoryCourseFromServer.Course, savedCategoryCourse.Course);
                        MergeLocalCertificateDataIfRequired(categoryCourseFromServer.Course, savedCategoryCourse.Course);
                        // Copying both local keys makes the save update the existing entry and
                        // course rows.
                        categoryCourseFromServer._id = savedCategoryCourse._id;
                        categoryCourseFromServer.Course._id = savedCategoryCourse.Course._id;
                        updateCategoryCourseList.Add(categoryCourseFromServer);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to ClientCourseComparator through its IClientSyncHandler&lt;Course&gt;
        /// interface.
        /// </summary>
        private void MergeLocalCompletionPrecentageIfRequired(Course serverCourse, Course savedCourseData)
        {
            ((IClientSyncHandler<Course>)ClientCourseComparator.Instance).MergeLocalCompletionPercentage(serverCourse, savedCourseData);
        }

        /// <summary>
        /// Whenever either the URL or the availability differs, both local certificate values
        /// replace the ones on the server course object.
        /// </summary>
        private void MergeLocalCertificateDataIfRequired(Course serverCourse, Course savedCourseData)
        {
            // Trust savedCourseData as Download certificate action will merge new certificate data in same object
            if (serverCourse.CertificateUrl != savedCourseData.CertificateUrl ||
                serverCourse.CertificateAvailable != savedCourseData.CertificateAvailable)
            {
                serverCourse.CertificateAvailable = savedCourseData.CertificateAvailable;
                serverCourse.CertificateUrl = savedCourseData.CertificateUrl;
            }
        }

        /// <summary>
        /// Returns null when the service raises ServiceManagerError; other exceptions propagate.
        /// </summary>
        public async Task<CourseMetaContent> GetCourseMetaDataAsync(int courseId)
        {
            CourseMetaContent courseContent = null;

            try
            {   
                courseContent = await ServiceAbstractionLayer.Instance().GetDefaultService().GetCourseMetaContent(courseId);
            }
            catch (ServiceManagerError httpEx)
            {
                // ignored
            }

            return courseContent;
        }

        /// <summary>
        /// No error handling here or in GetCKBSearchResults: database or service errors reach the
        /// caller.
        /// </summary>
        public List<Course> GetAllCoursesFromDB()
        {
            return DBAbstractionLayer.Instance().GetDefaultDB().GetAllCourses();
        }
        public async Task<CKBSearchResponse> GetCKBSearchResults(string searchString)
        {
            return await ServiceAbstractionLayer.Instance().GetDefaultService().GetCKBSearchResults(searchString);
        }
    
        /// <summary>
        /// This method and the two below pass straight to the database layer and return its answer
        /// unchanged.
        /// </summary>
        public int CheckShouldAllowDownloadCourseFromDB()
        {
            return DBAbstractionLayer.Instance().GetDefaultDB().CheckShouldAllowDownloadCourseFromDB();
        }
        
        public bool AddCourseToDownloadQueue(int courseId)
        {
            return DBAbstractionLayer.Instance().GetDefaultDB().AddCourseToDownloadQueue(courseId);
        }
        
        public bool RemoveCourseEntryFromDownloadQueue(DownloadQueue course)
        {
            return DBAbstractionLayer.Instance().GetDefaultDB().RemoveCourseEntryFromDownloadQueue(course);
        }
    }
}
