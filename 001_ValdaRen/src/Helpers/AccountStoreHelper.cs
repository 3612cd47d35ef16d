/*
 * Keeps the app's access and refresh tokens in one Xamarin.Auth account, stored under the
 * DeploymentConstants.AppTitle service. A single shared instance wraps the platform AccountStore.
 * Every reader and writer looks up the first account for that service, so all methods act on the
 * same record. SaveCredentials creates the account on first use and updates it afterwards.
 * RemoveUserTokenFromAccount deletes it, after which both getters return null.
 */
namespace ValdaRen.Helpers
{
    using ValdaRen.Manager.ErrorManager;
    using System;
    using System.Linq;
    using Xamarin.Auth;

    /// <summary>
    /// Class to share user account
    /// </summary>
    public class AccountStoreHelper
    {
        private static readonly string AccessTokenKey = "access_token";
        private static readonly string RefreshTokenKey = "refresh_token";

        /// <summary>
        /// Created lazily by GetAccountStoreHelper and reused afterwards, so every caller of that
        /// method shares one AccountStore.
        /// </summary>
        private static AccountStoreHelper accountStoreHelper;

        private readonly AccountStore accountStore;

        private AccountStoreHelper()
        {
            this.accountStore = AccountStore.Create();
        }

        /// <summary>
        /// Get account store helper object
        /// </summary>
        /// <returns>AccountStoreHelper object </returns>
        public static AccountStoreHelper GetAccountStoreHelper()
        {
            if (accountStoreHelper == null)
            {
                accountStoreHelper = new AccountStoreHelper();
            }

            return accountStoreHelper;
        }

        /// <summary>
        /// Get the account store
        /// </summary>
        /// <returns>Account Store object</returns>
        public AccountStore GetAccountStore()
        {
            return this.accountStore;
        }

        /// <summary>
        /// Mehtod to save the credentials
        /// </summary>
        /// <param name="token">token that we want to save</param>
        /// <param name="refreshToken">refreshToken that we want to save</param>
        public void SaveCredentials(string token, string refreshToken = "")
        {
            try
            {
                // The service name doubles as the account's user name, so the stored user name is
                // the same fixed value on every save.
                var userEmail = DeploymentConstants.AppTitle;

                Account account =
                    this.accountStore.FindAccountsForService(DeploymentConstants.AppTitle).FirstOrDefault();

                // When no account exists yet, a new one is created, but that step stores nothing
                // when token is null or whitespace.
                if (account == null)
                {
                    this.CreateUserAccountAndSave(userEmail, token, refreshToken);
                }
                else
                {
                    // Properties is a dictionary whose Add throws on an existing key, so both old
                    // entries are removed first. Save then writes the updated account back under
                    // the same service.
                    if (account.Properties.ContainsKey(AccessTokenKey))
                    {
                        account.Properties.Remove(AccessTokenKey);
                    }

                    if (account.Properties.ContainsKey(RefreshTokenKey))
                    {
                        account.Properties.Remove(RefreshTokenKey);
                    }

                    account.Properties.Add(AccessTokenKey, token);
                    // When the caller passes no refresh token, the default empty string overwrites
                    // any refresh token saved earlier.
                    account.Properties.Add(RefreshTokenKey, refreshToken);

                    this.accountStore.Save(account, DeploymentConstants.AppTitle);
                }
            }
            catch (Exception ex)
            {
                // Failures are only reported, not rethrown, so callers cannot tell whether the
                // save succeeded.
                ExceptionHandler.HandleException("Error on AccountStoreHelper.SaveCredentials ", ex);
            }
        }

        /// <summary>
        /// Method to get toke from account
        /// </summary>
        /// <returns>token value from account</returns>
        public string GetUserTokenFromAccount()
        {
            Account account = this.accountStore.FindAccountsForService(DeploymentConstants.AppTitle).FirstOrDefault();

            // Returns null when nothing was saved or the account lacks the key. Errors from the
            // store are not caught here and reach the caller.
            if (account == null || !account.Properties.ContainsKey(AccessTokenKey))
            {
                return null;
            }

            return account.Properties[AccessTokenKey];
        }

        /// <summary>
        /// Method to get refresh toke from account
        /// </summary>
        /// <returns>Refresh  token value from account</returns>
        public string GetUserRefreshTokenFromAccount()
        {
            // Stays empty only when the lookup throws. A missing account or key yields null
            // instead, so callers should check for both.
            var refreshToken = string.Empty;
            try
            {
                var account = this.accountStore.FindAccountsForService(DeploymentConstants.AppTitle).FirstOrDefault();
                refreshToken = account != null && account.Properties.ContainsKey(RefreshTokenKey) ? account.Properties[RefreshTokenKey] : null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on AccountStoreHelper.RemoveUserTokenFromAccount ", ex);
            }

            return refreshToken;
        }

        /// <summary>
        /// Method to remove the credentials from account
        /// </summary>
        public void RemoveUserTokenFromAccount()
        {
            try
            {
                Account account = this.accountStore.FindAccountsForService(DeploymentConstants.AppTitle).FirstOrDefault();


                if (account != null)
                {
                    // Delete then removes the whole account for the service, refresh token
                    // included, so both getters return null afterwards.
                    account.Properties.Remove(AccessTokenKey);
                    this.accountStore.Delete(account, DeploymentConstants.AppTitle);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on AccountStoreHelper.RemoveUserTokenFromAccount ", ex);
            }
        }

        private Account CreateNewUserAccount(string userName)
        {
            Account account = null;
            // A null or whitespace name yields no account, which CreateUserAccountAndSave treats
            // as nothing to save.
            if (!string.IsNullOrWhiteSpace(userName))
            {
                account = new Account
                {
                    Username = userName
                };
            }

            return account;
        }

        private void CreateUserAccountAndSave(string userName, string token, string refreshToken)
        {
            try
            {
                Account account = this.CreateNewUserAccount(userName);

                // Needs both a usable account and a non-blank token. The refresh token is stored
                // as given, even when it is empty.
                if (account != null && !string.IsNullOrWhiteSpace(token))
                {
                    account.Properties.Add(AccessTokenKey, token);
                    account.Properties.Add(RefreshTokenKey, refreshToken);

                    this.accountStore.Save(account, DeploymentConstants.AppTitle);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on AccountStoreHelper.CreateUserAccountAndSave ", ex);
            }
        }
    }
}
