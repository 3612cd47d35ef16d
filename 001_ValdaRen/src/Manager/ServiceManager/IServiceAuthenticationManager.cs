/*
 * Declares an async exchange of a refresh token for a TokenRefreshResponse.
 */
using System.Threading.Tasks;
using ValdaRen.Model;
using ValdaRen.Model.ExternalAuthentication;

namespace ValdaRen.Manager.ServiceManager
{
    public interface IServiceAuthenticationManager
    {
        Task<TokenRefreshResponse> RefreshToken(string refreshToken);
    }
}
