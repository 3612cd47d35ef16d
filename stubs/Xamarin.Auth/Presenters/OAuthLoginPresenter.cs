// Stand-in for Xamarin.Auth (Xamarin.Auth.Presenters.OAuthLoginPresenter): shows an authenticator's
// sign-in. Here the sign-in runs in the authenticator's plain browser stand-in.
namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public void Login(WebRedirectAuthenticator authenticator)
        {
            _ = authenticator.Run();
        }
    }
}
