/*
 * Chooses between the ADAL (Microsoft.IdentityModel.Clients.ActiveDirectory) and MSAL
 * (Microsoft.Identity.Client) Android hooks from StringConstants.loginFlowType: AzureAD selects
 * ADAL and any other value selects MSAL. GetPlatformParameters returns the activity-bound
 * parameters for the chosen library. SetAuthenticationAgentContinuationEventArgs passes an
 * activity result back to that library, so both calls depend on the same flow type.
 */
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using Microsoft.Identity.Client;
using ValdaRen.Model;

using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace ValdaRen.Droid.Helpers
{
    static class LoginHelper
    {
        public static object GetPlatformParameters(Android.App.Activity activity)
        {
            if (StringConstants.loginFlowType == EnumHelper.LoginFlowType.AzureAD)
                return new Microsoft.IdentityModel.Clients.ActiveDirectory.PlatformParameters(activity);
            else
                return new Microsoft.Identity.Client.PlatformParameters(activity);
        }

        public static void SetAuthenticationAgentContinuationEventArgs(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
           
            if (StringConstants.loginFlowType == EnumHelper.LoginFlowType.AzureAD)
                Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationAgentContinuationHelper.SetAuthenticationAgentContinuationEventArgs(requestCode, resultCode, data);
            else
                Microsoft.Identity.Client.AuthenticationAgentContinuationHelper.SetAuthenticationAgentContinuationEventArgs(requestCode, resultCode, data);
        }
    }
}
