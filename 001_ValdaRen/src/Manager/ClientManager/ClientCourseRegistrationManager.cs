/*
 * Keeps the locally stored list of unregistered course categories in step with the server and
 * reports results to the view through ViewUnregisteredCourseDataListener.
 * GetUnregisteredCategoriesData runs on a background task. It first raises the event with whatever
 * the local database holds, then fetches the server list with retries. It diffs that list against
 * the saved one into insert, update and delete sets, writes them in one SetCategoryDetails call,
 * and raises the event again with the list read back from the database. RegisterCourse follows the
 * same retry pattern for a single course and marks it registered locally on success. Both retry
 * loops pass the IClientLoginManager set by SetLoginObjectType to ErrorHelper.HandleServiceError,
 * so that call should come first, and a refresh-token failure clears the event's subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Helpers;
using ValdaRen.Model;

namespace ValdaRen.Manager.ClientManager
{
    public class ClientCourseRegistrationManager : IClientCourseRegistrationManager
    {
        /// <summary>
        /// Created on first read of Instance; Lazy&lt;T&gt; in its default mode builds the value
        /// once even when several threads read it together, and the private constructor leaves this
        /// as the only instance.
        /// </summary>
        private static readonly Lazy<ClientCourseRegistrationManager> CCourseRegistrationManager =
            new Lazy<ClientCourseRegistrationManager>(() => new ClientCourseRegistrationManager());

        /// <summary>
        /// Raised from a thread-pool thread, possibly more than once per fetch (cached data first,
        /// then server data), and set to null after a RefreshTokenFailure, so subscribers must
        /// attach again.
        /// </summary>
        public event ClientConstants.UnregisteredCourseDataResponseListener ViewUnregisteredCourseDataListener;

        /// <summary>
        /// Passed to ErrorHelper.HandleServiceError on each service failure; it stays unset until
        /// SetLoginObjectType is called.
        /// </summary>
        private IClientLoginManager loginObject;

        private ClientCourseRegistrationManager()
        {

        }

        public static ClientCourseRegistrationManager Instance => CCourseRegistrationManager.Value;

        /// <summary>
        /// Returns at once; all work and every notification happen on a Task.Run background task,
        /// so callers learn the outcome only through the listener.
        /// </summary>
        public void GetUnregisteredCategoriesData()
        {
            Task.Run(async () =>
            {
                List<Category> savedUnregisteredCategoryList = null;
                List<Category> serverUnregisteredCategoryList = null;

                try
                {
                    // A DB failure here leaves the saved list empty rather than null, which the
                    // later Count checks and the diff rely on.
                    savedUnregisteredCategoryList = DBAbstractionLayer.Instance().GetDefaultDB().GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus.UnRegistered);
                    // Cached rows are shown before the network call so the view has data while the
                    // request is in flight; an empty cache raises nothing here.
                    if (savedUnregisteredCategoryList.Count > 0)
                    {
                        UpdateUnRegisteredCourseView(savedUnregisteredCategoryList, EnumHelper.Status.Success, string.Empty);
                    }
                }
                catch (DBManagerError)
                {
                    //DBManager logs the error already
                    savedUnregisteredCategoryList = new List<Category>();
                }

                try
                {
                    // Retries happen inside GetUnregisteredCategoriesFromService; a
                    // ServiceManagerError reaching this point means HandleServiceError returned
                    // Failure.
                    serverUnregisteredCategoryList = await GetUnregisteredCategoriesFromService();
                    // The result is read back from the database, so the view gets rows as stored
                    // after the write rather than the raw server objects.
                    List<Category> updatedUnregisteredCategoryList = CompareAndSaveUnregisteredCategoryList(serverUnregisteredCategoryList, savedUnregisteredCategoryList);
                    UpdateUnRegisteredCourseView(updatedUnregisteredCategoryList, EnumHelper.Status.Success, string.Empty);
                }
                catch (ServiceManagerError ex)
                {
                    // When the view already shows cached data the error is dropped and that data
                    // stays on screen; only an empty cache leads to a Failure event with the
                    // mapped message.
                    if (savedUnregisteredCategoryList.Count > 0)
                    {
                        return;
                    }
                    //Inform user on error
                    Tuple<ErrorHelper.EnumRestApi, ErrorHelper.StatusCodes> errorInfo = ex.GetErrorInfo();
                    UpdateUnRegisteredCourseView(savedUnregisteredCategoryList, EnumHelper.Status.Failure, ErrorHelper.GetErrorMessage(errorInfo.Item1, errorInfo.Item2));
                }
                catch (DBManagerError)
                {
                    // Same rule as above; the failure event carries the server list that could not
                    // be saved, with a fixed data-fetch error message.
                    if (savedUnregisteredCategoryList.Count > 0)
                    {
                        return;
                    }
                    //DBManager logs the error already
                    UpdateUnRegisteredCourseView(serverUnregisteredCategoryList, EnumHelper.Status.Failure,
                                ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.GetCourseContent,
                                                                ErrorHelper.StatusCodes.Data_Fetch_Error));
                }
                catch (Exception ex)
                {
                    // Any other exception goes to the shared handler and the view gets no event.
                    ExceptionHandler.HandleException("Error on ClientCourseRegistrationManager.GetUnregisteredCategoriesData: ", ex);
                }
            });
        }

        /// <summary>
        /// Repeats the service call until it succeeds or HandleServiceError returns Failure or
        /// RefreshTokenFailure; any other status tries again with retryCount one higher, so the
        /// number of attempts is decided inside that helper.
        /// </summary>
        private async Task<List<Category>> GetUnregisteredCategoriesFromService()
        {
            bool breakFromLoop = false;
            int retryCount = 0;
            List<Category> categoryList = null;

            do
            {
                try
                {
                    categoryList = await ServiceAbstractionLayer.Instance().GetDefaultService().GetUnRegisteredCategoriesData();
                    breakFromLoop = true;
                }
                catch (ServiceManagerError ex)
                {
                    EnumHelper.Status returnStatus = await ErrorHelper.HandleServiceError(loginObject, ex, retryCount);
                    retryCount++;

                    if (returnStatus == EnumHelper.Status.Failure)
                    {
                        breakFromLoop = true;
                        // Rethrows the original ServiceManagerError to
                        // GetUnregisteredCategoriesData, whose catch reports it.
                        throw;
                    }
                    else if (returnStatus == EnumHelper.Status.RefreshTokenFailure)
                    {
                        breakFromLoop = true;
                        // Tells the view about the token failure with a null list, which also
                        // clears the listener; the method then returns null.
                        UpdateUnRegisteredCourseView(null, EnumHelper.Status.RefreshTokenFailure, string.Empty);
                    }
                }
            } while (!breakFromLoop);
            return categoryList;
        }

        private List<Category> CompareAndSaveUnregisteredCategoryList(List<Category> serverUnregisteredCategoryList, List<Category> savedUnregisteredCategoryList)
        {
            // Thin wrapper; all diff and save logic is in CompareAndSaveCategoryList.
            return CompareAndSaveCategoryList(serverUnregisteredCategoryList, savedUnregisteredCategoryList);
        }

        /// <summary>
        /// Diffs by Category.Id. Saved categories absent from the server go to the delete list, and
        /// server categories absent locally go to the insert list. Matched categories get the saved
        /// _id copied in. They are updated whole when Category.Compare reports a difference, or
        /// trimmed to their new and changed courses when the category itself is equal. Matches with
        /// no change at all are left out. Example: saved A{1,2}, server A{2,3} plus B, A otherwise
        /// equal: B is inserted, course 1 is queued for deletion, and A is updated with
        /// categoryCourses [3] (plus 2 if it changed).
        /// </summary>
        private List<Category> CompareAndSaveCategoryList(List<Category> serverUnregisteredCategoryList, List<Category> savedUnregisteredCategoryList)
        {
            List<Category> categoryList = null;
            List<Category> insertCategoryList = new List<Category>();
            List<Category> updateCategoryList = new List<Category>();
            List<Category> deleteCategoryList = new List<Category>();
            List<CategoryCourse> deleteCategoryCourseList = new List<CategoryCourse>();

            try
            {
                foreach (Category savedUnregisteredCategory in savedUnregisteredCategoryList)
                {
                    // Each Any and FirstOrDefault is a linear scan, so the diff costs roughly
                    // saved count times server count comparisons.
                    if (!serverUnregisteredCategoryList.Any(p => p.Id == savedUnregisteredCategory.Id))
                    {
                        deleteCategoryList.Add(savedUnregisteredCategory);
                    }
                }

                foreach (Category serverUnRegisteredCategory in serverUnregisteredCategoryList)
                {
                    if (!savedUnregisteredCategoryList.Any(p => p.Id == serverUnRegisteredCategory.Id))
                    {
                        insertCategoryList.Add(serverUnRegisteredCategory);
                    }
                    else
                    {
                        Category savedUnregisteredCategory = savedUnregisteredCategoryList.FirstOrDefault(p => p.Id == serverUnRegisteredCategory.Id);
                        List<CategoryCourse> insertCategoryCourseList = new List<CategoryCourse>();
                        List<CategoryCourse> updateCategoryCourseList = new List<CategoryCourse>();
                        //Copy the _id property  from the saved data so that we can write update the row in SqlLite without any problem
                        serverUnRegisteredCategory._id = savedUnregisteredCategory._id;

                        // Course deletions are collected in both branches; only what goes into the
                        // update set differs.
                        if (!savedUnregisteredCategory.Compare(serverUnRegisteredCategory))
                        {
                            // In this branch the server category keeps its full course list;
                            // CompareCourseList still stamps saved ids onto the courses that
                            // changed.
                            CompareCourseList(serverUnRegisteredCategory, savedUnregisteredCategory, insertCategoryCourseList, updateCategoryCourseList, deleteCategoryCourseList);
                            updateCategoryList.Add(serverUnRegisteredCategory);
                        }
                        else
                        {
                            CompareCourseList(serverUnRegisteredCategory, savedUnregisteredCategory, insertCategoryCourseList, updateCategoryCourseList, deleteCategoryCourseList);
                            if (insertCategoryCourseList.Count > 0 || updateCategoryCourseList.Count > 0)
                            {
                                // Replaces the server's course list so the update writes only the
                                // new and changed courses of an otherwise unchanged category.
                                serverUnRegisteredCategory.categoryCourses = insertCategoryCourseList;
                                serverUnRegisteredCategory.categoryCourses.AddRange(updateCategoryCourseList);
                                updateCategoryList.Add(serverUnRegisteredCategory);
                            }

                        }
                        insertCategoryCourseList = null;
                        updateCategoryCourseList = null;
                    }
                }
                // All inserts, updates and deletes, including course deletions gathered across
                // every category, go to the database in this one call.
                DBAbstractionLayer.Instance().GetDefaultDB().SetCategoryDetails(insertCategoryList, updateCategoryList, deleteCategoryList, deleteCategoryCourseList);
                categoryList = DBAbstractionLayer.Instance().GetDefaultDB().GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus.UnRegistered);
            }
            catch (DBManagerError)
            {
                //DBManager logs the error already
                throw;
            }
            catch (Exception e)
            {
                // Wraps non-DB failures with message and stack trace; the general catch in
                // GetUnregisteredCategoriesData then hands this to ExceptionHandler.
                throw new Exception("Exception Inside CompareAndSaveUnregisteredCategoryList: " + e.Message + "\n" + e.StackTrace, e);
            }
            return categoryList;
        }

        /// <summary>
        /// Diffs one category's courses by Course.Id and fills the caller's lists. Saved courses
        /// missing on the server go to deleteCategoryCourseList, which is shared by all categories
        /// of one save. New server courses go to the insert list. Server courses that
        /// CategoryCourse.Compare finds different go to the update list.
        /// </summary>
        private void CompareCourseList(Category serverUnRegisteredCategory, Category savedUnregisteredCategory,
            List<CategoryCourse> insertCategoryCourseList, List<CategoryCourse> updateCategoryCourseList, List<CategoryCourse> deleteCategoryCourseList)
        {
            foreach (CategoryCourse catcourse in savedUnregisteredCategory.categoryCourses)
            {
                if (!serverUnRegisteredCategory.categoryCourses.Any(p => p.Course.Id == catcourse.Course.Id))
                {
                    deleteCategoryCourseList.Add(catcourse);
                }
            }

            foreach (CategoryCourse categoryCourse in serverUnRegisteredCategory.categoryCourses)
            {
                if (!savedUnregisteredCategory.categoryCourses.Any(p => p.Course.Id == categoryCourse.Course.Id))
                {
                    //Insert all the course in the insertCourseList because these are new entries
                    insertCategoryCourseList.Add(categoryCourse);
                }
                else
                {
                    //Check for update in the course
                    CategoryCourse savedCourse = savedUnregisteredCategory.categoryCourses.FirstOrDefault(p => p.Course.Id == categoryCourse.Course.Id);
                    if (!savedCourse.Compare(categoryCourse))
                    {
                        // Both the link row id and the course row id come from the saved copy, so
                        // the update targets existing rows.
                        categoryCourse._id = savedCourse._id;
                        //Copy the _id from the saved course so that we can write update the row in SqlLite without any primary key error
                        categoryCourse.Course._id = savedCourse.Course._id;
                        //Copy the current completion percentage as this is not getting persisted in the server 
                        categoryCourse.Course.CompletionPercentage = savedCourse.Course.CompletionPercentage;

                        updateCategoryCourseList.Add(categoryCourse);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the event args for the view: the list is copied into a new ObservableCollection,
        /// a null list gives a null Result, and ParentId is always 0.
        /// </summary>
        private void UpdateUnRegisteredCourseView(List<Category> unRegisteredCategoryList, EnumHelper.Status status, string errorText)
        {
            ViewEventArgs<Category> eventArgs = new ViewEventArgs<Category>();
            if (unRegisteredCategoryList != null)
            {
                eventArgs.Result = new System.Collections.ObjectModel.ObservableCollection<Category>(unRegisteredCategoryList);
            }
            else
            {
                eventArgs.Result = null;
            }
            eventArgs.ParentId = 0;
            eventArgs.Status = status;
            eventArgs.ErrorText = errorText;

            ViewUnregisteredCourseDataListener?.Invoke(this, eventArgs);

            // Setting the event to null removes every subscriber, so later events reach nobody
            // until the client layer subscribes again.
            if (status == EnumHelper.Status.RefreshTokenFailure)
            {
                //Let us reset the event handler, so that the client layer is refreshed
                ViewUnregisteredCourseDataListener = null;
            }
        }

        /// <summary>
        /// Unlike the category fetch this is awaitable. It returns the service status, or Failure
        /// if the local DB write throws. Service errors go through HandleServiceError with a
        /// growing retryCount. No connectivity returns InternetConnection_Failure at once; Failure
        /// or RefreshTokenFailure end the loop and return that status; any other status retries.
        /// </summary>
        public async Task<EnumHelper.Status> RegisterCourse(Course courseData)
        {
            bool breakFromLoop = false;
            int retryCount = 0;
            EnumHelper.Status retVal;
            do
            {
                try
                {
                    retVal = await ServiceAbstractionLayer.Instance().GetDefaultService().RegisterCourse(courseData);
                    if (retVal == EnumHelper.Status.Success)
                    {
                        //Set the course as a enrolled course after successful registration
                        courseData.RegistrationStatus = true;
                        // A DBManagerError from this write makes the method return Failure,
                        // although the server call before it returned Success.
                        DBAbstractionLayer.Instance().GetDefaultDB().RegisterCourse(courseData);
                    }
                    return retVal;

                }
                catch (DBManagerError)
                {
                    //DBManager logs the error already
                    return EnumHelper.Status.Failure;
                }
                catch (ServiceManagerError ex)
                {
                    retVal = await ErrorHelper.HandleServiceError(loginObject, ex, retryCount);
                    retryCount++;
                    //If there is no internet, let us break out of the loop
                    if (ex.GetErrorInfo().Item2 == ErrorHelper.StatusCodes.No_Internet_Connectivity)
                    {
                        breakFromLoop = true;
                        return EnumHelper.Status.InternetConnection_Failure;
                        //Show an error message on the class where this function was called
                    }
                    else
                    {
                        if (retVal == EnumHelper.Status.Failure)
                        {
                            breakFromLoop = true;
                        }
                        else if (retVal == EnumHelper.Status.RefreshTokenFailure)
                        {
                            breakFromLoop = true;
                            // Notifies the category listener, not a registration-specific one, and
                            // clears it.
                            UpdateUnRegisteredCourseView(null, EnumHelper.Status.RefreshTokenFailure, null);
                        }
                    }
                }
            } while (!breakFromLoop);
            return retVal;

        }

        /// <summary>
        /// Stores the login manager that both retry loops pass to HandleServiceError.
        /// </summary>
        public void SetLoginObjectType(IClientLoginManager loginObject)
        {
            this.loginObject = loginObject;
        }
    }
}
