/*
 * Signs in with email through a platform authenticator and refreshes tokens with the same locked,
 * rate-limited exchange as the AzureAD and Phone providers. Login here awaits
 * IAuthenticator.AuthenticateAsync directly, instead of using the web redirect and
 * TaskCompletionSource of the base class, and then replaces the stored account with the new
 * tokens. InitializeLogin must have run, since Login reads store. IsTokenValid returns true, so
 * RefreshToken runs only when called directly.
 */
using ValdaRen.Helpers;
using ValdaRen.Model.ExternalAuthentication;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValdaRen.Manager.ClientManager.ExternalAuthenticationProviders
{
    class EmailAuthenticationProvider : ExternalAuthenticationProvider
    {
        public override bool IsTokenValid()
        {
            return true;
        }

        public override async Task RefreshToken()
        {
            // This shares the static semaphore with the AzureAD and Phone providers, so their
            // refreshes run one at a time. On a wait timeout the refresh is skipped and nothing
            // is released.
            if (!await semaphoreSlim.WaitAsync(semaphoreWaitTimeoutMilliSeconds))
                return;
            try
            {
                string refreshToken = AccountStoreHelper.GetAccountStoreHelper().GetUserRefreshTokenFromAccount();
                if (string.IsNullOrWhiteSpace(refreshToken))
                {
                    AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
                    return;
                }
                // Skips the exchange when any of the locking providers refreshed successfully
                // within the last 10 seconds. The early return still releases the lock.
                if (RefreshTokenUpdateTime != null && RefreshTokenUpdateTime > (DateTime.Now.AddSeconds(-10)))
                    return;

                var tokenRequest = await ServiceAbstractionLayer.Instance().GetDefaultService().RefreshToken(EnumHelper.IdentityProvider.EMAIL, refreshToken);
                // Only a complete token pair is saved and timestamped. An incomplete response
                // clears the stored tokens, as do the exceptions below.
                if (tokenRequest != null && tokenRequest.AccessToken != null && tokenRequest.RefreshToken != null)
                {
                    AccountStoreHelper.GetAccountStoreHelper().SaveCredentials(tokenRequest.AccessToken, tokenRequest.RefreshToken);
                    RefreshTokenUpdateTime = DateTime.Now;
                }               
                else
                {
                    AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
                }
            }
            catch (ErrorManager.ServiceManagerError)
            {
                AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
            }
            catch (Exception e)
            {
                AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
                // The log text carries the exception's message and stack trace as well as the
                // exception object.
                ErrorManager.ExceptionHandler.HandleException("Error in EmailAuthenticationProvider.RefreshToken: " + e?.Message + "\n" + e?.StackTrace , e);
            }
            finally
            {
                semaphoreSlim.Release();
            }

        }

        public override async Task<string> Login(object additionalParameters, string languageCode)
        {
            try
            {
                string AUTHORIZE_ENDPOINT = GetLoginEndpoint() + languageCode;
                string REDIRECT_URL = GetRedirectUrl();
                // The platform authenticator is resolved through DependencyService, and the
                // language code is appended to the endpoint.
                AuthResult authResult = await DependencyService.Get<IAuthenticator>().AuthenticateAsync(
                                                               new Uri(AUTHORIZE_ENDPOINT),
                                                               new Uri(REDIRECT_URL)
                                                               );
                // The old account for the app title is deleted before the new tokens are saved.
                var _account = store.FindAccountsForService(DeploymentConstants.AppTitle).FirstOrDefault();
                if (_account != null)
                    store.Delete(_account, DeploymentConstants.AppTitle);

                AccountStoreHelper.GetAccountStoreHelper().SaveCredentials(authResult.AccessToken, authResult.RefreshToken);
                return authResult.AccessToken;
            }
            catch (Exception ex)
            {
                // Failures are not logged here and go on to the caller.
                throw ex;
            }

        }
    }
}
