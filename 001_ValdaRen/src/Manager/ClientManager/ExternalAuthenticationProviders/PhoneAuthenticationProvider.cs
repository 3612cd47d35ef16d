/*
 * Refreshes phone sign-in tokens by exchanging the stored refresh token through the service. It
 * runs under the base class's static semaphore and the 10-second skip window shared with the
 * AzureAD and Email providers. IsTokenValid returns true, so AcquireLoginTokenWithoutUserInput
 * never calls RefreshToken here.
 */
using ValdaRen.Helpers;
using System;

namespace ValdaRen.Manager.ClientManager.ExternalAuthenticationProviders
{
    public class PhoneAuthenticationProvider : ExternalAuthenticationProvider
    {
        public override bool IsTokenValid()
        {
            return true;
        }

        public override async System.Threading.Tasks.Task RefreshToken()
        {
            // If the lock is not acquired within 10 seconds, the refresh is skipped and nothing is
            // released.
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
                // A successful refresh by any locking provider less than 10 seconds ago makes this
                // call return. The finally block still releases the lock.
                if (RefreshTokenUpdateTime != null && RefreshTokenUpdateTime > (DateTime.Now.AddSeconds(-10)))
                    return;

                var tokenRequest = await ServiceAbstractionLayer.Instance().GetDefaultService().RefreshToken(EnumHelper.IdentityProvider.PHONE, refreshToken);
                // Only a complete token pair is saved and timestamped. Anything else, or an
                // exception, clears the stored tokens.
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
                ErrorManager.ExceptionHandler.HandleException("Error in PhoneAuthenticationProvider.RefreshToken: ", e);
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }
    }
}
