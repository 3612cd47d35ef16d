/*
 * Reads and writes the user's profile items, going to the remote service first and then mirroring
 * results into the local database through SaveAndUpdateUserProfileDetailsInDB. One lazily created
 * instance holds the login object that GetUserProfileDetailsFromService passes to
 * HandleServiceError, so SetLoginObjectType should run before service calls that may need a token
 * refresh. The profile fetch retries in a loop driven by that helper's status. The update writes
 * to the database only after the service reports Success, and the picture upload patches the URL
 * into the cached profile list and saves it back. Database errors are logged on save, swallowed on
 * read and rethrown on delete.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Essentials;
using static ValdaRen.Helpers.ErrorHelper;

namespace ValdaRen.Manager.ClientManager
{
    //Manager API to fetch all User related data is exposed here
    class ClientUserManager : IClientUserManager
    {
        //To get the singleton instance of the UserManager
        private static readonly Lazy<ClientUserManager> CUserManager = new Lazy<ClientUserManager>(() => new ClientUserManager());
        /// <summary>
        /// Stays null until SetLoginObjectType is called, and is only ever passed on to
        /// HandleServiceError.
        /// </summary>
        private IClientLoginManager loginObject = null;

        public static ClientUserManager Instance { get { return CUserManager.Value; } }

        private ClientUserManager()
        {
           
        }

        public void SetLoginObjectType(IClientLoginManager loginObject)
        {
            this.loginObject = loginObject;
        }

        #region User Detail 

        /// <summary>
        /// Gets user details from the service and saves them in DB
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public async Task<Tuple<List<UserProfileItem>,EnumHelper.Status>> GetUserProfileDetailsFromService(Action<EnumHelper.Status> callback)
        {
            // The loop ends once this flag is set. Despite its name, it is set on success and on
            // every terminal error, so the body repeats only when a ServiceManagerError yields a
            // status other than Failure or RefreshTokenFailure.
            bool isTokenRefreshed = false;
            // Counts the ServiceManagerError retries so far and is handed to HandleServiceError: 0
            // on the first error, 1 on the second, and so on.
            int retryCount = 0;
            EnumHelper.Status statusCode = EnumHelper.Status.Failure;
            List<UserProfileItem> currentUserServer = null;
            do
            {
                try
                {
                    currentUserServer = await ServiceAbstractionLayer.Instance().GetDefaultService().GetUserProfileDetailsFromAPI();
                    // A null list from the service is not saved, but the call still ends as
                    // Success with a null list in the result.
                    if (currentUserServer != null)
                        SaveAndUpdateUserProfileDetailsInDB(currentUserServer);

                    statusCode = EnumHelper.Status.Success;
                    isTokenRefreshed = true;
                }
                catch (ServiceManagerError ex)
                {
                    statusCode = await HandleServiceError(loginObject, ex, retryCount);
                    retryCount += 1;
                    // Failure ends the loop by rethrowing, so the caller gets the
                    // ServiceManagerError rather than a returned tuple.
                    if (statusCode == EnumHelper.Status.Failure)
                    {
                        isTokenRefreshed = true;
                        throw;
                    }

                    // RefreshTokenFailure ends the loop and is reported both through the callback
                    // and in the returned status.
                    if (statusCode == EnumHelper.Status.RefreshTokenFailure)
                    {
                        isTokenRefreshed = true;
                        callback?.Invoke(EnumHelper.Status.RefreshTokenFailure);
                    }
                }
                catch (Exception e)
                {
                    // Any other exception is logged and ends the loop, and statusCode keeps its
                    // last value: Failure unless an earlier retry changed it.
                    ExceptionHandler.HandleException("Error in ClientUserManager.GetUserProfileDetails", e);
                    isTokenRefreshed = true;
                }
            } while (!isTokenRefreshed);

            return new Tuple<List<UserProfileItem>, EnumHelper.Status>(currentUserServer, statusCode);
        }

        /// <summary>
        /// Get User Details From DB
        /// </summary>
        /// <returns></returns>
        public List<UserProfileItem> GetUserProfileDetailsFromDB()
        {
            List<UserProfileItem> userProfileList = null;
            // A DBManagerError is swallowed, so callers get null both when the read fails and when
            // the store returns null.
            try
            {
                userProfileList = DBAbstractionLayer.Instance().GetDefaultDB().GetUserProfileDetailsFromDB();
            }
            catch (DBManagerError) { }

            return userProfileList;
        }

        /// <summary>
        /// updates user details through API
        /// </summary>
        /// <param name="profileElem"></param>
        /// <returns></returns>
        public async Task<EnumHelper.Status> UpdateUserProfileDetailsAPI(List<UserProfileItem> profileElem)
        {
            try
            {
                var resultCode = await ServiceAbstractionLayer.Instance().GetDefaultService().UpdateUserDetailsAPI(profileElem);
                // The database is written only after the service accepts the update.
                // InputValidation_Failure is passed back unchanged, and any other status falls
                // through to the Failure return.
                if (resultCode == EnumHelper.Status.Success)
                {
                    //update the DB  
                    SaveAndUpdateUserProfileDetailsInDB(profileElem);
                    return EnumHelper.Status.Success;
                }
                else if (resultCode == EnumHelper.Status.InputValidation_Failure)
                {
                    return EnumHelper.Status.InputValidation_Failure;
                }

            }
            catch (ServiceManagerError e)
            {
                // Item2 of the error info holds the status code: no connectivity maps to
                // InternetConnection_Failure, and every other service error maps to Failure.
                if (e.GetErrorInfo().Item2 == StatusCodes.No_Internet_Connectivity)
                    return EnumHelper.Status.InternetConnection_Failure;
                else
                    return EnumHelper.Status.Failure;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException("Error in ClientUserManager.UpdateUserDetails", e);

            }
            // Reached when the service returned neither Success nor InputValidation_Failure, or
            // when a non-service exception was logged.
            return EnumHelper.Status.Failure;
        }

        /// <summary>
        /// Insert or update user details from API
        /// </summary>
        /// <param name="userProfileItems"></param>
        public void SaveAndUpdateUserProfileDetailsInDB(List<UserProfileItem> userProfileItems)
        {
            try
            {
                // A DBManagerError is logged and not rethrown, so UpdateUserProfileDetailsAPI
                // still reports Success when the service accepted the update but the save failed.
                DBAbstractionLayer.Instance().GetDefaultDB().InsertOrUpdateUserProfileDetailsInDB(userProfileItems);
            }
            catch (DBManagerError e)
            {
                ExceptionHandler.HandleException("Error in ClientUserManager.SaveUserProfileDetails", e);
            }
        }

        /// <summary>
        /// Updates Profile picture through API
        /// </summary>
        /// <param name="profilePicData"></param>
        /// <returns></returns>
        public async Task<String> UpdateProfilePictureAPI(ProfilePicture profilePicData)
        {
            string profilePicUrl = string.Empty;
            // The lambda assigns the captured profilePicUrl, and that is the value returned. Both
            // catch blocks log and rethrow, so exceptions surface through this await.
            await Task.Run(async () =>
            {
                try
                {
                    profilePicUrl = await ServiceAbstractionLayer.Instance().GetDefaultService().UpdateProfilePictureAPI(profilePicData);
                    // A null or empty URL leaves the database untouched and is returned as it came
                    // from the service.
                    if (!string.IsNullOrEmpty(profilePicUrl))
                    {
                        //update in DB 
                        var result = GetUserProfileDetailsFromDB();
                        // The picture URL is stored on the profile item whose MappingId is
                        // ProfileFields.ProfilePicUrl. If no such item exists, the list is saved
                        // unchanged.
                        UserProfileItem userResult = result.FirstOrDefault(x => (x.MappingId == (int)EnumHelper.ProfileFields.ProfilePicUrl));
                        if (userResult != null)
                        {
                            userResult.Value = profilePicUrl;
                        }
                        SaveAndUpdateUserProfileDetailsInDB(result);
                    }
                }
                catch (ServiceManagerError e)
                {
                    ExceptionHandler.HandleException("Error in ClientUserManager.UpdateProfilePicture", e);
                    throw;

                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException("Error in ClientUserManager.UpdateProfilePicture", e);
                    throw;
                }
            });

            return profilePicUrl;

        }



        /// <summary>
        /// Deletes user profile details from DB.
        /// </summary>
        /// <param name="deleteUserDetails"></param>
        public void DeleteUserProfileDetails(List<UserProfileItem> deleteUserDetails)
        {
            try
            {
                // Unlike the save path, a DBManagerError here is rethrown to the caller instead of
                // being logged.
                DBAbstractionLayer.Instance().GetDefaultDB().DeleteUserProfileDetailsFromDB(deleteUserDetails);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        #endregion

    }
}
