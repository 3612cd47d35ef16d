/*
 * Refreshes Aadhaar tokens by sending the stored refresh token to the service and saving the
 * returned pair. IsTokenValid returns true, so AcquireLoginTokenWithoutUserInput never reaches
 * RefreshToken for this provider. Unlike the AzureAD, Email and Phone providers, it takes no lock
 * and has no 10-second skip window.
 */
using ValdaRen.Helpers;
using System;

namespace ValdaRen.Manager.ClientManager.ExternalAuthenticationProviders
{
    class AadhaarAuthenticationProvider : ExternalAuthenticationProvider
    {
        public override bool IsTokenValid()
        {
            return true;
        }

        public override async System.Threading.Tasks.Task RefreshToken()
        {
            string refreshToken = AccountStoreHelper.GetAccountStoreHelper().GetUserRefreshTokenFromAccount();
            // A missing or blank refresh token clears the stored tokens without calling the
            // service.
            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
                return;
            }
            try
            {
                var tokenRequest = await ServiceAbstractionLayer.Instance().GetDefaultService().RefreshToken(EnumHelper.IdentityProvider.AADHAAR, refreshToken);
                // Any missing part of the response, or any exception below, clears the stored
                // tokens, so a failed refresh leaves no tokens stored.
                if (tokenRequest == null || tokenRequest.AccessToken == null || tokenRequest.RefreshToken == null)
                {
                    AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
                }
                else
                {
                    AccountStoreHelper.GetAccountStoreHelper().SaveCredentials(tokenRequest.AccessToken, tokenRequest.RefreshToken);
                }
            }
            catch (ErrorManager.ServiceManagerError)
            {
                AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
            }
            catch (Exception e)
            {
                AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
                ErrorManager.ExceptionHandler.HandleException("Error in AadhaarAuthenticationProvider.RefreshToken: ", e);
            }

        }
    }
}
