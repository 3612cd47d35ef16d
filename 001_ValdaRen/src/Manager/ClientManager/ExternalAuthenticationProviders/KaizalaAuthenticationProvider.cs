/*
 * Refreshes tokens for the Kaizala provider, which the factory also returns for any value without
 * its own class. It sends the stored refresh token to the service and saves the new pair, with no
 * lock and no 10-second skip window. IsTokenValid returns true, so only a direct call reaches
 * RefreshToken.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using System;

namespace ValdaRen.Manager.ClientManager.ExternalAuthenticationProviders
{
    class KaizalaAuthenticationProvider : ExternalAuthenticationProvider
    {
        public override bool IsTokenValid()
        {
            return true;
        }

        public override async System.Threading.Tasks.Task RefreshToken()
        {
            string refreshToken = AccountStoreHelper.GetAccountStoreHelper().GetUserRefreshTokenFromAccount();
            // A blank refresh token clears the stored tokens, and the service is not called.
            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
                return;
            }
            try
            {
                var tokenRequest = await ServiceAbstractionLayer.Instance().GetDefaultService().RefreshToken(EnumHelper.IdentityProvider.KAIZALA, refreshToken);
                // An incomplete response, or any exception below, clears the stored tokens.
                if (tokenRequest != null && tokenRequest.AccessToken != null && tokenRequest.RefreshToken != null)
                {
                    AccountStoreHelper.GetAccountStoreHelper().SaveCredentials(tokenRequest.AccessToken, tokenRequest.RefreshToken);
                }
                else
                {
                    AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
                }
            }
            catch (ServiceManagerError)
            {
                AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
            }
            catch (Exception e)
            {
                AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
                ExceptionHandler.HandleException("Error in KaizalaAuthenticationProvider.RefreshToken", e);
            }
        }
    }
}
