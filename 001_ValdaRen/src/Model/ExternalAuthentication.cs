namespace ValdaRen.Model.ExternalAuthentication
{
    /// <summary>
    /// The tokens a sign-in returns.
    /// </summary>
    public class AuthResult
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// The tokens a token refresh returns.
    /// </summary>
    public class TokenRefreshResponse
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
