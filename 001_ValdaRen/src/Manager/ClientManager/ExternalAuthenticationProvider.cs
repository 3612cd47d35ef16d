/*
 * Base class for providers that obtain and refresh sign-in tokens. Login opens a web redirect
 * authenticator and returns a Task that OnAuthCompleted or OnAuthError completes through
 * TaskCompletionSource. On success the access and refresh tokens are saved through
 * AccountStoreHelper. InitializeLogin must run first, because OnAuthCompleted reads the account
 * store it sets. The static semaphore and last-refresh time are shared by every subclass, so
 * refreshes from different providers use one lock and one timestamp.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using Refit;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Forms;

namespace ValdaRen.Manager.ClientManager
{
    public abstract class ExternalAuthenticationProvider : IClientLoginManager
    {
        /// <summary>
        /// Static with a single slot, so at most one refresh holding it runs at a time across all
        /// instances and subclasses.
        /// </summary>
        protected static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set by subclasses after a successful refresh, which then skip any further refresh within
        /// 10 seconds of it.
        /// </summary>
        protected static DateTime? RefreshTokenUpdateTime = null;
        /// <summary>
        /// Ten seconds: a refresh that cannot take the lock within this time gives up.
        /// </summary>
        protected const int semaphoreWaitTimeoutMilliSeconds = 10000;
        /// <summary>
        /// Replaced on each Login call, and the auth event handlers complete whichever instance is
        /// current at that moment.
        /// </summary>
        public TaskCompletionSource<String> TaskCompletionSource;

        public abstract bool IsTokenValid();

        public abstract Task RefreshToken();

        /// <summary>
        /// With no stored auth data there is nothing to refresh, and a token that IsTokenValid
        /// accepts needs no refresh. Only otherwise is RefreshToken awaited.
        /// </summary>
        public async Task AcquireLoginTokenWithoutUserInput()
        {
            if (Settings.AuthData == null)
            {
                return;
            }
            if (IsTokenValid())
            {
                return;
            }
            await RefreshToken();
        }

        public bool TokenRefreshRequired(Exception ex)
        {
            if (ex == null)
                return false;

            // Exact type checks are used, so a subclass of ServiceManagerError or ApiException
            // does not match. Only an HTTP 401 status inside a service error returns true.
            if (ex.GetType() == typeof(ServiceManagerError))
            {
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(ApiException))
                {
                    var innerException = (ApiException)ex.InnerException;
                    if (innerException.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        return true;
                }
            }
            return false;

        }


        public void InitializeLogin()
        {
            // Must run before OnAuthCompleted or a subclass Login reads store, which stays null
            // until then.
            store = AccountStoreHelper.GetAccountStoreHelper().GetAccountStore();
        }

        protected AccountStore store;

        public String GetLoginEndpoint()
        {
            // The base URL is formatted into the endpoint template, and Login appends the language
            // code to the result.
            return string.Format(StringConstants.LoginEndpoint, DeploymentConstants.BaseUrl);
        }

        public String GetRedirectUrl()
        {
            return string.Format(StringConstants.RedirectUrl, DeploymentConstants.BaseUrl);
        }

        public virtual Task<string> Login(object additionalParameters, string languageCode)
        {
            // A fresh source per call means later events never complete an earlier Login's Task.
            TaskCompletionSource = new TaskCompletionSource<string>();
            string AUTHORIZE_ENDPOINT = GetLoginEndpoint() + languageCode;
            string REDIRECT_URL = GetRedirectUrl();
            WebRedirectAuthenticator loginView = DependencyService.Get<IWebRedirectAuthenicator>().GetAuthenticator(new Uri(AUTHORIZE_ENDPOINT), new Uri(REDIRECT_URL));

            // Both handlers unsubscribe themselves on the first event, so one authenticator
            // completes the Task at most once.
            loginView.Completed += OnAuthCompleted;
            loginView.Error += OnAuthError;
            loginView.ShowErrors = false;
            // Cookies from earlier sessions are kept when the login page opens.
            loginView.ClearCookiesBeforeLogin = false;

            Xamarin.Auth.Presenters.OAuthLoginPresenter presenter = new Xamarin.Auth.Presenters.OAuthLoginPresenter();
            presenter.Login(loginView);
            return TaskCompletionSource.Task;
        }

        public void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            try
            {
                // Looked up before the new tokens are saved, so the old account can be removed
                // first.
                var _account = store.FindAccountsForService(DeploymentConstants.AppTitle).FirstOrDefault();
                var authenticator = sender as WebRedirectAuthenticator;
                if (authenticator != null)
                {
                    authenticator.Completed -= OnAuthCompleted;
                    authenticator.Error -= OnAuthError;
                }

                if (e.IsAuthenticated)
                {
                    var propList = e.Account.Properties;
                    // The indexer throws KeyNotFoundException if a token is missing. The catch
                    // below logs it and completes the Task with the exception.
                    var userAccessToken = propList["access_token"];
                    var userRefreshToken = propList["refresh_token"];

                    // Removing the stored account for the app title before SaveCredentials leaves
                    // only the new tokens.
                    if (_account != null)
                        store.Delete(_account, DeploymentConstants.AppTitle);

                    AccountStoreHelper.GetAccountStoreHelper().SaveCredentials(userAccessToken, userRefreshToken);

                    // The IsCompleted checks stop SetResult from throwing when the Task was
                    // already completed.
                    if (!TaskCompletionSource.Task.IsCompleted)
                        TaskCompletionSource.SetResult(userAccessToken);
                }
                else
                {
                    // A cancelled or unauthenticated result completes the Task with null.
                    if (!TaskCompletionSource.Task.IsCompleted)
                        TaskCompletionSource.SetResult(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on ExternalAuthenticationProvider.OnAuthCompleted ", ex);
                // TrySetException does not throw if the Task already has a result.
                TaskCompletionSource?.TrySetException(ex);
            }
        }

        public void OnAuthError(object sender, Xamarin.Auth.AuthenticatorErrorEventArgs e)
        {
            var authenticator = sender as WebRedirectAuthenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
                // The authenticator is cancelled before the Task is completed.
                authenticator.OnCancelled();
            }
            if (!TaskCompletionSource.Task.IsCompleted)
            {
                if (e != null)
                {
                    // "BackPressed" and messages containing "1379" complete the Task with that
                    // code. Any other message completes it with null.
                    if (e.Message == "BackPressed")
                        TaskCompletionSource.SetResult("BackPressed");
                    else if (e.Message != null && e.Message.Contains("1379"))
                        TaskCompletionSource.SetResult("1379");
                    else
                        TaskCompletionSource.SetResult(null);
                }
                else
                    TaskCompletionSource.SetResult(e?.Message);
            }



            // Every error is logged after the Task is completed, including a back press.
            ExceptionHandler.HandleException("On ExternalAuthenticationProvider.OnAuthError ", new Exception(e?.Message));

        }

    }
}
