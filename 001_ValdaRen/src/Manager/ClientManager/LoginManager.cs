/*
 * Abstract base for login managers whose token refresh just awaits
 * AcquireLoginTokenWithoutUserInput, which subclasses supply along with Login and InitializeLogin.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using Refit;
using System;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ClientManager
{
    public abstract class LoginManager : IClientLoginManager
    {
        /// <summary>
        /// API to handle client login
        /// </summary>
        /// <param name="additionalParameters"></param>
        /// <returns></returns>
        public abstract Task<String> Login(object additionalParameters, string languageCode);

        public abstract Task AcquireLoginTokenWithoutUserInput();


        public abstract void InitializeLogin();

        public async Task RefreshToken()
        {
           await AcquireLoginTokenWithoutUserInput();
        }

  


        public bool TokenRefreshRequired(Exception ex)
        {
            if (ex == null)
                return false;

            // Exact type checks are used, so subclasses of ServiceManagerError or ApiException do
            // not match, and only an HTTP 401 status returns true.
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
    }
}
