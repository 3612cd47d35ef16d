using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaRen.Model;
using ValdaRen.Helpers;

namespace ValdaRen.Manager.ServiceManager
{
	/// <summary>
	/// User profile calls. Profile text fields and the picture are updated separately.
	/// </summary>
	public interface IServiceUserManager
	{
		/// <summary>
		/// Gets the user profile details from API.
		/// </summary>
		/// <returns>The user profile details from API.</returns>
		Task<List<UserProfileItem>> GetUserProfileDetailsFromAPI();

		/// <summary>
		/// Updates the profile details .
		/// </summary>
		/// <returns>The user details API.</returns>
		/// <param name="userProfile">User profile.</param>
		Task<EnumHelper.Status> UpdateUserDetailsAPI(List<UserProfileItem> userProfile);

		/// <summary>
		/// Updates the profile picture API.
		/// </summary>
		/// <returns>The profile picture API.</returns>
		/// <param name="profilePicData">Profile pic data.</param>
		Task<string> UpdateProfilePictureAPI(ProfilePicture profilePicData);
	}
}
