using System.Collections.Generic;
using System.Linq;
using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
	/// <summary>
	/// Local store for user profile fields, kept as a list of items.
	/// </summary>
	public interface IDBUserManager
	{
		/// <summary>
		/// Gets the details of user profile from DB.
		/// </summary>
		/// <returns>The user profile details from db.</returns>
		List<UserProfileItem> GetUserProfileDetailsFromDB();

		/// <summary>
		/// Inserts or updates the user profile details in DB.
		/// </summary>
		/// <param name="userModel">User model.</param>
		void InsertOrUpdateUserProfileDetailsInDB(List<UserProfileItem> userModel);

		/// <summary>
		/// Deletes the user profile details from DB.
		/// </summary>
		/// <param name="deleteUserData">Delete user data.</param>
		void DeleteUserProfileDetailsFromDB(List<UserProfileItem> deleteUserData);

        /// <summary>
        /// Closing and reopening the connection are separate calls, so a caller that closes must
        /// reopen before any further database call.
        /// </summary>
        void CloseDatabaseConnection();

        /// <summary>
        /// Pairs with CloseDatabaseConnection.
        /// </summary>
        void OpenDatabaseConnection();
    }
}
