/*
 * Maps an identity provider value to a new provider object, creating one instance per call.
 */
using ValdaRen.Helpers;
using ValdaRen.Model.ExternalAuthentication;

namespace ValdaRen.Manager.ClientManager.ExternalAuthenticationProviders
{
    public class AuthenticationProvider
    {
        public ExternalAuthenticationProvider GetLoginObject(EnumHelper.IdentityProvider identityProvider)
        {
            ExternalAuthenticationProvider loginObject = null;
            // LINKEDIN, AADHAAR, PHONE, EMAIL and AZUREAD get their own classes. Every other
            // value, including KAIZALA, falls to the default Kaizala provider.
            switch (identityProvider)
            {
                case EnumHelper.IdentityProvider.LINKEDIN:
                    loginObject = new LinkedInAuthenticationProvider();
                    break;
                case EnumHelper.IdentityProvider.AADHAAR:
                    loginObject = new AadhaarAuthenticationProvider();
                    break;
                case EnumHelper.IdentityProvider.PHONE:
                    loginObject = new PhoneAuthenticationProvider();
                    break;
                case EnumHelper.IdentityProvider.EMAIL:
                    loginObject = new EmailAuthenticationProvider();
                    break;
                case EnumHelper.IdentityProvider.AZUREAD:
                    loginObject = new AzureADAuthenticationProvider();
                    break;
                default:
                    loginObject = new KaizalaAuthenticationProvider();
                    break;
            }
            // The object is returned without InitializeLogin, so the caller must call it before
            // logging in.
            return loginObject;
        }
    }
}
