using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace ValdaRen.Helpers
{
	/// <summary>
	/// This is the Settings static class that can be used in your Core solution or in any
	/// of your client applications. All settings are laid out the same exact way with getters
	/// and setters.
	/// </summary>
	public static class Settings
	{
		private const string SettingsKey = "settings_key";
		/// <summary>
		/// Page-view timestamps live in this separate file. ClearSettings calls Clear without a
		/// file name, so it empties only the default store and leaves these entries in place.
		/// </summary>
		const string AnalyticsEventFileName = "vieweventsfile";
		static readonly string SettingsDefault = string.Empty;

		#region Setting Constants

		public static string GeneralSettings
		{
			// A missing key returns an empty string.
			get { return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault); }
			set { AppSettings.AddOrUpdateValue(SettingsKey, value); }
		}

		public static string LocalizedLanguage
		{
			get { return AppSettings.GetValueOrDefault("LocalizedLanguage", string.Empty); }
			set { AppSettings.AddOrUpdateValue("LocalizedLanguage", value); }
		}

		public static bool IsProfileCompleted
		{
			// Missing boolean settings read as false.
			get { return AppSettings.GetValueOrDefault("IsProfileCompleted", false); }
			set { AppSettings.AddOrUpdateValue("IsProfileCompleted", value); }
		}

		public static bool IsLoggedIn
		{
			get { return AppSettings.GetValueOrDefault("IsLoggedIn", false); }
			set { AppSettings.AddOrUpdateValue("IsLoggedIn", value); }
		}

		public static string AuthData
		{
			// Read from the account store rather than from settings, so ClearSettings does not
			// affect it.
			get => AccountStoreHelper.GetAccountStoreHelper().GetUserTokenFromAccount();
		}

		#endregion

		/// <summary>
		/// Returns saved time stamp of the selected page in Analytics Events
		/// </summary>
		/// <returns>The page view event data.</returns>
		/// <param name="key">Key.</param>
		public static string GetPageViewEventData(string key)
		{
			// A page never saved returns an empty string.
			return AppSettings.GetValueOrDefault<string>(key, string.Empty, AnalyticsEventFileName);
		}

		/// <summary>
		/// Saves time stamp of the selected page in Analytics Events
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="val">Value.</param>
		public static void SavePageViewEventData(string key, string val)
		{
			AppSettings.AddOrUpdateValue(key, val, AnalyticsEventFileName);
		}

		public static bool IsContainsAnalyticsEventKey(string key)
		{
			return AppSettings.Contains(key, AnalyticsEventFileName);
		}
		public static void DeleteAnalyticsEventKeyData(string key)
		{
			AppSettings.Remove(key, AnalyticsEventFileName);
		}

		public static void ClearSettings()
		{
			AppSettings.Clear();
		}

		private static ISettings AppSettings
		{
			get
			{
				// Resolved on each access instead of being cached in a field.
				return CrossSettings.Current;
			}
		}
	}
}
