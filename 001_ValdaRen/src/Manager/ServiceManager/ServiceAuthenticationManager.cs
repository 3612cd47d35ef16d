/*
 * Exchanges a refresh token for a new access and refresh token pair by posting a JSON body to the
 * token-refresh route of the configured API. The identity provider is fixed per instance in the
 * constructor and sent as its enum name. Every failure, whether a transport error or a non-OK
 * status, reaches the caller as a ServiceManagerError.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model.ExternalAuthentication;
using Newtonsoft.Json.Linq;
using Refit;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using static ValdaRen.Helpers.EnumHelper;

namespace ValdaRen.Manager.ServiceManager
{
    class ServiceAuthenticationManager : IServiceAuthenticationManager
    {
        /// <summary>
        /// Set once in the constructor, so refreshing against a different provider needs a new
        /// instance.
        /// </summary>
        private readonly IdentityProvider identityProvider;
        public ServiceAuthenticationManager(IdentityProvider authenticationType)
        {
            identityProvider = authenticationType;
        }

        public Task<TokenRefreshResponse> RefreshToken(string refreshToken)
        {
            return RefreshToken(refreshToken, identityProvider);
        }

        private async Task<TokenRefreshResponse> RefreshToken(string refreshToken, IdentityProvider identityProvider)
        {
            try
            {
                // A new Refit client is built from ApiUrl on every refresh call.
                var api = RestService.For<IServiceRefitApi>(ApiConstants.ApiUrl);

                JObject jsonObject = new JObject
                {
                    { "RefreshToken", refreshToken }
                };

                HttpResponseMessage response = await api.RefreshToken("v1/ExternalAuthToken/RefreshToken",
                    jsonObject.ToString(), identityProvider.ToString());
                // Only 200 counts as success; any other status, including other 2xx codes, takes
                // the error branch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    String resultString = await response.Content.ReadAsStringAsync();
                    var jsonResult = JObject.Parse(resultString);
                    return new TokenRefreshResponse
                    {
                        AccessToken = (string)jsonResult["AccessToken"],
                        RefreshToken = (string)jsonResult["RefreshToken"]
                    };
                }
                else
                {
                    throw new ServiceManagerError("Error refreshing token: Status code " +
                        response.StatusCode.ToString());
                }

            }
            catch (Exception ex)
            {
                // Catches everything, including the ServiceManagerError thrown just above. It
                // rethrows it as a new ServiceManagerError with the caught exception as inner and
                // EnumRestApi.None.
                throw new ServiceManagerError(ex.Message, ex, ErrorHelper.EnumRestApi.None);
            }
        }


    }
}
