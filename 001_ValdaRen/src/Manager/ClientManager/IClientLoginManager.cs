using ValdaRen.Model;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Sign-in and token handling built on MSAL. Other managers receive an instance through
    /// SetLoginObjectType.
    /// </summary>
    public interface IClientLoginManager
    {
        /// <summary>
        /// Initialize login identity, context, and other params
        /// </summary>
        void InitializeLogin();

        /// <summary>
        /// Acquire token silently with MSAL if possible
        /// </summary>
        /// <returns>Task</returns>
        Task AcquireLoginTokenWithoutUserInput();

        /// <summary>
        /// This method does an interactive login, 
        /// it'll first try an auto login, i.e. retrieving saved passwords and do an auto login on behalf user, but if that cannot be done, 
        /// it gets the url for login(with the OAuth provider) and sends that to the upstream for displaying at its end 
        /// </summary>
        /// <param name="additionalParameters">optional param that is used by xam.forms.webview in device specific methods</param>
        /// <param name="languageCode">language code retreived from device or preferences</param>
        /// <returns>login page URL or null</returns>
        Task<string> Login(object additionalParameters, string languageCode);

        /// <summary>
        /// Decides from a caught exception whether the token should be refreshed. Callers check
        /// this before calling RefreshToken and retrying.
        /// </summary>
        bool TokenRefreshRequired(System.Exception ex);

        /// <summary>
        /// Refreshes the access token. Call it only after TokenRefreshRequired returns true for the
        /// failure.
        /// </summary>
        Task RefreshToken();
    }
}
