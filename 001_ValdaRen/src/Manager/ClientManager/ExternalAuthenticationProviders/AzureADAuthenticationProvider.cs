/*
 * Refreshes Azure AD tokens by exchanging the stored refresh token through the service while
 * holding the base class's static semaphore, so only one such refresh runs at a time. IsTokenValid
 * returns true, so RefreshToken runs only when called directly.
 */
using ValdaRen.Helpers;
using System;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ClientManager.ExternalAuthenticationProviders
{
    class AzureADAuthenticationProvider : ExternalAuthenticationProvider
    {
        public override bool IsTokenValid()
        {
            return true;
        }

        public override async Task RefreshToken()
        {
            // If the wait times out, another refresh still holds the lock, so this call returns
            // without running the body or releasing.
            if (!await semaphoreSlim.WaitAsync(semaphoreWaitTimeoutMilliSeconds))
                return;
            try
            {
                string refreshToken = AccountStoreHelper.GetAccountStoreHelper().GetUserRefreshTokenFromAccount();
                // A blank refresh token clears the stored tokens, and this early return still
                // releases the lock in finally.
                if (string.IsNullOrWhiteSpace(refreshToken))
                {
                    AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
                    return;
                }
                // Skips the call if a refresh succeeded less than 10 seconds ago. For example,
                // with an update at t, a call at t+7 compares t with t-3 and returns. The
                // timestamp is shared with the Email and Phone providers.
                if (RefreshTokenUpdateTime != null && RefreshTokenUpdateTime > (DateTime.Now.AddSeconds(-10)))
                    return;

                var tokenRequest = await ServiceAbstractionLayer.Instance().GetDefaultService().RefreshToken(EnumHelper.IdentityProvider.AZUREAD, refreshToken);
                if (tokenRequest != null && tokenRequest.AccessToken != null && tokenRequest.RefreshToken != null)
                {
                    AccountStoreHelper.GetAccountStoreHelper().SaveCredentials(tokenRequest.AccessToken, tokenRequest.RefreshToken);
                    // Recorded only on success, so failed refreshes never start the skip window.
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
                ErrorManager.ExceptionHandler.HandleException("Error in AzureADAuthenticationProvider.RefreshToken: ", e);
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }
    }
}
