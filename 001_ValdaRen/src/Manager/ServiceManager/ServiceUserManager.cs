using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// This class contains all service API calls for user Management.
    /// </summary>
    internal class ServiceUserManager : IServiceUserManager
    {
        /// <summary>
        /// Reassigned from IRestService.Instance at the start of every call.
        /// </summary>
        private IRestService irest;

        /// <summary>
        /// Ensures that an instance of ServiceUserManager is not instantiated from outside this class.
        /// </summary>
        private ServiceUserManager()
        {
        }

        /// <summary>
        /// Static Instance for ServiceUserManager.
        /// </summary>
        private static readonly Lazy<ServiceUserManager> SUserManager = new Lazy<ServiceUserManager>(() => new ServiceUserManager());

        /// <summary>
        /// Lazy's default mode builds the instance once, on first access, even when several threads
        /// read it at once.
        /// </summary>
        public static ServiceUserManager Instance
        {
            get { return SUserManager.Value;}
        }
 
        /// <summary>
        /// Gets the user profile details from API.
        /// </summary>
        /// <returns>The user profile details from API.</returns>
        public async Task<List<UserProfileItem>> GetUserProfileDetailsFromAPI()
        { 
            // The null start value is never returned: an exception leaves the method before the
            // return.
            List<UserProfileItem> userProfile = null;
            try
            {
                irest = IRestService.Instance;
                userProfile = await irest.GetUserProfileDetailsAPI();

            }
            catch (ServiceManagerError)
            {
                // Rethrowing with a bare throw keeps the original stack trace; exceptions of other
                // types pass through uncaught, exactly as without the try.
                throw;
            }
            return userProfile;
        }

        /// <summary>
        /// To update the user profile details.
        /// </summary>
        /// <returns>The user details API.</returns>
        /// <param name="userProfile">User profile.</param>
        public async Task<EnumHelper.Status> UpdateUserDetailsAPI(List<UserProfileItem> userProfile)
        {
            // Definitely assigned on return, because the catch always rethrows.
            EnumHelper.Status status;
            try
            {
                irest = IRestService.Instance;
                status = await irest.UpdateUserProfileDataAPI(userProfile);

            }
            catch (ServiceManagerError)
            {
                throw;
            }
            return status;

        }


        /// <summary>
        /// To update the profile picture.
        /// </summary>
        /// <returns>The profile picture API.</returns>
        /// <param name="profilePicData">Profile picture data.</param>
        public async Task<string> UpdateProfilePictureAPI(ProfilePicture profilePicData)
        {
            try
            {
                irest = IRestService.Instance;
                return await irest.UpdateProfilePictureAPI(profilePicData);
            }
            catch (ServiceManagerError)
            {
                throw;
            }
        }
    }
}
