using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// User profile read, update and deletion, both on the server and in the local user table.
    /// </summary>
    public interface IClientUserManager
    {
        /// <summary>
        /// Supplies the login manager used for the profile service calls.
        /// </summary>
        void SetLoginObjectType(IClientLoginManager loginObject);

        /// <summary>
        /// Get user profile details
        /// </summary>
        /// <param name="callback">callback action with status as argument(optional)</param>
        /// <returns>list of user profile details</returns>
        Task<Tuple<List<UserProfileItem>, EnumHelper.Status>> GetUserProfileDetailsFromService(Action<EnumHelper.Status> callback = null);

        /// <summary>
        /// Fetch user profile details from user table
        /// </summary>
        /// <returns>list of user profile details</returns>
        List<UserProfileItem> GetUserProfileDetailsFromDB();

        /// <summary>
        /// Update user details on the server
        /// </summary>
        /// <param name="profileElem">list of user profile details to be updated</param>
        /// <returns>sync status</returns>
        Task<EnumHelper.Status> UpdateUserProfileDetailsAPI(List<UserProfileItem> profileElem);

        /// <summary>
        /// To delete user data and update new data from db and service
        /// </summary>
        /// <param name="userProfileItems"></param>
        /// <returns></returns>
        void SaveAndUpdateUserProfileDetailsInDB(List<UserProfileItem> userProfileItems);

        /// <summary>
        /// To update profile picture in api
        /// </summary>
        /// <param name="profilePicData">Profile picture data object</param>
        /// <returns></returns>
        Task<string> UpdateProfilePictureAPI(ProfilePicture profilePicData);

        /// <summary>
        /// To delete user profile details
        /// </summary>
        /// <param name="deleteUserData"></param>
        void DeleteUserProfileDetails(List<UserProfileItem> deleteUserData);
    }
}
